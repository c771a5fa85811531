/*
 * Queues log entries from the client and passes them, one at a time, to a MailBox writer on a
 * dedicated sender thread, while also signalling a separate helper program through window
 * messages. GetInstance must run first, because it creates the static queue, wake-up event and
 * mailbox that every other method shares. StartLog then launches the helper if needed and starts
 * the sender thread. The AddLog overloads tag each entry with a function name and an upload
 * address and enqueue it under a lock. Exit stops new entries, lets the sender drain what is left
 * and disposes the mailbox. SetUserLogItems separately fills a log record with machine and client
 * details.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using CoreUtils.Common;
using CoreUtils.Network.Protocols;
using CoreUtils.DeviceMgr.Utility;

using PCSuitLibary.DataStruct;
using PCSuitLibary.Cache;
using PCSuitLibary.Properties;
using PCSuitLibary.UserLog;
using PCSuitLibary.UserLog.Data;

using ThreadMessaging;
namespace PCSuitLibary.CloudServer
{
    public class UserActionLog
    {
        
        /// <summary>
        /// The string constants select the branch in the private AddLog switch; ActionLogType is
        /// checked only by the public overload that filters performance logs.
        /// </summary>
        public class LogType
        {
            public enum ActionLogType
            {
                Performance,//Performance log
                
            }
            public const string Action = "Action";
            public const string Data = "Data";
            public const string Command = "Command";
        }

        private const string _USERLOG_TAG = "[LOG]";
        private const string _GENERAL_TAG = "[General]";

        //using singleton mode
        private static UserActionLog mUserActionLog = null;
        /// <summary>
        /// Set in GetInstance. DeLogQueue writes every drained entry to it, and both closeMailBox
        /// and the end of DeLogQueue dispose it.
        /// </summary>
        private static MailBox interProcess = null;
        //when it is true, no new logs are accepted.
        private static bool mIsExited = false;

        private static Queue<ProgressPara> logQueue;//store logs which be going to send
        private string flag = null;
        /// <summary>
        /// Guards logQueue between callers of EnLogQueue and the sender thread. It is an instance
        /// field guarding a static queue, so the protection holds only while everything goes
        /// through the singleton.
        /// </summary>
        private object logLock;
        /// <summary>
        /// Signalled after each enqueue so the sender wakes at once instead of waiting out its 500
        /// ms timeout.
        /// </summary>
        private static AutoResetEvent logEvent;


        [DllImport("User32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref COPYDATASTRUCT lParam);
        [DllImport("User32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// Sent to the helper window only as a zeroed struct; lpData would marshal as a pointer to
        /// an ANSI string.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        public UserActionLog()
        {
            logLock = new object();
        }

        /// <summary>
        /// Start a process which is listening the queue .
        /// When there are some new items to be added to queue ,the process will save the items in the instance automatic
        /// until they are sent or discarded because of timeout or failture .
        /// </summary>
        public void StartLog()
        {
            // The helper executable beside the application is launched only when no helper window
            // answers and no process of that name is running. If the launch throws, the catch
            // below is reached before the sender thread is started.
            try
            {
                if (!NotifyHelper())
                {
                    if (Process.GetProcessesByName("NorviTecHelper").Length==0)
                    {
                        Process.Start(Path.Combine(Application.StartupPath, "NorviTecHelper.exe"));
                    }
                }
                // A foreground thread, so the process stays alive until DeLogQueue returns, which
                // happens only after Exit and once the queue is empty.
                Thread queueThread = new Thread(DeLogQueue)
                {
                    ApartmentState = ApartmentState.STA,
                    IsBackground = false,
                };
                queueThread.Start();
            }
            catch (Exception) 
            {
                Console.WriteLine("[ERROR] an error happens when the norvitechelper restart");
            }
               
           
        }
        /// <summary>
        /// Looks for the helper's top-level window by its exact title and, if one is found, sends
        /// it message 0x0401 with an empty data struct. The return value tells whether a window was
        /// found, not whether the helper acted on the message.
        /// </summary>
        public static bool NotifyHelper()
        {

            IntPtr helperWindow = IntPtr.Zero;
            COPYDATASTRUCT myStruct = new COPYDATASTRUCT();
            try
            {
                helperWindow = FindWindow(null, "豌豆荚自动启动");

            }
            catch(Exception)
            {
                LogEx.EXCEPT("FindWinow", "cannot find it correctly");
            }

            if (helperWindow != IntPtr.Zero)
            {
                SendMessage(helperWindow, 0x0401, 0, ref myStruct);
                Console.WriteLine("sendmessage successd");
                return true;
            }
            
            
            return false;
        }

        public void Start()
        {
                // The Start entry goes through EnLogQueue directly, so it is queued even if an
                // earlier Exit left mIsExited true. The flag is cleared afterwards so that later
                // AddLog calls are accepted again.
                ProgressPara para = new ProgressPara();
                para.functionName = "Start";
                EnLogQueue(para);
                mIsExited = false;
                Console.WriteLine("the end of Start is success");
 
        }
        public void Exit()
        {
            try
            {
                // The handle is assigned inside the console output call below; if FindWindow
                // throws, the handle stays zero and no message is sent.
                IntPtr helperWindow = IntPtr.Zero;
                COPYDATASTRUCT myStruct = new COPYDATASTRUCT();
                try
                {
                    Console.WriteLine("the result of findwindow when exits is {0}", helperWindow = FindWindow(null, "豌豆荚自动启动"));
                }catch(Exception)
                {
                }

                if (helperWindow != IntPtr.Zero)
                {
                    // Message 0x0402 goes to the same window that NotifyHelper contacts with
                    // 0x0401.
                    SendMessage(helperWindow, 0x0402, 0, ref myStruct);
                    Console.WriteLine("send the Exit success");
                }
            }catch(Exception)
            {
                Console.WriteLine("[ERROR] an error happens when the norvitechelper exit");
            }

            // Exit is enqueued before mIsExited is set. The sender still drains it, because its
            // loop keeps running while the queue holds items.
            ProgressPara para = new ProgressPara();
            para.functionName = "Exit";
            EnLogQueue(para);

            mIsExited = true;
            // Direct uploads still unsent are saved for the next start.
            InstanceLog.ExitIfStarted();

            // The mailbox is disposed after a one-second pause on its own foreground thread, so
            // entries the sender has already taken can still be written in that time.
            new Thread(closeMailBox)
            {
                ApartmentState = ApartmentState.STA,
                IsBackground = false,
            }.Start();
           
        }
        private void closeMailBox()
        {
            Thread.Sleep(1000);
            interProcess.Dispose();
            
        }

        /// <summary>
        /// Creates the singleton and the static queue, event and mailbox on the first call. Later
        /// calls return the same instance without resetting any of them.
        /// </summary>
        public static UserActionLog GetInstance()
        {
            if (mUserActionLog == null)
            {
                mUserActionLog = new UserActionLog();
                interProcess = MailBox.GetInstance();
                mIsExited = false;
                logQueue = new Queue<ProgressPara>();
                logEvent = new AutoResetEvent(false);
                logQueue.Clear();
            }
            return mUserActionLog;

        }

        public bool AddLog(LogDataItem content, bool isTrigtoSend, LogType.ActionLogType actionLogType)
        {
            // Only performance logs whose sending is enabled are queued.
            if (actionLogType != LogType.ActionLogType.Performance ||
                !BranchConfig.GetIsActionLogSent("performance"))
            {
                // Dropped entries still report success, so true does not mean the entry was
                // queued.
                return true;
            }

            // LogType.Action is a string, so this resolves to the private overload and the entry
            // is queued as an "AddLog" call, even when isTrigtoSend is true.
            return AddLog(content, isTrigtoSend, LogType.Action);
        }
        public bool AddLog(LogDataItem content,bool isTrigtoSend)
        {
            // With isTrigtoSend set, the entry skips the queue and goes straight to InstanceLog;
            // otherwise it is queued as an Action entry with the flag false.
            if (isTrigtoSend)
            {
                InstanceLog.GetInstance().AddLog(content);
                return true;
            }
            else
            {
                return AddLog(content, isTrigtoSend, LogType.Action);
            }
        }
        /// <summary>
        /// Before queuing, stamps the entry with the connected device's IMEI as duid and with its
        /// modal, but only when the cache holds a device with an IMEI. A null entry returns false
        /// without queuing.
        /// </summary>
        public bool AddLog(DataContentItem content, bool isTrigtoSend)
        {
            if (content != null)
            {
                DeviceSystemInfo deviceInfo = CacheDeviceSystemSync.GetInstance().GetDeviceSystemInfo();
                if (deviceInfo != null && deviceInfo.imei != null)
                {
                    content.duid = deviceInfo.imei;
                    content.modal = deviceInfo.modal;
                }
                return AddLog(content, isTrigtoSend, LogType.Data);
            }
            return false;
            

        }
        public bool AddLog(DeviceLog content, bool isTrigtoSend)
        {

            // Queued as "SetPhoneOS"; the private overload forces paraIsTrigtoSend to false for
            // this type.
            return AddLog(content, isTrigtoSend, LogType.Command);

        }
        /// <summary>
        /// Builds a ProgressPara whose functionName and serverAddress depend on logType, then
        /// enqueues it. Returns false only for an unknown logType; a null entry, an exited logger
        /// or an exception each return true with nothing queued.
        /// </summary>
        private bool AddLog(object content, bool isTrigtoSend, string logType)
        {
            try
            {
                if (content != null)
                {
                    if (!mIsExited)
                    {
                        Console.WriteLine("Addlog");
                        ProgressPara para = new ProgressPara();
                        para.paraContent = content;
                        para.paraIsTrigtoSend = isTrigtoSend;
                        switch (logType)
                        {
                            // Action and Command entries both go to the log upload address, and
                            // Data entries go to the data upload address.
                            case UserActionLog.LogType.Action:
                                para.functionName = "AddLog";
                                para.serverAddress = ResourceLibary.LogUploadAddress;
                                break;
                            case UserActionLog.LogType.Data:
                                para.functionName = "SendDataToServer";
                                para.serverAddress = ResourceLibary.DataUploadAddress;
                                break;
                            case UserActionLog.LogType.Command:
                                {
                                    para.functionName = "SetPhoneOS";
                                    para.paraIsTrigtoSend = false;
                                    para.serverAddress = ResourceLibary.LogUploadAddress;
                                    break;
                                }
                            default:
                                {
                                    LogEx.EXCEPT(_GENERAL_TAG, "Unknowd LogType");
                                    return false;
                                }
                        }
                        EnLogQueue(para);
                    }
                }
            }
            catch (Exception)
            {
            }
            return true;
        }
       
        /// <summary>
        /// Enqueues under logLock, then signals logEvent outside the lock. Any exception is printed
        /// to the console and swallowed, so the caller never learns that an entry was lost.
        /// </summary>
        private void EnLogQueue(ProgressPara pThreadPara)
        {
            try
            {
                lock (logLock)
                {
                    logQueue.Enqueue(pThreadPara);
                }
                logEvent.Set();
            }
            catch (Exception exc)
            {
                Console.WriteLine("the EnLogQueue has some problems {0}", exc.Message);
            }
        }
        /// <summary>
        /// Runs the sender loop until Exit has set mIsExited and the queue is empty. On each signal
        /// it moves every queued entry into a local queue under the lock, then writes them to the
        /// mailbox outside the lock, so enqueuing callers are not blocked during the writes. A 500
        /// ms timeout only re-checks the exit condition; entries are moved only after the event
        /// fires.
        /// </summary>
        private void DeLogQueue()    
        {
            try
            {
                Queue<ProgressPara> tempQueue = new Queue<ProgressPara>();
                ProgressPara para;
                while (!mIsExited||logQueue.Count!=0)
                {
                    //wait for the event
                    if (logEvent.WaitOne(500, false))
                    {
                        Console.WriteLine("loop");
                        //read all items form log queue
                        if (logQueue.Count != 0)
                        {
                            lock (logLock)
                            {
                                while (logQueue.Count != 0)
                                {
                                    para = logQueue.Dequeue();
                                    tempQueue.Enqueue(para);
                                }
                            }
                        }
                        else {

                            // Reached when a signal finds nothing to move, for example when an
                            // earlier pass already drained that entry; the loop simply waits
                            // again.
                            continue;
                        }
                       //send data out.
                        while (tempQueue.Count != 0)
                        { 
                            para=tempQueue.Dequeue();
                            interProcess.RunWriter(para);
                        }
                    }
                }
                // Reached only once the loop ends after Exit; the delayed closeMailBox also
                // disposes this same mailbox.
                interProcess.Dispose();
                
           }
           catch(Exception exce)
           {
               LogEx.EXCEPT("the DeLogQueue has some problems {0}", exce.Message);
           }
        }

        /// <summary>
        /// The log server set for this installation (setting "ActionLogAddress"), for when the
        /// built-in address is missing.
        /// </summary>
        public static string GetActionLogAddress()
        {
            return Config.GetConfigValue("ActionLogAddress");
        }

        #region 用户日志信息设置
        /// <summary>
        /// Fills a LogStruct passed as object with client and machine details in a fixed order. Any
        /// exception, including a failed cast, is traced and leaves the remaining fields unset.
        /// </summary>
        public static void SetUserLogItems(object obj)
        {
            try
            {
                LogStruct log = (LogStruct)obj;

                #region Set guid
                // A GUID is created only when none is stored yet, then read back, so every log
                // from this installation carries the same value.
                string localGuid = Config.GetGUIDValue();
                if (String.IsNullOrEmpty(localGuid))
                {
                    Config.InitGUID();
                }
                log.guid = Config.GetGUIDValue();
                LogEx.TRACE(_USERLOG_TAG, "the guid when setting is"+log.guid);

                LogEx.TRACE(_USERLOG_TAG, "Set guid");
                #endregion

                #region Set source
                string source = Config.GetFirstSource();
                log.source = source;

                LogEx.TRACE(_USERLOG_TAG, "Set source");
                #endregion

                #region Set OS
                string os = Environment.OSVersion.VersionString;
                log.pcOS = os;

                LogEx.TRACE(_USERLOG_TAG, "Set OS");
                #endregion

                #region Screen resolution
                // Primary monitor size written as width*height, for example "1920*1080".
                string screen = SystemInformation.PrimaryMonitorSize.Width.ToString() + "*" + SystemInformation.PrimaryMonitorSize.Height.ToString();
                log.pcScreen = screen;
                LogEx.TRACE(_USERLOG_TAG, "Set PCScreen");
                #endregion

                #region 应用程序版本
                string clientVersion = Config.GetApplicationVersion();
                log.clientVersion = clientVersion;

                LogEx.TRACE(_USERLOG_TAG, "Set client");
                #endregion

                #region IP address
                string HostName = Dns.GetHostName(); //得到主机名
                // The addresses come from resolving this machine's own host name through DNS.
                IPAddress[] addressList = Dns.GetHostAddresses(HostName);   //解析主机IP地址

                // Each non-null address is appended with a trailing semicolon, so two addresses A
                // and B give "A;B;". With no addresses the field stays null.
                string ipaddress = null;
                if (addressList != null)
                {
                    foreach (IPAddress address in addressList)
                    {
                        if (address != null)
                        {
                            ipaddress += address.ToString() + ";";
                        }
                    }
                }
                log.ipAddress = ipaddress;

                LogEx.TRACE(_USERLOG_TAG, "Set IP");
                Console.WriteLine("Set IP");
                #endregion



                #region 电脑操作系统为32Bit/64Bit
                // Recorded as the text form of whatever WindowsHelper reports for the Windows
                // bitness.
                log.pcOSBits = WindowsHelper.GetWindowsBit().ToString();
                #endregion

                #region .NET Framework 版本
                string NetFrameworkVersion = WindowsHelper.GetNetFrameworkVersion();
                // A null or empty version is recorded as "Unknown"; the IE version below follows
                // the same rule.
                if (String.IsNullOrEmpty(NetFrameworkVersion))
                {
                    log.pcNetFrameVersion = "Unknown";
                }
                else
                {
                    log.pcNetFrameVersion = NetFrameworkVersion;
                }
                LogEx.TRACE(_USERLOG_TAG, "Set .NET Framework Version");
                #endregion

                #region IE版本号
                string ieVersion = WindowsHelper.GetIEVersion();
                if (String.IsNullOrEmpty(ieVersion))
                {
                    log.pcIEVersion = "Unknown";
                }
                else
                {
                    log.pcIEVersion = ieVersion;
                }
                LogEx.TRACE(_USERLOG_TAG, "Set IE Version");
                #endregion
            }
            catch (Exception excp)
            {
                LogEx.TRACE(_USERLOG_TAG, "SetUserLogItems__" + excp.Message);
            }
        }
        
        #endregion

    }
    /// <summary>
    /// One queued entry: the mailbox call name, the payload, whether to send it at once, and the
    /// upload address chosen in AddLog.
    /// </summary>
    [Serializable]
    public class ProgressPara
    {
        public string functionName;
        public object paraContent;
        public bool paraIsTrigtoSend;
        public string serverAddress;
    }
}
