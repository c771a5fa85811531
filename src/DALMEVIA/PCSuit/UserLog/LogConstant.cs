/*
 * Holds log record names as string constants in three nested classes: Data for content statistics,
 * Action for events and Exception for failures. Several values equal what a record class returns
 * from GetClassName, such as SuccessConnectLog, AppStartedEvent and EBookLog. A constant and the
 * class with the same text therefore refer to the same record name, and changing one without the
 * other splits them.
 */
namespace DALMEVIA.PCSuit.UserLog
{
    public class LogConstant
    {
        public class Data
        {
            /// <summary>
            /// The text differs from the constant's name: DEVICE is WelcomeLog.
            /// </summary>
            public const string DEVICE = "WelcomeLog";
            public const string CONTACT = "ContactsLog";
            public const string SMS = "SMSLog";
            public const string APP = "AppLog";
            public const string APPMARKET = "AppMarket";
            public const string MUSIC = "Music";
            public const string BACKUPRESTORE = "BackupRestoreLog";
            public const string VIDEO = "VideoLog";
            public const string EBOOK = "EBookLog";
            public const string PHOTO = "PhotoLog";
            public const string DRIVER = "DriverLog";
            public const string ERROR = "ErrorLog";
            public const string DEVICEGUID = "DeviceGuid";
        }

        public class Action //动作记录，状态记录。
        {
            public const string EXTERNAL_CALL = "ExternalCallEvent"; //外部应用调用
            public const string BUTTON_CLICK = "ButtonClickEvent"; //按钮
            /// <summary>
            /// This is the name AppStartedLog reports, which is why it ends in Event rather than
            /// Log.
            /// </summary>
            public const string APP_STARTED = "AppStartedEvent";
            public const string APP_STOPPED = "AppStoppedEvent";
            public const string APP_MARKET_CLICK_LOG = "AppMarketClickLog";
            public const string CONNECT_SUCCESS = "SuccessConnectLog";
            public const string CONNECT_UNSUCCESS = "UnsuccessConnectLog";
            public const string SYSTEM_NOTIFICATION = "SystemNotificationLog";
            public const string DOWNLOAD = "Download";
            public const string APPMARKETDOWNLOAD = "AppMarketDownloadLog";
            public const string APPMARKETINSTALL = "AppMarketInstallLog";
            public const string CONNECTION_GUIDE_LOG = "ConnectionGuideLog";
            public const string USB_INSERT_LOG = "UsbInsertLog";
            public const string USB_REMOVE_LOG = "UsbRemoveLog";
            public const string DEVICE_IDENTIFICATION_LOG = "DeviceIdentificationLog";
            /// <summary>
            /// Same text as AndroidDeviceCheckTimeLog.GetClassName returns.
            /// </summary>
            public const string ANDROID_DEVICE_CHECK_TIME_LOG = "AndroidDeviceCheckTimeLog";
            public const string EBOOK_DOWNLOAD_TRACK = "EBookDownloadTrack";
        }

        /// <summary>
        /// Inside LogConstant this nested class hides System.Exception, so code there must qualify
        /// the system type to use it.
        /// </summary>
        public class Exception //异常
        {
            public const string CRASH = "CrashLog";
            public const string GENERAL_EXCEPTION = "ExceptionLog"; //被catch 住的异常
            public const string THREAD_EXCEPTION = "ThreadExceptionLog";
            public const string UNHANDLED_EXCEPTION = "UnhandledExceptionLog";
        }
    }
}
