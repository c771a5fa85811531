/*
 * Two snapshots of device discovery, one for a successful connection and one for a failed one.
 * Each lists the mass storage, composite and ADB devices seen, plus the device being worked with.
 * Only the success variant records root permission. The lists and devices start null and are
 * filled by the caller.
 */
using System;
using System.Collections.Generic;
using DALMEVIA.PCSuit;
using DALMEVIA.PCSuit.Network.ConnectionService;
using CoreUtils.Common;
using Newtonsoft.Json;

namespace PCSuitLibary.UserLog.Action
{
    public class SuccessConnectLog : UserLogBase
    {
        public DeviceInfo.TYPE deviceType;
        public bool hasRootPermission;
        public StorageDevice workingMassStorageDevice;
        public AndroidDevice workingCompositeDevice;
        public List<StorageDevice> massStorageList;
        public List<AndroidDevice> compositeDeviceList;
        public List<DeviceInfo> adbDeviceList;
        public override string GetClassName()
        {
            return "SuccessConnectLog";
        }
    }

    /// <summary>
    /// Mirrors SuccessConnectLog except that it has no hasRootPermission field and reports a
    /// different class name.
    /// </summary>
    public class ConnectUnsuccessLog : UserLogBase
    {
        public DeviceInfo.TYPE deviceType;
        public StorageDevice workingMassStorageDevice;
        public AndroidDevice workingCompositeDevice;
        public List<StorageDevice> massStorageList;
        public List<AndroidDevice> compositeDeviceList;
        public List<DeviceInfo> adbDeviceList;
        public override string GetClassName()
        {
            return "UnsuccessConnectLog";
        }
    }
}
