using System;
using Newtonsoft.Json;
namespace PCSuitLibary.UserLog.Action
{
    /// <summary>
    /// Explicit values keep the reported numbers stable; add new members at the end.
    /// </summary>
    public enum WifiAutoConnectionStatus
    {
        NO_NETWORK = 0,
        NEW_ADD = 1,
        UPDATE_SSID = 2,
        NOT_CONNECTED = 3,
        FAILED = 4,
        CHANGED = 5,
        DISABLED = 6
    }

    /// <summary>
    /// Explicit values are what get reported; don't renumber them.
    /// </summary>
    public enum LinkContent
    {
        NO_BACKUP = 0,
        HAS_BACKUP = 1,
        VIDEO = 2,
        PHOTO = 3,
        MUSIC = 4,
        EBOOK = 5,
        KNOW = 6,
        SETTING_ACCOUNT_BUTTON = 7,
        SETTING_ACCOUNT_LINK = 8
    }

    /// <summary>
    /// Result of an automatic Wi-Fi connection attempt and whether it was started automatically.
    /// </summary>
    public class WifiAutoConnectionLog : UserLogBase
    {
        public WifiAutoConnectionStatus State;

        public bool IsAuto;
    }

    /// <summary>
    /// wifi page index页面点击内容链接 
    /// </summary>
    public class WifiLinkClickLog : UserLogBase
    {
        public LinkContent content;
    }
}
