/*
 * Records a successful device connection: whether it used Wi-Fi and had root, the storage and
 * composite devices in use, and the lists of devices found. Its class name matches
 * LogConstant.Action.CONNECT_SUCCESS.
 */
using System;
using PCSuitLibary.UserLog;
using System.Collections.Generic;
using DALMEVIA.PCSuit.Network.ConnectionService;

namespace DALMEVIA.PCSuit.UserLog.Action
{
    public class SuccessConnectLog : UserLogBase
    {
        public bool isWifiMode; //是否wifi连接模式
        public bool hasRootPermission; //是否root
        public StorageDevice workingMassStorageDevice; //正在使用的Mass storage设备
        public AndroidDevice workingCompositeDevice; //正在使用的Composite设备

        public List<StorageDevice> massStorageList;
        public List<AndroidDevice> compositeDeviceList;
        public List<DeviceInfo> adbDeviceList;


        public override string GetClassName()
        {
            return "SuccessConnectLog";
        }
    }
}
