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
using System.Runtime.CompilerServices;

namespace PCSuitLibary.CloudServer
{
	public class AutoUpgrade
	{
		private static AutoUpgrade mInstance;
		private readonly Random mRand;
		private string mDownloadUrl;
		private Downloader mDownloader;
		private string mNewVersionValue;
		private string mNewVersionMd5;
		private class ServerUpgradeInfo
		{
			public string address;
			public string version;
			public string patch;
			public string versionMD5;
			public string patchMD5;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public ServerUpgradeInfo()
			{
			}
		}

		public class UpgradeDownloadArgs : EventArgs
		{
			public DownloadState state;
			public double progress;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public UpgradeDownloadArgs()
			{
			}
		}

		private EventHandler mDownloadEventHandler;
		private bool mIsCheckingUpdate;
		private FENVILIAUpdateLog mUpdateLog;
		private PCSuitLibary.Delegates.BasicCallback mCheckUpdateCallback;

		[MethodImpl(MethodImplOptions.NoInlining)]
		private AutoUpgrade()
		{
			mRand = new Random();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetNewUpgradeVersion()
		{
			return mNewVersionValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetNewUpgradeVersion(string value)
		{
			mNewVersionValue = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static AutoUpgrade GetInstance()
		{
			if (mInstance == null)
			{
				mInstance = new AutoUpgrade();
			}
			return mInstance;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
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
				ThreadPool.QueueUserWorkItem(new WaitCallback(DoCheckUpdate), callback);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DoCheckUpdate(object state)
		{
			try
			{
				mIsCheckingUpdate = false;
				BranchConfig.UpgradeInfo upgradeInfo = BranchConfig.GetUpgradeInfo();
				if (upgradeInfo != null)
				{
					string patch = null;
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

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void StartUpdate(EventHandler downloadEvent)
		{
			mDownloadEventHandler = downloadEvent;
			ThreadPool.QueueUserWorkItem(new WaitCallback(DoStartUpdate));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DoStartUpdate(object state)
		{
			try
			{
				if (!string.IsNullOrEmpty(mDownloadUrl))
				{
					string diffcrUpgradeFile = Config.GetOfflineAutoUpgradeFileName();
					if (TypeConvert.CheckIsFileMd5Equal(diffcrUpgradeFile, mNewVersionMd5))
					{
						UpgradeDownloadArgs upgradeDownloadArgs = new UpgradeDownloadArgs();
						upgradeDownloadArgs.state = DownloadState.FINISHED;
						NotifyDownloadEvent(upgradeDownloadArgs);
						return;
					}
					StartDownload(mDownloadUrl, diffcrUpgradeFile);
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

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool NeedUpgrade(string currentVersion, BranchConfig.UpgradeInfo upgradeInfo, ref string downloadUrl, ref string md5)
		{
			if (upgradeInfo == null)
			{
				return false;
			}
			string value;
			value = upgradeInfo.version;
			downloadUrl = upgradeInfo.address;
			md5 = upgradeInfo.versionMD5;
			if (currentVersion == null || value == null)
			{
				return true;
			}
			if (UserSettings.GetKeyValue(UserSettings.Type.AUTO_UPGRADE_IGNORE_CURRENT_VERSION) == bool.TrueString && UserSettings.GetKeyValue(UserSettings.Type.AUTO_UPGRADE_TARGET_VERSION) == value)
			{
				return false;
			}
			int i;
			string[] array = currentVersion.Split('.');
			string[] array2 = value.Split('.');
			for (i = 0; i < array.Length && i < array2.Length; i++)
			{
				int num = Convert.ToInt32(array[i]);
				int num2 = Convert.ToInt32(array2[i]);
				if (num < num2)
				{
					if (i > 1 && !string.IsNullOrEmpty(upgradeInfo.patch))
					{
						downloadUrl = upgradeInfo.patch;
						md5 = upgradeInfo.patchMD5;
					}
					return true;
				}
				if (num > num2)
				{
					return false;
				}
			}
			return i < array2.Length;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StartDownload(string url, string localFile)
		{
			try
			{
				mDownloader = new Downloader(url, localFile);
				mDownloader.StateListener += new EventHandler(OnDownloadStateChanged);
				mDownloader.Start();
			}
			catch (Exception ex)
			{
				LogEx.WARN("[General]", (ex.Message + ex.StackTrace));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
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
				DownloadState state = ((Downloader)sender).State;
				upgradeDownloadArgs.state = ((Downloader)sender).State;
				upgradeDownloadArgs.progress = ((Downloader)sender).Progress / 100.0;
				if (state == DownloadState.FINISHED)
				{
					bool flag = false;
					FileInfo fileInfo = null;
					string offlineAutoUpgradeFileName = Config.GetOfflineAutoUpgradeFileName();
					if (File.Exists(((Downloader)sender).LocalFile))
					{
						fileInfo = new FileInfo(((Downloader)sender).LocalFile);
					}
					if (TypeConvert.CheckIsFileMd5Equal(offlineAutoUpgradeFileName, mNewVersionMd5))
					{
						flag = true;
						string offlineAutoUpgradeCheckFileName = Config.GetOfflineAutoUpgradeCheckFileName();
						NewUpgradeCheckInfo newUpgradeCheckInfo = new NewUpgradeCheckInfo();
						newUpgradeCheckInfo.value = mNewVersionMd5;
						newUpgradeCheckInfo.version = mNewVersionValue;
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
							mUpdateLog.size = fileInfo.Length;
						}
						if (flag)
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
					Downloader downloader = sender as Downloader;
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
				UpgradeDownloadArgs upgradeDownloadArgs2 = new UpgradeDownloadArgs();
				upgradeDownloadArgs2.state = DownloadState.ERROR;
				NotifyDownloadEvent(upgradeDownloadArgs2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void NotifyDownloadEvent(AutoUpgrade.UpgradeDownloadArgs args)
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

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void StopUpdate()
		{
			if (mDownloader != null)
			{
				mDownloader.Stop();
			}
		}

		public class NewUpgradeCheckInfo
		{
			public string value;
			public string version;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public NewUpgradeCheckInfo()
			{
			}
		}
	}
}
