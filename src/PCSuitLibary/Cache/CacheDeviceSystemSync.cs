/*
 * Holds the connected device's system info and derives a connection status from the devices the
 * device monitor reports and from the reported SD size. Setting or clearing the info recomputes
 * the status and raises CallbackEvent. That event first lets CacheMultiDeviceStatus compare the
 * new status with the last one it saw, then notifies ordinary watchers. For a storage device,
 * GetUDiskSystemInfo reads disk sizes on the calling thread. It then counts audio, video, e-book
 * and photo files on a thread-pool thread, writing the results into the same DeviceSystemInfo
 * object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CoreUtils.Common;
using CoreUtils.Consts;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Delegates;
using DALMEVIA.PCSuit;
using DALMEVIA.PCSuit.Network.ConnectionService;
using DALMEVIA.PCSuit.Network.ConnectionService.SD;

namespace PCSuitLibary.Cache
{
	public class CacheDeviceSystemSync : CacheWatcher
	{
		private DeviceSystemInfo mDeviceSystemInfo;

		private DeviceConnectionStatus mConnectedStatus;

		private static CacheDeviceSystemSync mInstance;

		private CacheDeviceSystemSync()
		{
			mConnectedStatus = DeviceConnectionStatus.NONE;
		}

		public static CacheDeviceSystemSync GetInstance()
		{
			if (mInstance == null)
			{
				mInstance = new CacheDeviceSystemSync();
			}
			return mInstance;
		}

		protected override void CallbackEvent(string error)
		{
			// The multi-device cache reads GetDeviceStatus from here, so mConnectedStatus must
			// already be updated before this override runs.
			CacheMultiDeviceStatus.GetInstance().DeviceorStorageChangedSyncCallback(null);
			base.CallbackEvent(error);
		}

		public void SetDeviceSystemInfo(DeviceSystemInfo info)
		{
			mDeviceSystemInfo = info;
			UpdateConnectStatus();
			// Music and video figures are blanked in SD mode and when there is no SD card; these
			// writes go through mDeviceSystemInfo, so info must be non-null whenever the status
			// comes out as either value.
			if (GetDeviceStatus() == DeviceConnectionStatus.SDMODE || GetDeviceStatus() == DeviceConnectionStatus.NOSD_CARD)
			{
				mDeviceSystemInfo.musicCount = null;
				mDeviceSystemInfo.musicSize = null;
				mDeviceSystemInfo.videoCount = null;
				mDeviceSystemInfo.videoSize = null;
			}
			CallbackEvent(null);
		}

		public void ClearCacheDeviceSystemInfo()
		{
			mDeviceSystemInfo = null;
			UpdateConnectStatus();
			CallbackEvent(null);
		}

		private void UpdateConnectStatus()
		{
            IDeviceMonitor deviceMonitor = ConnectionMgr.GetInstance().GetDeviceMonitor();
			// A USB Android device takes precedence over a Wi-Fi device, and both branches need
			// system info. sdSize must be a numeric string, because long.Parse throws otherwise
			// and nothing here catches it. Example: "1024" gives ONLINE, "0" gives NOSD_CARD and
			// "-1" gives NOT_MOUNTED. Over Wi-Fi, zero and negative sizes both give NOT_MOUNTED.
			if (mDeviceSystemInfo != null && deviceMonitor.ConnectedAndroidDevice != null)
			{
				if (long.Parse(GetDeviceSystemInfo().sdSize) > 0)
				{
					mConnectedStatus = DeviceConnectionStatus.ONLINE;
				}
				else if (Convert.ToInt32(GetDeviceSystemInfo().sdSize) == 0)
				{
					mConnectedStatus = DeviceConnectionStatus.NOSD_CARD;
				}
				else
				{
					mConnectedStatus = DeviceConnectionStatus.NOT_MOUNTED;
				}
			}
			else if (mDeviceSystemInfo != null && deviceMonitor.ConnectedWifiDevice != null)
			{
				if (long.Parse(GetDeviceSystemInfo().sdSize) > 0)
				{
					mConnectedStatus = DeviceConnectionStatus.ONLINE;
				}
				else
				{
					mConnectedStatus = DeviceConnectionStatus.NOT_MOUNTED;
				}
			}
			else if (deviceMonitor.ConnectedStorageDevice != null && deviceMonitor.ConnectedAndroidDevice == null)
			{
				mConnectedStatus = DeviceConnectionStatus.SDMODE;
			}
			else
			{
				mConnectedStatus = DeviceConnectionStatus.NONE;
			}
		}

		public DeviceConnectionStatus GetDeviceStatus()
		{
			return mConnectedStatus;
		}

		public DeviceSystemInfo GetDeviceSystemInfo()
		{
			return mDeviceSystemInfo;
		}

		public void GetUDiskSystemInfo(BasicCallback finishedCallback)
		{
			if (mConnectedStatus == DeviceConnectionStatus.NONE || mConnectedStatus == DeviceConnectionStatus.OFFLINE)
			{
				UpdateConnectStatus();
			}
			UpdateUDiskCacheData(finishedCallback);
			CacheMultiDeviceStatus.GetInstance().DeviceorStorageChangedSyncCallback(null);
			// finishedCallback runs here on the calling thread right after the disk sizes are
			// read. It is also handed to the background count, which can call it a second time
			// once the media figures are written.
			if (finishedCallback != null)
			{
				finishedCallback(null);
			}
		}

		private void UpdateUDiskCacheData(BasicCallback o)
		{
			// An empty info object is created so the disk sizes have somewhere to go even when no
			// device info was set.
			if (mDeviceSystemInfo == null)
			{
				mDeviceSystemInfo = new DeviceSystemInfo();
			}
			try
			{
                StorageDevice connectedStorageDevice = ConnectionMgr.GetInstance().GetDeviceMonitor().ConnectedStorageDevice;
				if (connectedStorageDevice != null)
				{
					string path = connectedStorageDevice.name;
					long totalSize = 0L;
					long freeBytes = 0L;
					long availableFreeSpace = 0L;
					// The storage device's name serves as the path for the disk query. The sizes
					// go both onto the device object and, as strings, into sdSize and sdAvailable.
					DiskInfo.GetDiskFreeSpaceEx(path, ref freeBytes, ref totalSize, ref availableFreeSpace);
					connectedStorageDevice.totalSize = totalSize;
					connectedStorageDevice.availableFreeSpace = availableFreeSpace;
					mDeviceSystemInfo.sdSize = totalSize.ToString();
					mDeviceSystemInfo.sdAvailable = availableFreeSpace.ToString();
					StartBackThreadCalMediaFormat(o);
				}
			}
			catch (Exception ex)
			{
				LogEx.TRACE("[SDMode]", "SD's size found exception" + ex.Message);
			}
		}

		private void StartBackThreadCalMediaFormat(BasicCallback finishedCallback)
		{
            ThreadPool.QueueUserWorkItem(BackThreadMediaFormatCalProc, finishedCallback);
		}

		/// <summary>
		/// The four categories are counted one after another, each in its own try, so a failure in
		/// one leaves the others to run. A file whose length cannot be read still adds to the count
		/// but not to the size. When a scan returns null, that category keeps its previous figures.
		/// The null checks on mDeviceSystemInfo cover the info being cleared while the scan runs.
		/// </summary>
		private void BackThreadMediaFormatCalProc(object finishedCallback)
		{
			try
			{
				LocalDiskConnectionHelper localDiskConnectionHelper = new LocalDiskConnectionHelper();
				List<FileInfo> list = null;
				long totalSize = 0L;
				try
				{
					list = localDiskConnectionHelper.GetFiles(MediaFormats.Audio.value, true);
					if (list != null)
					{
						foreach (FileInfo file in list)
						{
							try
							{
								totalSize += file.Length;
							}
							catch (Exception ex2)
							{
								LogEx.TRACE("[SDMode]", "Count Music's size found exception" + ex2.Message);
							}
						}
						if (mDeviceSystemInfo != null)
						{
							mDeviceSystemInfo.musicCount = list.Count.ToString();
							mDeviceSystemInfo.musicSize = TypeConvert.SetBytesSizetoSizeString(totalSize);
						}
					}
				}
				catch (Exception ex3)
				{
					LogEx.TRACE("[SDMode]", "Count Music's size found exception" + ex3.Message);
				}
				try
				{
					list = localDiskConnectionHelper.GetFiles(MediaFormats.Video.value, true);
					if (list != null)
					{
						// Reset because the same variable still holds the audio total.
						totalSize = 0L;
						foreach (FileInfo file in list)
						{
							try
							{
								totalSize += file.Length;
							}
							catch (Exception ex4)
							{
								LogEx.TRACE("[SDMode]", "Count Video's size found exception" + ex4.Message);
							}
						}
						if (mDeviceSystemInfo != null)
						{
							mDeviceSystemInfo.videoCount = list.Count.ToString();
							mDeviceSystemInfo.videoSize = TypeConvert.SetBytesSizetoSizeString(totalSize);
						}
					}
				}
				catch (Exception ex5)
				{
					LogEx.TRACE("[SDMode]", "Count Video's size found exception" + ex5.Message);
				}
				try
				{
					list = LocalDiskConnectionHelper.GetLocalFileList(MediaFormats.EBook.allScanDir, MediaFormats.EBook.extensions);
					if (list != null)
					{
						totalSize = 0L;
						foreach (FileInfo file in list)
						{
							try
							{
								totalSize += file.Length;
							}
							catch (Exception ex6)
							{
								LogEx.TRACE("[SDMode]", "Count Video's size found exception" + ex6.Message);
							}
						}
						if (mDeviceSystemInfo != null)
						{
							mDeviceSystemInfo.ebookCount = list.Count.ToString();
							mDeviceSystemInfo.ebookSize = TypeConvert.SetBytesSizetoSizeString(totalSize);
						}
					}
				}
				catch (Exception ex7)
				{
					LogEx.WARN("[SDMode]", "Count Ebook's size found exception" + ex7.Message);
				}
				try
				{
					list = localDiskConnectionHelper.GetFiles(MediaFormats.Photo.extensions, true);
					if (list != null)
					{
						totalSize = 0L;
						foreach (FileInfo file in list)
						{
							try
							{
								totalSize += file.Length;
							}
							catch (Exception ex8)
							{
								LogEx.TRACE("[SDMode]", "Count Video's size found exception" + ex8.Message);
							}
						}
						if (mDeviceSystemInfo != null)
						{
							mDeviceSystemInfo.photoCount = list.Count.ToString();
							mDeviceSystemInfo.photoSize = TypeConvert.SetBytesSizetoSizeString(totalSize);
						}
					}
				}
				catch (Exception ex9)
				{
					LogEx.WARN("[SDMode]", "Count Photo's size found exception" + ex9.Message);
				}
				// No CallbackEvent is raised from this thread, so results reach callers only
				// through finishedCallback.
				if (finishedCallback != null)
				{
					((BasicCallback)finishedCallback)(null);
				}
			}
			catch (Exception ex10)
			{
				LogEx.TRACE("[Cache]", ex10.Message);
			}
		}
	}
}
