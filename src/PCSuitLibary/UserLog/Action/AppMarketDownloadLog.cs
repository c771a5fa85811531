/*
 * Describes one app market download: where it was triggered (curPage, source, sideNav), what was
 * fetched, and its timing and outcome. Start, Stop and Finish form a small timer. Start stamps the
 * start time, and Finish stamps the end and stores the elapsed whole seconds in downloadCost.
 */
using System;

namespace PCSuitLibary.UserLog.Action
{
    public class AppMarketDownloadLog : UserLogBase
    {
        public string curPage;
        public SourceType source;
        public string type;
        public string url;
        public String title;
        public string format;
        public long size;
        public DateTime start;
        public DateTime end;
        public long downloadCost;
        public DownloadStatus status;
        public string errorString;
        public bool isCanceled;
        public string sideNav;
        public string responseUri;
        public override string GetClassName()
        {
            return "AppMarketDownloadLog";
        }
        public void Start()
        {
            this.start = DateTime.Now;
            this.downloadCost = 0L;
        }

        /// <summary>
        /// Zeroes the cost without setting end, so a stopped download reports no duration.
        /// </summary>
        public void Stop()
        {
            this.downloadCost = 0L;
        }

        public void Finish()
        {
            this.end = DateTime.Now;
            // Fractional seconds are truncated, so 2.9 s stores 2. Start must run first; otherwise
            // start is DateTime.MinValue and the result is the whole span since that value.
            this.downloadCost = (long)(this.end - this.start).TotalSeconds;
        }

        public enum SourceType
        {
            Download_Direct,
            Recommend_User,
            Recommend_Item,
            Recommend_Welcome,
            Download_Api,
            Download_Upgrade
        }
    }
}
