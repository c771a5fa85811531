/*
 * User-log entry for one download, reported under the name "Download". Start stamps the start
 * time, Finish stamps the end and stores the elapsed whole seconds, and Stop only zeroes the cost.
 */
using System;
using PCSuitLibary.UserLog;

namespace DALMEVIA.PCSuit.UserLog.Action
{
    public class DownloadLog : UserLogBase
    {
        public DownloadType type;
        public String url;
        public String title;
        public String format;
        public long size;
        public DateTime start;
        public DateTime end;
        public long downloadCost;
        public DownloadStatus status;
        public String errorString;
        /**
         * 获取类名称
         */
        public override string GetClassName()
        {
            return "Download";
        }

        public void Start()
        {
            start = System.DateTime.Now;
            downloadCost = 0;
        }

        public void Stop()
        {
            // Leaves start and end untouched.
            downloadCost = 0;
        }

        public void Finish()
        {
            end = System.DateTime.Now;
            // The cast truncates, so 59.8 seconds is recorded as 59.
            downloadCost = (long)((end - start).TotalSeconds);
        }
    }
}
