/*
 * Mirrors the connection status held by CacheDeviceSystemSync and notifies its own watchers only
 * when that status differs from the last one seen. CacheDeviceSystemSync calls
 * DeviceorStorageChangedSyncCallback whenever it raises its event. USBDevicesChangedCallback drops
 * monitor devices that have gone and clears the system info, which loops back here through that
 * same event.
 */
using DALMEVIA.PCSuit.Network.ConnectionService;

namespace PCSuitLibary.Cache
{
	internal class CacheMultiDeviceStatus : CacheWatcher
	{
		private CacheDeviceSystemSync mDeviceSystem;

		/// <summary>
		/// Starts at NONE, so no event fires until the status first moves away from NONE.
		/// </summary>
		private DeviceConnectionStatus currentConnectedStatus;

		private static CacheMultiDeviceStatus instance;

		private CacheMultiDeviceStatus()
		{
			mDeviceSystem = CacheDeviceSystemSync.GetInstance();
			currentConnectedStatus = DeviceConnectionStatus.NONE;
		}

		~CacheMultiDeviceStatus()
		{
		}

		internal static CacheMultiDeviceStatus GetInstance()
		{
			if (instance == null)
			{
				instance = new CacheMultiDeviceStatus();
			}
			return instance;
		}

		internal DeviceConnectionStatus GetConnectedStatus()
		{
			return mDeviceSystem.GetDeviceStatus();
		}

		private void UpdateCacheStatus(string error)
		{
			DeviceConnectionStatus connectedStatus = GetConnectedStatus();
			if (currentConnectedStatus != connectedStatus)
			{
				currentConnectedStatus = connectedStatus;
				CallbackEvent(error);
			}
		}

		internal void USBDevicesChangedCallback()
		{
			DeviceConnectionStatus connectedStatus = GetConnectedStatus();
			IDeviceMonitor deviceMonitor = ConnectionMgr.GetInstance().GetDeviceMonitor();
			var storageDeviceList = deviceMonitor.GetStorageDevices(false);
			var androidDeviceList = deviceMonitor.GetAndroidDevices(false);
			// When a status is set, a vanished storage device is dropped and the info cleared. The
			// Android branch also clears the info whenever the Android list is null, even if no
			// Android device was connected. With NONE, vanished devices are only dropped, without
			// clearing info or notifying.
			if (connectedStatus != DeviceConnectionStatus.NONE)
			{
				if ((storageDeviceList != null && !deviceMonitor.Exists(deviceMonitor.ConnectedStorageDevice)) || storageDeviceList == null)
				{
					if (deviceMonitor.ConnectedStorageDevice != null)
					{
						deviceMonitor.ConnectedStorageDevice = null;
						CacheDeviceSystemSync.GetInstance().ClearCacheDeviceSystemInfo();
					}
				}
                if ((androidDeviceList != null && deviceMonitor.ConnectedAndroidDevice != null && !deviceMonitor.Exists(deviceMonitor.ConnectedAndroidDevice)) || androidDeviceList == null)
				{
					deviceMonitor.ConnectedAndroidDevice = null;
					CacheDeviceSystemSync.GetInstance().ClearCacheDeviceSystemInfo();
				}
			}
			else
			{
				if (!deviceMonitor.Exists(deviceMonitor.ConnectedStorageDevice))
				{
					deviceMonitor.ConnectedStorageDevice = null;
				}
				if (!deviceMonitor.Exists(deviceMonitor.ConnectedAndroidDevice))
				{
					deviceMonitor.ConnectedAndroidDevice = null;
				}
			}
		}

		public void DeviceorStorageChangedSyncCallback(string errorString)
		{
			UpdateCacheStatus(null);
		}
	}
}
