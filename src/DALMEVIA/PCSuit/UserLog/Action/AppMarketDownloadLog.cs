/*
 * User-log entry for one app-market download. Start stamps the start time, Finish stamps the end
 * and stores the elapsed whole seconds, and Stop only zeroes the cost.
 */
using System;
using PCSuitLibary.UserLog;

namespace DALMEVIA.PCSuit.UserLog.Action
{ 
    public class AppMarketDownloadLog : UserLogBase
    {
        public  string type;
        public string url;
        public string title;
        public string format;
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
            return "AppMarketDownloadLog";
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
            // The cast truncates, so a download lasting 2.9 seconds is recorded as 2.
            downloadCost = (long)((end - start).TotalSeconds);
        }
    }
}
