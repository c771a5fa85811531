/*
 * Defines two user log records built on UserLogBase. One carries device identification and USB
 * device details; the other carries the device lists seen when a connection failed. Each reports
 * its record name through GetClassName.
 */
using System;
using PCSuitLibary.UserLog;
using System.Collections.Generic;
using DALMEVIA.PCSuit.Model;
using DALMEVIA.PCSuit.Network.ConnectionService;

namespace DALMEVIA.PCSuit.UserLog.Action
{
    public class DeviceIdentificationLog : UserLogBase
    {
        public string brand;

        public string product;

        public string rom;

        public string email;

        public List<string> usbDeviceList;

        public List<string> usbDeviceDescription;

        public List<string> usbDeviceClassGuid;

        public override string GetClassName()
        {
            return "DeviceIdentificationLog";
        }

        /// <summary>
        /// The three USB lists start empty so entries can be added without null checks; the string
        /// fields stay null until set.
        /// </summary>
        public DeviceIdentificationLog()
        {
            usbDeviceList = new List<string>();
            usbDeviceDescription = new List<string>();
            usbDeviceClassGuid = new List<string>();
        }
    }

    public class ConnectUnsuccessLog : UserLogBase
    {
        public bool isWifiMode;

        public StorageDevice workingMassStorageDevice;

        public AndroidDevice workingCompositeDevice;

        public List<StorageDevice> massStorageList;

        public List<AndroidDevice> compositeDeviceList;

        public List<DeviceInfo> adbDeviceList;

        public override string GetClassName()
        {
            // The reported name, UnsuccessConnectLog, differs from the class name.
            return "UnsuccessConnectLog";
        }
    }
}
