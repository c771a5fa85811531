/*
 * Times a download from the update centre and records the domain, the size and the final status.
 * The start time is fixed in the constructor, and Stop turns the elapsed time into whole seconds
 * in downloadCost. status defaults to FAILED, the enum's zero value, until the caller sets it.
 */
using System;
using Newtonsoft.Json;

namespace PCSuitLibary.UserLog.Action
{
    /// <summary>
    /// 记录从掌机的在线更新中心下载并启动安装程序的情况
    /// </summary>
    class FENVILIAUpdateLog : UserLogBase
    {
        /* for full download */
        private DateTime mStartTime;
         
        public String domain;
        public long size;
        public long downloadCost;

        public FENVILIAUpdateLog(DateTime start)
        {
            mStartTime = start;
        }

        public void Stop(DateTime stopTime)
        {
            // The long cast truncates, so a stop 12.9 seconds after start stores 12. downloadCost
            // stays 0 until Stop is called.
            downloadCost = (long)(stopTime - mStartTime).TotalSeconds;
        }

        public DownloadStatus status;

        public enum DownloadStatus
        {
            FAILED = 0,
            SUCCESS = 1
        }
    }
}
