/*
 * Combines several DownloadLog parts, keyed by int, into one video download record. Callers add
 * parts through the live dictionary that GetParts returns. vsize sums the part sizes, and vformat
 * falls back to a part's format when none was set. Timing follows a call order: Start, then any
 * number of Stop and ReStart pairs around pauses, then Finish. Finish combines the time carried by
 * preCost with the last running segment. Reset clears everything so the object can be reused.
 */
using System;
using System.Collections.Generic;

namespace PCSuitLibary.UserLog.Action
{
    /// <summary>
    /// for user access log, 一次完整的下载记录，由多个DownloadLog组成
    /// </summary>
    public class VideoDownloadLog : UserLogBase
    {
        /// <summary>
        /// Created in the constructor and only cleared by Reset, never replaced.
        /// </summary>
        Dictionary<int, DownloadLog> mParts;
        public String vurl;
        public String vtitle;
        public String vsource;
        public String vformat
        {
            get
            {
                // When no format was set, the first part in the dictionary's enumeration order
                // supplies it. That order is not key order. The value is cached in mFormat, even
                // if it is null or empty.
                if (String.IsNullOrEmpty(mFormat))
                {
                    if (mParts.Values.Count > 0)
                    {
                        foreach (DownloadLog value in mParts.Values)
                        {
                            mFormat = value.format;
                            break;
                        }
                        return mFormat;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return mFormat;
                }
            }
            set
            {
                mFormat = value;
            }
        }
        public DateTime vstart;
        public DateTime vend;
        public long vdownloadCost;
        public DownloadStatus vstatus;
        /// <summary>
        /// Read-only sum of the sizes of all parts: parts of 10, 20 and 30 give 60. It is 0 when
        /// there are no parts.
        /// </summary>
        public long vsize
        {
            get
            {
                if (mParts != null)
                {
                    long size = 0;
                    foreach (int x in mParts.Keys)
                    {
                        size += mParts[x].size;
                    }
                    return size;
                }
                else
                {
                    return 0;
                }
            }
        }
        public string verrorString;

        public override string GetClassName()
        {
            return "VideoDownload";
        }

        public VideoDownloadLog()
        {
            mParts = new Dictionary<int, DownloadLog>();
            vurl = "";
            vtitle = "";
            vsource = "";
            vformat = "";
            // vstart starts at MaxValue and vend at MinValue until Start, Stop or Finish set real
            // times.
            vstart = DateTime.MaxValue;
            vend = DateTime.MinValue;
            vdownloadCost = 0;
        }

        /// <summary>
        /// Returns the live dictionary, so changes made through it change this log.
        /// </summary>
        public Dictionary<int, DownloadLog> GetParts()
        {
            return mParts;
        }

        /// <summary>
        /// Each read builds a new list of the current parts. Adding to that list does not add
        /// parts.
        /// </summary>
        public List<DownloadLog> Parts
        {
            get
            {
                List<DownloadLog> list = new List<DownloadLog>();
                foreach (DownloadLog part in mParts.Values)
                {
                    list.Add(part);
                }
                return list;
            }
        }

        public void Reset()
        {
            vurl = "";
            vtitle = "";
            vsource = "";
            vformat = "";
            vstart = DateTime.MaxValue;
            vend = DateTime.MinValue;
            vdownloadCost = 0;
            mParts.Clear();
            // preCost is cleared only here, so Start alone keeps any time carried from earlier
            // ReStart calls.
            preCost = 0;
        }

        public void Start()
        {
            vstart = System.DateTime.Now;
            vdownloadCost = 0;
        }

        public void ReStart()
        {
            // Relies on Stop having set vend since the last Start or ReStart. Each segment is cut
            // to whole seconds separately, so two segments of 2.6 s add up to 4, not 5.
            preCost += (long)(vend - vstart).TotalSeconds;
            vstart = System.DateTime.Now;
        }

        public void Stop()
        {
            vend = System.DateTime.Now;
        }

        public void Finish()
        {
            vend = System.DateTime.Now;
            // Example: Start at t, Stop at t+30, ReStart at t+50 (preCost becomes 30), Finish at
            // t+70. The result is 30 + 20 = 50 seconds.
            vdownloadCost = preCost + (long)(vend - vstart).TotalSeconds;
        }

        private long preCost = 0;
        private string mFormat;
    }
}
