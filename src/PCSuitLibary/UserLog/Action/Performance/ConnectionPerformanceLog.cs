/*
 * Timing and memory records for performance tracing. TimingPerformanceLog turns a running
 * Stopwatch into elapsed milliseconds at construction and writes it to the trace log at once, so
 * each subclass traces simply by being created. Many subclasses add nothing but a type name shown
 * in that trace. The backup/restore and content variants also classify the current device through
 * the connection manager and can refresh their time later. MemoryPerformanceLog is separate: a
 * lazily created singleton whose static timer samples process memory every 10 s between Start and
 * Quit, after which Quit averages the samples.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CoreUtils.Common;
using CoreUtils.DeviceMgr.Model;
using CoreUtils.DeviceMgr.Utility;
using PCSuitLibary.UserLog;
using DALMEVIA.PCSuit;
using DALMEVIA.PCSuit.Network.ConnectionService;

namespace PCSuitLibary.UserLog.Action.Performance
{
    /// <summary>
    /// TimeConsumed is in milliseconds, or -1 when no running stopwatch was supplied.
    /// </summary>
    class TimingPerformanceLog:UserLogBase
    {
        public long TimeConsumed;

        public TimingPerformanceLog(Stopwatch stopwatch)
        {
            // A stopped stopwatch counts as missing even if it holds elapsed time, so callers must
            // pass it before stopping it.
            if (stopwatch != null && stopwatch.IsRunning)
            {
                TimeConsumed = stopwatch.ElapsedMilliseconds;
            }
            else
            {
                TimeConsumed = -1;
            }
            // The trace runs in the base constructor, before any subclass constructor body sets
            // its own fields, so those fields are not yet set when it is written.
            this.Trace();
        }

        public void Trace()
        {
            LogEx.TRACE("[=PERFORMANCE=]", "----------------------------Performance-------------------------");
            // Milliseconds become seconds: 1500 prints as 1.5, and the -1 marker prints as -0.001.
            // GetType().Name shows the concrete subclass.
            LogEx.TRACE("[=PERFORMANCE=]", "<<" + this.GetType().Name + ">>" + " consumed: " + (float)this.TimeConsumed / 1000.0 + " seconds");
            LogEx.TRACE("[=PERFORMANCE=]", "----------------------------------------------------------------");
        }
    }

    class ConnectionPerformanceLog : TimingPerformanceLog
    {
        public string type;
        public ConnectionPerformanceLog(Stopwatch stopwatch)
            : base(stopwatch)
        {
        }
    }

    class BackupRestorePerformanceLog : TimingPerformanceLog
    {
        /// <summary>
        /// Pairs a count with a type string; instances are collected in items, which the
        /// constructor creates empty.
        /// </summary>
        public class BackupRestoreItem
        {
            public int count;
            public string type;
        }
        public OpreationType type;
        public List<BackupRestoreItem> items;
        public string device;
        public BackupRestorePerformanceLog(Stopwatch stopwatch)
            : base(stopwatch)
        {
            items = new List<BackupRestoreItem>();
            // WifiDevice is tested before AndroidDevice, so a device matching both is labelled
            // wifi. A null current device fails both tests and becomes other.
            if (ConnectionMgr.GetInstance().GetDeviceMonitor().CurrentDevice is WifiDevice)
            {
                device = "wifi";
            }
            else if (ConnectionMgr.GetInstance().GetDeviceMonitor().CurrentDevice is AndroidDevice)
            {
                device = "android";
            }
            else
            {
                device = "other";
            }
        }
        /// <summary>
        /// TimeConsumed changes only if the stopwatch is running; otherwise the earlier value,
        /// possibly -1, is kept. The trace is written either way.
        /// </summary>
        public void RefreshTimeConsume(Stopwatch stopwatch)
        {
            if (stopwatch != null && stopwatch.IsRunning)
            {
                TimeConsumed = stopwatch.ElapsedMilliseconds;
            }
            this.Trace();
        }
    }

    class ContentPerformanceLog : TimingPerformanceLog
    {
        public OpreationType type;
        public string device;
        public int count;
        public bool first;
        public string message;
        public long datasize;
        public ContentPerformanceLog(Stopwatch stopwatch)
            : base(stopwatch)
        {
            // Uses the same classification as BackupRestorePerformanceLog: wifi is checked first,
            // and anything else, including null, becomes other.
            if (ConnectionMgr.GetInstance().GetDeviceMonitor().CurrentDevice is WifiDevice)
            {
                device = "wifi";
            }
            else if (ConnectionMgr.GetInstance().GetDeviceMonitor().CurrentDevice is AndroidDevice)
            {
                device = "android";
            }
            else
            {
                device = "other";
            }
        }
        /// <summary>
        /// Uses the same refresh rule: a non-running stopwatch leaves TimeConsumed unchanged but
        /// still traces.
        /// </summary>
        public void RefreshTimeConsume(Stopwatch stopwatch)
        {
            if (stopwatch != null && stopwatch.IsRunning)
            {
                TimeConsumed = stopwatch.ElapsedMilliseconds;
            }
            this.Trace();
        }
    }

    class MainFormShownLog : TimingPerformanceLog
    {
        public MainFormShownLog(Stopwatch stopwatch)
            : base(stopwatch)
        {
        }
    }

    /// <summary>
    /// Not derived from TimingPerformanceLog. Its sampling state is static and shared by every
    /// caller that goes through GetInstance.
    /// </summary>
    class MemoryPerformanceLog : UserLogBase
    {
        static MemoryPerformanceLog mInstance;
        static System.Timers.Timer mTimer;
        /// <summary>
        /// 单例
        /// </summary>
        /// <returns></returns>
        public static MemoryPerformanceLog GetInstance()
        {
            // The timer is created only with the instance, so Start and Quit rely on GetInstance
            // having run first. Otherwise mTimer is null.
            if (mInstance == null)
            {
                mInstance = new MemoryPerformanceLog();

                mTimer = new System.Timers.Timer(10000);//10s
                mTimer.Elapsed += new System.Timers.ElapsedEventHandler(mTimer_Elapsed);
            }
            return mInstance;
        }

        /// <summary>
        /// Running totals shared by the timer callback and Quit; count is the number of successful
        /// samples.
        /// </summary>
        static int count = 0;
        static long memorysum = 0;
        static long virtualmemsum=0;
        
        public long phymem;//(byte)
        public long runtime;
        public long peakphymem;
        public long sysmem;
        public long peakvirtualmem;
        public long virlmem;//(byte)

        /// <summary>
        /// 开始计时
        /// </summary>
        public void Start()
        {
            // Sampling begins here, not in GetInstance, so no samples exist until Start is called.
            mTimer.Start();
            LogEx.TRACE("MemoryLog", "Memory log start...");
        }
        /// <summary>
        /// Each 10 s tick adds one sample, so about 6 samples accumulate per minute.
        /// </summary>
        static void mTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                count++;
                memorysum += Process.GetCurrentProcess().PrivateMemorySize64;
                virtualmemsum += Process.GetCurrentProcess().VirtualMemorySize64;
            }
            catch (System.Exception ex)
            {
                // Any failure discards all samples so far, so the average covers only ticks after
                // the last error.
                count = 0;
                memorysum = 0;
                virtualmemsum = 0;
                LogEx.TRACE("MemoryLog", ex.Message);
            }
        }

        /// <summary>
        /// 停止记录
        /// </summary>
        public void Quit()
        {
            mTimer.Stop();
            // runtime is milliseconds since the process started, not since Start.
            this.runtime = (long)(DateTime.Now - Process.GetCurrentProcess().StartTime).TotalMilliseconds;
            // Averages are in bytes: samples of 100, 110 and 120 MB give 110 MB. With no samples,
            // phymem and virlmem keep their previous values.
            if (count > 0)
            {
                this.phymem = memorysum / count;
                this.virlmem = virtualmemsum / count;
            }
            
            this.peakphymem = Process.GetCurrentProcess().PeakPagedMemorySize64;
            // A zero average, as when there are no samples, falls back to the peak value read just
            // above.
            if (this.phymem == 0)
            {
                this.phymem = (long)this.peakphymem;
            }
            this.peakvirtualmem = Process.GetCurrentProcess().PeakVirtualMemorySize64;
            this.sysmem = WindowsHelper.GetPhysicMemory();
            LogEx.TRACE("MemoryLog", "Memory log avrage:" + phymem + ", peakmem: " + peakphymem);
        }
    }

    class SplashFormExitLog:TimingPerformanceLog
    {
        public SplashFormExitLog(Stopwatch stopwatch)
            : base(stopwatch)
        {
        }
    }

    class SplashFormShownLog : TimingPerformanceLog
    {
        public SplashFormShownLog(Stopwatch stopwatch)
            : base(stopwatch)
        {
        }
    }

    class SwitchTabPerformanceLog:TimingPerformanceLog
    {
        /// <summary>
        /// The values start at 1, leaving 0 unnamed, so an unassigned type field holds 0 rather
        /// than Welcome.
        /// </summary>
        public enum TabType
        {
            Welcome=1,
            Contact=2,
            Sms=3,
            App=4,
            Music=5,
            Video=6,
            EBook=7,
            Photo=8
        }
        public TabType type;
        public SwitchTabPerformanceLog(Stopwatch stopwatch)
            : base(stopwatch)
        {
        }
    }

    class WelcomeViewShownLog : TimingPerformanceLog
    {
        public WelcomeViewShownLog(Stopwatch stopwatch)
            : base(stopwatch)
        {
        }
    }

    class ContactsViewShownLog : TimingPerformanceLog
    {
        public ContactsViewShownLog(Stopwatch stopwatch)
            : base(stopwatch)
        {
        }
    }

    class SMSViewShownLog : TimingPerformanceLog
    {
        public SMSViewShownLog(Stopwatch stopwatch)
            : base(stopwatch)
        {
        }
    }

    class MusicViewShownLog : TimingPerformanceLog
    {
        public MusicViewShownLog(Stopwatch stopwatch)
            : base(stopwatch)
        {
        }
    }

    class AppViewShownLog : TimingPerformanceLog
    {
        public AppViewShownLog(Stopwatch stopwatch)
            : base(stopwatch)
        {
        }
    }

    class VideoViewShownLog : TimingPerformanceLog
    {
        public VideoViewShownLog(Stopwatch stopwatch)
            : base(stopwatch)
        {
        }
    }
}
