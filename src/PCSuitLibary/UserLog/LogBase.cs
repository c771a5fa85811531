/*
 * Shared pieces of the user log. LogConstant holds the type names that log classes return from
 * GetClassName, grouped as Data, Action and Exception. LogDataItem pairs a type and a value with
 * the local time of its creation, and LogStruct carries the device and PC fields of LogBase plus a
 * list of those pairs. DataContentItem describes one content record tagged by a banded DataType.
 * Apart from LogDataItem's constructor, none of these classes fills its own fields.
 */
using System.Collections.Generic;
using System;
namespace PCSuitLibary.UserLog
{

    /// <summary>
    /// Nested classes group the string names; for example, CrashLog returns Exception.CRASH and
    /// WelcomeAppUserRecommendLog returns Action.WELCOME_APP_USER_RECOMMEND.
    /// </summary>
    public class LogConstant
    {
        public class Data
        {
            // WelcomePC UserHabbit
            public const String DEVICE = "WelcomeLog";
            public const String CONTACT = "ContactsLog";
            public const String SMS = "SMSLog";
            public const String APP = "AppLog";
            public const String APPMARKET = "AppMarket";
            public const String MUSIC = "Music";
            public const String BACKUPRESTORE = "BackupRestoreLog";
            public const String VIDEO = "VideoLog";
            public const String EBOOK = "EBookLog";
            public const String PHOTO = "PhotoLog";

            // Performance
            public const String DRIVER = "DriverLog";           // 驱动下载速度
            public const String ERROR = "ErrorLog";             // 发送安装驱动的过程中，要记录用户的操作过程与机型信息

            public const String DEVICEGUID = "DeviceGuid";      // 设备指纹
            public const String DOWNLOADSIZE = "DownloadSizeLog"; //下载文件&图片大小
        }

        public class Action
        {
            // General
            public const String EXTERNAL_CALL = "ExternalCallEvent";
            public const String BUTTON_CLICK = "ButtonClickEvent";
            public const String APP_STARTED = "AppStartedEvent";
            public const String APP_STOPPED = "AppStoppedEvent";

            public const String APP_MARKET_CLICK_LOG = "AppMarketClickLog";
            public const String APP_MARKET_CATEGORY_CLICK_LOG = "AppMarketCategoryClickLog";
            public const String APP_LOCAL_INSTALL_LOG = "AppLocalInstallLog";

            public const String CONNECT_SUCCESS = "SuccessConnectLog";
            public const String CONNECT_UNSUCCESS = "UnsuccessConnectLog";
            public const String NEW_CONNECT_UNSUCCESS = "NewUnsuccessConnectLog";
            public const String CONNECT_RATE = "ConnectRateLog";
            public const String DISCONNECT = "DisconnectLog";
            public const String SYSTEM_NOTIFICATION = "SystemNotificationLog";

            // User Habbit
            public const String DOWNLOAD = "Download";

            //AppMarket
            public const String APPMARKETDOWNLOAD = "AppMarketDownloadLog";
            public const String APPMARKETINSTALL = "AppMarketInstallLog";


            // Performance
            #region Performance

            public const String CONNECTION_GUIDE_LOG = "ConnectionGuideLog";               // 连接引导
            public const String USB_INSERT_LOG = "UsbInsertLog";                            // 插拔手机时间
            public const String USB_REMOVE_LOG = "UsbRemoveLog";                            // 插拔手机时间
            public const String DEVICE_IDENTIFICATION_LOG = "DeviceIdentificationLog";      // 设备判断时间
            public const String ANDROID_DEVICE_CHECK_TIME_LOG = "AndroidDeviceCheckTimeLog";// 设备类型判断总时间

            #endregion


            public const String VIDEO_DOWNLOAD = "VideoDownload";
            public const String EBOOK_DOWNLOAD_TRACK = "EBookDownloadTrack";

            //Backup and restore
            public const String BACKUP_RESOTRE = "backuprestore";

            //自助下架
            public const String WELCOME_APP_USER_RECOMMEND = "welcomeappuserrecommend";

            //网址导航
            public const String BROWSER_URL_CHANGE = "browserurlchange";

            //联系人头像
            public const String CONTACT_CLICK = "contactclick";

            //IE插件
            public const String IE_ADDIN_LOG = "IEaddin";

            //短信发送日志
            public const String SMS_SEND_LOG = "SmsSendLog";

            /// <summary>
            /// 失败的数量
            /// </summary>
            public const String SENT_FAILED_COUNT_LOG = "SentFailedCountLog";
        }

        /// <summary>
        /// One name each for CrashLog, ExceptionLog, ThreadExceptionLog and UnhandledExceptionLog,
        /// in that order.
        /// </summary>
        public class Exception
        {
            public const String CRASH = "CrashLog";
            public const String GENERAL_EXCEPTION = "ExceptionLog";
            public const String THREAD_EXCEPTION = "ThreadExceptionLog";
            public const String UNHANDLED_EXCEPTION = "UnhandledExceptionLog";          
        }
    }

    /// <summary>
    /// Serializable type and value pair; both strings are stored as passed, including null.
    /// </summary>
    [System.Serializable]
    public class LogDataItem
    {
        public String type;
        public String value;
        public String time;

        public LogDataItem(String type, String value)
        {
            this.type = type;
            this.value = value;
            // Set once, from the local clock, and formatted by the current culture, so the text
            // layout, such as day and month order, depends on the machine's settings.
            this.time = DateTime.Now.ToString();
        }

    }

    /// <summary>
    /// Device, phone and PC description fields shared by log records. Because the constructor does
    /// nothing, every field stays null until a caller sets it.
    /// </summary>
    public class LogBase
    {
        public String guid;
        public String phoneOS;
        public String phoneType;
        public String phoneBrand;
        public String pcOS;
        public String pcOSBits;
        public String pcScreen;
        public String pcNetFrameVersion;
        public String pcIEVersion;
        public String clientVersion;
        public String source;

        public String ipAddress;

        public LogBase()
        {
        }
        
    }

    /// <summary>
    /// Adds the list of LogDataItem pairs; logPair starts null, so the list must be created before
    /// items are added.
    /// </summary>
    public class LogStruct : LogBase
    {
        public List<LogDataItem> logPair;

        public LogStruct()
        {
        }

    }



    /// <summary>
    /// Serializable content record. Unlike LogDataItem, nothing here is filled automatically:
    /// content, duid, modal and time are plain strings that start null.
    /// </summary>
    [System.Serializable]
    public class DataContentItem
    {
        /// <summary>
        /// Types are banded in steps of 10000: App is 10000, with app detail kinds at 10001 to
        /// 10005, then Video 20000, Music 30000 and Ebook 40000. Notset 0 is the value of a new
        /// item.
        /// </summary>
        public enum DataType : int
        {
            Notset = 0,
            App = 10000,
            App_Download_Detail = 10001,
            App_Install_Detail = 10002,
            App_Uninstall_Detail = 10003,
            App_Remove_UserRecommend_Welcome = 10004,
            App_Remove_UserRecommend_App = 10005,
            Video = 20000,
            Music = 30000,
            Ebook = 40000,
        }; 

        public DataType type;
        public String content;      //现有项目的类型ID + 内容包
        public String duid;         //设备固件硬编码
        public String modal;
        public String time;
    }
}
