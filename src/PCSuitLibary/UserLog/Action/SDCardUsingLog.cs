/*
 * Records SD card usage as a status string plus total, used and per-media sizes, all as long
 * values.
 */
using System;
using Newtonsoft.Json;


namespace PCSuitLibary.UserLog.Action
{
    class SDCardUsingLog : UserLogBase
    {
        public string status;
        public long sdSize;
        public long sdUsed;

        public long videoSize;

        public long musicSize;

        public long photoSize;

        public long eBookSize;
    }
}
