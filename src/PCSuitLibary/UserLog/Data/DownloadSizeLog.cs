/*
 * Records a single download size as a long, reported as "DownloadSizeLog".
 */
using Newtonsoft.Json;

namespace PCSuitLibary.UserLog.Data
{
    class DownloadSizeLog : UserLogBase
    {
        public long size;

        public override string GetClassName()
        {
            return "DownloadSizeLog";
        }
    }
}
