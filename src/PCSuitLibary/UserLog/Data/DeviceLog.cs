/*
 * Holds a snapshot of device state taken when a device connects: model, OS, storage, message, app
 * and media counts, network flags, name, last backup time and browser. Sizes, music and video
 * counts and the network flags are kept as strings, while contact, SMS and app counts are ints. It
 * is reported as "WelcomeLog".
 */
using System;
using Newtonsoft.Json;

namespace PCSuitLibary.UserLog.Data
{
    /// <summary>
    /// Marks the type for .NET runtime serialization, on top of the public fields.
    /// </summary>
    [Serializable]
    public class DeviceLog : UserLogBase
    {
        public String modal;
        public String osVersion;
        public String brand;
        public String sdSize;
        public String sdAvailable;
        public int contactCount;
        public int smsCount;
        public int smsUnread;
        public int smsDraft;
        public String musicCount;
        public int appCount;
        public String isWifiValid;
        public String isMobileNetworkValid;
        public String isWifiConnected;
        public String deviceName;

        public String lastBackupTime;

        public String internetExplorer;

        public String videoCount;

        public override string GetClassName()
        {
            return "WelcomeLog";
        }
        /// <summary>
        /// Copies each of the 18 parameters into the field with the same name. Callers pass them by
        /// position, and several neighbouring parameters are strings, so a reordered call still
        /// compiles but fills the wrong fields.
        /// </summary>
        public DeviceLog(string modal, string osVersion, string brand, string sdSize, string sdAvailable,
           int contactCount, int smsCount, int smsUnread, int smsDraft, string musicCount,
           int appCount, string isWifiValid, string isMobileNetworkValid, string isWifiConnected,
           string deviceName, string lastBackupTime, string internetExplorer, string videoCount)
        {
            this.modal = modal;
            this.osVersion = osVersion;
            this.brand = brand;
            this.sdSize = sdSize;
            this.sdAvailable = sdAvailable;
            this.contactCount = contactCount;
            this.smsCount = smsCount;
            this.smsUnread = smsUnread;
            this.smsDraft = smsDraft;
            this.musicCount = musicCount;
            this.appCount = appCount;
            this.isWifiValid = isWifiValid;
            this.isMobileNetworkValid = isMobileNetworkValid;
            this.isWifiConnected = isWifiConnected;
            this.deviceName = deviceName;
            this.lastBackupTime = lastBackupTime;
            this.internetExplorer = internetExplorer;
            this.videoCount = videoCount;

        }
    }
}
