/*
 * Queues user action log entries in memory and uploads them in encrypted batches from a background
 * thread, keeping unsent data across runs in cache files. The constructor restores the pending
 * batch from UnSend.log and starts SendLogThread. That thread first reports the stored count of
 * failed uploads, then loops over SendPendingLogs until Exit is called. AddLog, SendPendingLogs
 * and Exit share mLogAction under a lock on that object. Exit writes the remaining entries and the
 * failure count back to disk, and deletes each file when it has nothing to keep.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using Newtonsoft.Json;

using CoreUtils.Common;
using PCSuitLibary.Properties;
using PCSuitLibary.UserLog;
using System.Security.Cryptography;
using CoreUtils.Network.Protocols;
using System.Text;
using System.Collections.Generic;

namespace PCSuitLibary.CloudServer
{
	internal class InstanceLog
	{
		private static InstanceLog mInstance;
		private string mUnSendLogFilePath;
		private string mSentFailedLogFilePath;
		private volatile bool mIsExit;
		private LogStruct mLogAction;
		/// <summary>
		/// Counts batches that failed every upload attempt. It is loaded from SentFailed.log only
		/// when reporting the stored count fails, reset to zero once the count is sent, and
		/// persisted by Exit when above zero.
		/// </summary>
		private int mSentFailedCount;

		public static InstanceLog GetInstance()
		{
			if (mInstance == null)
			{
				mInstance = new InstanceLog();
			}
			return mInstance;
		}

		private InstanceLog()
		{
			mUnSendLogFilePath = Config.GetExternalCachePath() + "UnSend.log";
			mSentFailedLogFilePath = Config.GetExternalCachePath() + "SentFailed.log";
			bool loaded = false;
			// A missing, unreadable or malformed file falls back to an empty batch. A null logPair
			// from the JSON is replaced, so the Add and Count calls elsewhere can rely on it.
			if (File.Exists(mUnSendLogFilePath))
			{
				string json = FileUtil.SafeReadAllFileContent(mUnSendLogFilePath);
				if (json != null)
				{
					try
					{
						mLogAction = JsonConvert.DeserializeObject<LogStruct>(json);
						if (mLogAction != null)
						{
							if (mLogAction.logPair == null)
							{
								mLogAction.logPair = new List<LogDataItem>();
							}
							loaded = true;
						}
					}
					catch (Exception ex)
					{
						LogEx.TRACE("[LOG]", "Init unSendLog failed: " + ex.Message + ex.StackTrace);
					}
				}
			}
			if (!loaded)
			{
				mLogAction = new LogStruct();
				mLogAction.logPair = new List<LogDataItem>();
			}
			// Runs as a background thread so it does not keep the process alive; it loops until
			// Exit sets mIsExit.
			new Thread(new ThreadStart(SendLogThread))
			{
				IsBackground = true
			}.Start();
		}

		public void AddLog(LogDataItem item)
		{
			// The lock object is mLogAction itself, which is assigned only in the constructor, so
			// every thread locks the same instance.
			lock (mLogAction)
			{
				mLogAction.logPair.Add(item);
			}
		}

		private void SendFailedCountLog()
		{
			try
			{
				if (File.Exists(mSentFailedLogFilePath))
				{
					string countText = FileUtil.SafeReadAllFileContent(mSentFailedLogFilePath);
					if (countText != null)
					{
						LogStruct logStruct = new LogStruct();
						logStruct.logPair = new List<LogDataItem>();
						// The count is sent as its own one-entry batch, using the same encryption
						// and endpoint as regular logs.
						logStruct.logPair.Add(new LogDataItem(LogConstant.Action.SENT_FAILED_COUNT_LOG, countText));
						UserActionLog.SetUserLogItems(logStruct);
						byte[] content = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(logStruct));
						Encrypt(ref content);
						if (200 != HttpService.UploadActionLogContent(content, ResourceLibary.LogUploadAddress))
						{
							// On failure the stored count is loaded so that new failures add to
							// it. For example, a stored 2 plus one failed batch in this run gives
							// 3 for Exit to write.
							if (!int.TryParse(countText, out mSentFailedCount))
							{
								LogEx.ERROR("[LOG]", "Parse sent failed count failed!, it's " + countText);
							}
						}
						else
						{
							mSentFailedCount = 0;
							FileUtil.SafeFileDelete(mSentFailedLogFilePath);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogEx.TRACE("[LOG]", "Add unsuccess sent log's count failed" + ex.Message + ex.StackTrace);
			}
		}

		public void SendLogThread()
		{
			UserActionLog.SetUserLogItems(mLogAction);
			SendFailedCountLog();
			while (!mIsExit)
			{
				// Each pass either uploads one batch or sleeps for a second, so an empty queue is
				// polled about once per second.
				SendPendingLogs();
			}
		}

		/// <summary>
		/// Ends the direct-upload log if one was started, and starts none.
		/// </summary>
		internal static void ExitIfStarted()
		{
			if (mInstance != null)
			{
				mInstance.Exit();
			}
		}

		public void Exit()
		{
			try
			{
				// Setting the flag first stops the send loop after its current pass; entries that
				// pass has already taken are not saved here.
				mIsExit = true;
				string json = null;
				lock (mLogAction)
				{
					if (mLogAction.logPair.Count > 0)
					{
						json = JsonConvert.SerializeObject(mLogAction);
					}
				}
				if (json != null)
				{
					FileUtil.SafeFileCreate(mUnSendLogFilePath, json);
				}
				else
				{
					FileUtil.SafeFileDelete(mUnSendLogFilePath);
				}
				if (mSentFailedCount > 0)
				{
					FileUtil.SafeFileCreate(mSentFailedLogFilePath, mSentFailedCount.ToString());
				}
				else
				{
					FileUtil.SafeFileDelete(mSentFailedLogFilePath);
				}
			}
			catch (Exception ex)
			{
				LogEx.TRACE("[LOG]", (ex.Message + ex.StackTrace));
			}
		}

		private void SendPendingLogs()
		{
			byte[] content = null;
			lock (mLogAction)
			{
				if (mLogAction.logPair.Count > 0)
				{
					// Serializing, encrypting and clearing all happen inside the lock, so entries
					// added in the meantime go to the next batch. The upload runs outside the
					// lock, so AddLog does not wait on the network.
					content = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(mLogAction));
					Encrypt(ref content);
					mLogAction.logPair.Clear();
				}
			}
			if (content != null)
			{
				UploadLog(content);
			}
			else
			{
				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Tries up to three times; a batch that never gets HTTP 200 is dropped and only counted.
		/// An exception ends the retries at once and also counts as one failure.
		/// </summary>
		private void UploadLog(byte[] content)
		{
			bool sent = false;
			try
			{
				int failures = 0;
				do
				{
					sent = false;
					if (200 != HttpService.UploadActionLogContent(content, ResourceLibary.LogUploadAddress))
					{
						failures++;
					}
					else
					{
						sent = true;
					}
				}
				while (!sent && failures < 3);
			}
			catch (Exception ex)
			{
				sent = false;
				LogEx.TRACE("[LOG]", (ex.Message + ex.StackTrace));
			}
			if (!sent)
			{
				mSentFailedCount++;
			}
		}

		/// <summary>
		/// Uses Rijndael in CBC mode with a 128-bit block and a fixed key and IV. The reference is
		/// replaced with the ciphertext only on success; on failure the data is left unchanged and
		/// the error is only logged.
		/// </summary>
		private void Encrypt(ref byte[] data)
		{
			try
			{
				Rijndael aes = Rijndael.Create();
				aes.Mode = CipherMode.CBC;
				aes.BlockSize = 128;
				aes.Key = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER!");
				aes.IV = new byte[16];
				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						cryptoStream.Write(data, 0, data.Length);
						// FlushFinalBlock writes the padded last block, so it must run before the
						// buffer is read.
						cryptoStream.FlushFinalBlock();
						data = memoryStream.ToArray();
					}
				}
			}
			catch (Exception)
			{
				LogEx.EXCEPT("[General]", "AESEncrypt Fail");
			}
		}
	}
}
