/*
 * A general download record with the same timing steps as the app market download log. Start
 * stamps start and zeroes downloadCost, Finish stamps end and stores the whole elapsed seconds,
 * and Stop only zeroes the cost.
 */
using System;

namespace PCSuitLibary.UserLog.Action
{
    public class DownloadLog : UserLogBase
    {
        public DownloadType type;
        public string url;
        public String title;
        public string source;
        public string format;
        public long size;
        public DateTime start;
        public DateTime end;
        public long downloadCost;
        public DownloadStatus status;
        public string errorString;
        public override string GetClassName()
        {
            return "Download";
        }
        public void Start()
        {
            this.start = DateTime.Now;
            this.downloadCost = 0L;
        }

        public void Stop()
        {
            this.downloadCost = 0L;
        }

        public void Finish()
        {
            this.end = DateTime.Now;
            // Truncates toward zero, so a start at 10:00:00.0 and an end at 10:00:03.7 give 3.
            // Calling Finish without Start measures from DateTime.MinValue.
            this.downloadCost = (long)(this.end - this.start).TotalSeconds;
        }
    }
}
