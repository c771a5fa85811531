/*
 * Checks the upgrade descriptor from BranchConfig against the running product version and
 * downloads the full package or a patch when the descriptor's version is newer. CheckUpdate queues
 * DoCheckUpdate on the thread pool. DoCheckUpdate uses NeedUpgrade to choose the URL and MD5,
 * stores them in shared fields, and reports "True", "False" or null to the callback. StartUpdate
 * must come after a positive check, because DoStartUpdate reads those fields. Downloader state
 * changes reach the caller's handler as UpgradeDownloadArgs, and each attempt is recorded as an
 * FENVILIAUpdateLog entry.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using Newtonsoft.Json;
using DALMEVIA.PCSuit.Downloading;
using CoreUtils.Common;
using PCSuitLibary.UserLog;
using PCSuitLibary.UserLog.Action;
using CoreUtils.Network.Protocols;

namespace PCSuitLibary.CloudServer
{
	public class AutoUpgrade
	{
		private static AutoUpgrade mInstance;
		private readonly Random mRand;
		/// <summary>
		/// Holds the address NeedUpgrade chose, or null after a negative check; DoStartUpdate
		/// refuses to download while it is null or empty.
		/// </summary>
		private string mDownloadUrl;
		private Downloader mDownloader;
		private string mNewVersionValue;
		/// <summary>
		/// Filled through NeedUpgrade's ref parameter. It is used both to skip a download whose
		/// file is already complete and to accept a finished one.
		/// </summary>
		private string mNewVersionMd5;
		private class ServerUpgradeInfo
		{
			public string address;
			public string version;
			public string patch;
			public string versionMD5;
			public string patchMD5;
		}

		/// <summary>
		/// The progress value is a fraction from 0 to 1, because OnDownloadStateChanged divides the
		/// downloader's percentage by 100.
		/// </summary>
		public class UpgradeDownloadArgs : EventArgs
		{
			public DownloadState state;
			public double progress;
		}

		private EventHandler mDownloadEventHandler;
		/// <summary>
		/// Prevents a second check from being queued while one is pending; DoCheckUpdate clears it
		/// as soon as the work item runs.
		/// </summary>
		private bool mIsCheckingUpdate;
		/// <summary>
		/// Created on STARTING and written to the user action log on FINISHED or ERROR.
		/// </summary>
		private FENVILIAUpdateLog mUpdateLog;
		private PCSuitLibary.Delegates.BasicCallback mCheckUpdateCallback;

		private AutoUpgrade()
		{
			mRand = new Random();
		}

		public string GetNewUpgradeVersion()
		{
			return mNewVersionValue;
		}

		public void SetNewUpgradeVersion(string value)
		{
			mNewVersionValue = value;
		}

		public static AutoUpgrade GetInstance()
		{
			if (mInstance == null)
			{
				mInstance = new AutoUpgrade();
			}
			return mInstance;
		}

		/// <summary>
		/// A null callback makes the call do nothing. A call made while a check is still queued is
		/// dropped, so only the first callback receives the result.
		/// </summary>
		internal void CheckUpdate(PCSuitLibary.Delegates.BasicCallback callback)
		{
			if (callback == null)
			{
				return;
			}
			if (!mIsCheckingUpdate)
			{
				mIsCheckingUpdate = true;
				mCheckUpdateCallback = callback;
				ThreadPool.QueueUserWorkItem(DoCheckUpdate, callback);
			}
		}

		private void DoCheckUpdate(object state)
		{
			try
			{
				mIsCheckingUpdate = false;
				BranchConfig.UpgradeInfo upgradeInfo = BranchConfig.GetUpgradeInfo();
				if (upgradeInfo != null)
				{
					string patch = null;
					// Both conditions are needed, because NeedUpgrade returns true with a null
					// address when either version string is null; that case is reported as False.
					if (NeedUpgrade(Application.ProductVersion, upgradeInfo, ref patch, ref mNewVersionMd5) && !string.IsNullOrEmpty(patch))
					{
						mDownloadUrl = patch;
						mNewVersionValue = upgradeInfo.version;
						mCheckUpdateCallback(bool.TrueString);
					}
					else
					{
						mDownloadUrl = null;
						mNewVersionValue = null;
						mCheckUpdateCallback(bool.FalseString);
					}
				}
				else
				{
					// Null, rather than False, tells the caller that no descriptor was obtained,
					// as opposed to the product being up to date.
					mCheckUpdateCallback(null);
				}
			}
			catch (Exception ex)
			{
				mIsCheckingUpdate = false;
				LogEx.WARN("[General]", ex.Message + ex.StackTrace);
				mCheckUpdateCallback(null);
			}
		}

		internal void StartUpdate(EventHandler downloadEvent)
		{
			mDownloadEventHandler = downloadEvent;
			ThreadPool.QueueUserWorkItem(DoStartUpdate);
		}

		private void DoStartUpdate(object state)
		{
			try
			{
				if (!string.IsNullOrEmpty(mDownloadUrl))
				{
					string upgradeFile = Config.GetOfflineAutoUpgradeFileName();
					// A file from an earlier run that already matches the expected MD5 is reported
					// FINISHED at once, with no download.
					if (TypeConvert.CheckIsFileMd5Equal(upgradeFile, mNewVersionMd5))
					{
						UpgradeDownloadArgs upgradeDownloadArgs = new UpgradeDownloadArgs();
						upgradeDownloadArgs.state = DownloadState.FINISHED;
						NotifyDownloadEvent(upgradeDownloadArgs);
						return;
					}
					StartDownload(mDownloadUrl, upgradeFile);
				}
				else
				{
					LogEx.ERROR("[General]", "downloadUrl is null or newVersionValue is null, should not upgrade....");
					NotifyDownloadEvent(null);
				}
			}
			catch (Exception ex)
			{
				LogEx.WARN("[General]", (ex.Message + ex.StackTrace));
				NotifyDownloadEvent(null);
			}
		}

		/// <summary>
		/// Compares the dot-separated parts numerically from the left. With current 1.2.3 and new
		/// 1.2.10, the first difference is at index 2 (3 &lt; 10), so it returns true. Because that
		/// index is past the first two parts, it also switches the outputs to the patch address and
		/// patch MD5 when a patch exists. With 1.3.0 against 1.2.9 it returns false at index 1. If
		/// all shared parts are equal, a longer new version counts as newer, so 1.2 to 1.2.1 is an
		/// upgrade.
		/// </summary>
		private static bool NeedUpgrade(string currentVersion, BranchConfig.UpgradeInfo upgradeInfo, ref string downloadUrl, ref string md5)
		{
			if (upgradeInfo == null)
			{
				return false;
			}
			string newVersion = upgradeInfo.version;
			downloadUrl = upgradeInfo.address;
			md5 = upgradeInfo.versionMD5;
			if (currentVersion == null || newVersion == null)
			{
				return true;
			}
			// The user chose to skip exactly this target version, so a later version is offered
			// again.
			if (UserSettings.GetKeyValue(UserSettings.Type.AUTO_UPGRADE_IGNORE_CURRENT_VERSION) == bool.TrueString && UserSettings.GetKeyValue(UserSettings.Type.AUTO_UPGRADE_TARGET_VERSION) == newVersion)
			{
				return false;
			}
			int i;
			string[] currentParts = currentVersion.Split('.');
			string[] newParts = newVersion.Split('.');
			for (i = 0; i < currentParts.Length && i < newParts.Length; i++)
			{
				// A part that is not a number throws here; DoCheckUpdate catches the exception and
				// reports null.
				int currentPart = Convert.ToInt32(currentParts[i]);
				int newPart = Convert.ToInt32(newParts[i]);
				if (currentPart < newPart)
				{
					if (i > 1 && !string.IsNullOrEmpty(upgradeInfo.patch))
					{
						downloadUrl = upgradeInfo.patch;
						md5 = upgradeInfo.patchMD5;
					}
					return true;
				}
				if (currentPart > newPart)
				{
					return false;
				}
			}
			return i < newParts.Length;
		}

		private void StartDownload(string url, string localFile)
		{
			try
			{
				// A failure to start is only logged, so the handler receives no event for it.
				mDownloader = new Downloader(url, localFile);
				mDownloader.StateListener += OnDownloadStateChanged;
				mDownloader.Start();
			}
			catch (Exception ex)
			{
				LogEx.WARN("[General]", (ex.Message + ex.StackTrace));
			}
		}

		private void OnDownloadStateChanged(object sender, EventArgs e)
		{
			try
			{
				UpgradeDownloadArgs upgradeDownloadArgs = new UpgradeDownloadArgs();
				upgradeDownloadArgs.state = DownloadState.ERROR;
				if (sender == null || !(sender is Downloader))
				{
					upgradeDownloadArgs.state = DownloadState.ERROR;
					return;
				}
				Downloader downloader = (Downloader)sender;
				DownloadState state = downloader.State;
				upgradeDownloadArgs.state = downloader.State;
				upgradeDownloadArgs.progress = downloader.Progress / 100.0;
				if (state == DownloadState.FINISHED)
				{
					bool md5Matched = false;
					FileInfo fileInfo = null;
					string offlineAutoUpgradeFileName = Config.GetOfflineAutoUpgradeFileName();
					if (File.Exists(downloader.LocalFile))
					{
						fileInfo = new FileInfo(downloader.LocalFile);
					}
					// The file is hashed again after FINISHED. A mismatch deletes it and changes
					// the reported state to ERROR.
					if (TypeConvert.CheckIsFileMd5Equal(offlineAutoUpgradeFileName, mNewVersionMd5))
					{
						md5Matched = true;
						string offlineAutoUpgradeCheckFileName = Config.GetOfflineAutoUpgradeCheckFileName();
						NewUpgradeCheckInfo newUpgradeCheckInfo = new NewUpgradeCheckInfo();
						newUpgradeCheckInfo.value = mNewVersionMd5;
						newUpgradeCheckInfo.version = mNewVersionValue;
						// Writing the check file is best effort: a failure is only traced and does
						// not change the FINISHED state.
						if (!FileUtil.SafeFileCreate(offlineAutoUpgradeCheckFileName, JsonConvert.SerializeObject(newUpgradeCheckInfo)))
						{
							LogEx.TRACE("[AutoUpgrade]", "Update newversion md5 to check file failed!");
						}
					}
					else
					{
						FileUtil.SafeFileDelete(Config.GetOfflineAutoUpgradeFileName());
						upgradeDownloadArgs.state = DownloadState.ERROR;
					}
					if (mUpdateLog != null)
					{
						mUpdateLog.Stop(DateTime.Now);
						if (fileInfo != null)
						{
							// The size comes from fileInfo, which was read before any deletion on
							// an MD5 mismatch.
							mUpdateLog.size = fileInfo.Length;
						}
						if (md5Matched)
						{
							mUpdateLog.status = FENVILIAUpdateLog.DownloadStatus.SUCCESS;
						}
						else
						{
							mUpdateLog.status = FENVILIAUpdateLog.DownloadStatus.FAILED;
						}
						UserActionLog.GetInstance().AddLog(new LogDataItem(mUpdateLog.GetClassName(), JsonConvert.SerializeObject(mUpdateLog)), false);
					}
				}
				else if (state == DownloadState.STARTING)
				{
					mUpdateLog = new FENVILIAUpdateLog(DateTime.Now);
					mUpdateLog.domain = TypeConvert.GetUrlDomainName(downloader.ResourceUrl);
				}
				else if (state == DownloadState.ERROR && mUpdateLog != null)
				{
					mUpdateLog.Stop(DateTime.Now);
					mUpdateLog.status = FENVILIAUpdateLog.DownloadStatus.FAILED;
					UserActionLog.GetInstance().AddLog(new LogDataItem(mUpdateLog.GetClassName(), JsonConvert.SerializeObject(mUpdateLog)), false);
				}
				NotifyDownloadEvent(upgradeDownloadArgs);
			}
			catch (Exception)
			{
				// Any exception while building or logging the event is reported to the handler as
				// ERROR.
				UpgradeDownloadArgs errorArgs = new UpgradeDownloadArgs();
				errorArgs.state = DownloadState.ERROR;
				NotifyDownloadEvent(errorArgs);
			}
		}

		private void NotifyDownloadEvent(UpgradeDownloadArgs args)
		{
			if (mDownloadEventHandler != null)
			{
				mDownloadEventHandler(this, args);
			}
			else
			{
				LogEx.ERROR("[General]", "mDownloadEventHandler is null ");
			}
		}

		internal void StopUpdate()
		{
			if (mDownloader != null)
			{
				mDownloader.Stop();
			}
		}

		/// <summary>
		/// The JSON check file written after a verified download uses this shape: value holds the
		/// MD5 and version holds the version string.
		/// </summary>
		public class NewUpgradeCheckInfo
		{
			public string value;
			public string version;
		}
	}
}
