namespace PCSuitLibary.DataStruct
{
    /// <summary>
    /// What the phone reports about itself; counts and sizes are kept as text, as the log records
    /// take them.
    /// </summary>
    public class DeviceSystemInfo
    {
        public string imei;
        public string modal;
        public string osVersion;
        public string brand;
        public string sdSize;
        public string sdAvailable;
        public int contactCount;
        public int smsCount;
        public int smsUnread;
        public int smsDraft;
        public string newestSMSDate;
        public int appCount;
        public string musicCount;
        public string musicSize;
        public string videoCount;
        public string videoSize;
        public string ebookCount;
        public string ebookSize;
        public string photoCount;
        public string photoSize;
        public string isWifiValid;
        public string isMobileNetworkValid;
        public string isWifiConnected;
    }
}
