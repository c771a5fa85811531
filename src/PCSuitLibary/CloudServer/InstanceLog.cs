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
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace PCSuitLibary.CloudServer
{
	internal class InstanceLog
	{
		private static InstanceLog mInstane;
		private string mUnSendLogFilePath;
		private string mSentFailedLogFilePath;
		private volatile bool mIsExit;
		private LogStruct mLogAction;
		private int mSentFailedCount;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static InstanceLog GetInstace()
		{
			if (mInstane == null)
			{
				mInstane = new InstanceLog();
			}
			return mInstane;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private InstanceLog()
		{
			mUnSendLogFilePath = Config.GetExternalCachePath() + "UnSend.log";
			mSentFailedLogFilePath = Config.GetExternalCachePath() + "SentFailed.log";
			bool flag = false;
			if (File.Exists(mUnSendLogFilePath))
			{
				string text = FileUtil.SafeReadAllFileContent(mUnSendLogFilePath);
				if (text != null)
				{
					try
					{
						mLogAction = JsonConvert.DeserializeObject<LogStruct>(text);
						if (mLogAction != null)
						{
							if (mLogAction.logPair == null)
							{
								mLogAction.logPair = new List<LogDataItem>();
							}
							flag = true;
						}
					}
					catch (Exception ex)
					{
						LogEx.TRACE("[LOG]", "Init unSendLog failed: " + ex.Message + ex.StackTrace);
					}
				}
			}
			if (!flag)
			{
				mLogAction = new LogStruct();
				mLogAction.logPair = new List<LogDataItem>();
			}
			new Thread(new ThreadStart(SendLogThread))
			{
				IsBackground = true
			}.Start();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddLog(LogDataItem item)
		{
			object obj;
			Monitor.Enter(obj = mLogAction);
			try
			{
				mLogAction.logPair.Add(item);
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendFailedCountLog()
		{
			try
			{
				if (File.Exists(mSentFailedLogFilePath))
				{
					string text = FileUtil.SafeReadAllFileContent(mSentFailedLogFilePath);
					if (text != null)
					{
						LogStruct logStruct = new LogStruct();
						logStruct.logPair = new List<LogDataItem>();
						logStruct.logPair.Add(new LogDataItem("SentFailedCountLog", text));
						UserActionLog.SetUserLogItems(logStruct);
						string s = JsonConvert.SerializeObject(logStruct);
						byte[] array = Encoding.UTF8.GetBytes(s);
						Encrypt(ref array);
						if (200 != HttpService.UploadActionLogContent(array, ResourceLibary.LogUploadAddress))
						{
							if (!int.TryParse(text, out mSentFailedCount))
							{
								LogEx.ERROR("[LOG]", "Parse sent failed count failed!, it's " + text);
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

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SendLogThread()
		{
			UserActionLog.SetUserLogItems(mLogAction);
			SendFailedCountLog();
			while (!mIsExit)
			{
				SendPendingLogs();
			}
		}

		/// <summary>
		/// Ends the direct-upload log if one was started, and starts none.
		/// </summary>
		internal static void ExitIfStarted()
		{
			if (mInstane != null)
			{
				mInstane.Exit();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Exit()
		{
			try
			{
				mIsExit = true;
				string s = null;
				object obj;
				Monitor.Enter(obj = mLogAction);
				try
				{
					if (mLogAction.logPair.Count > 0)
					{
						s = JsonConvert.SerializeObject(mLogAction);
					}
				}
				finally
				{
					Monitor.Exit(obj);
				}
				if (s != null)
				{
					FileUtil.SafeFileCreate(mUnSendLogFilePath, s);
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

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPendingLogs()
		{
			byte[] array = null;
			object obj;
			Monitor.Enter(obj = mLogAction);
			try
			{
				if (mLogAction.logPair.Count > 0)
				{
					string s = JsonConvert.SerializeObject(mLogAction);
					array = Encoding.UTF8.GetBytes(s);
					Encrypt(ref array);
					mLogAction.logPair.Clear();
				}
			}
			finally
			{
				Monitor.Exit(obj);
			}
			if (array != null)
			{
				UploadLog(array);
			}
			else
			{
				Thread.Sleep(1000);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UploadLog(byte[] content)
		{
			bool flag = false;
			try
			{
				int num = 0;
				do
				{
					flag = false;
					if (200 != HttpService.UploadActionLogContent(content, ResourceLibary.LogUploadAddress))
					{
						num++;
					}
					else
					{
						flag = true;
					}
				}
				while (!flag && num < 3);
			}
			catch (Exception ex)
			{
				flag = false;
				LogEx.TRACE("[LOG]", (ex.Message + ex.StackTrace));
			}
			if (!flag)
			{
				mSentFailedCount++;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Encrypt(ref byte[] data)
		{
			try
			{
				byte[] array;
				byte[] array2;
				Rijndael aes;
				MemoryStream memoryStream;
				CryptoStream cryptoStream;
				byte[] array3 = new byte[16];
				array = array3;
				array2 = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER!");
				aes = Rijndael.Create();
				aes.Mode = CipherMode.CBC;
				aes.BlockSize = 128;
				aes.Key = array2;
				aes.IV = array;
				memoryStream = new MemoryStream();
				try
				{
					cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
					try
					{
						cryptoStream.Write(data, 0, data.Length);
						cryptoStream.FlushFinalBlock();
						data = memoryStream.ToArray();
					}
					finally
					{
						if (cryptoStream != null)
						{
							cryptoStream.Dispose();
						}
					}
				}
				finally
				{
					if (memoryStream != null)
					{
						memoryStream.Dispose();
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
