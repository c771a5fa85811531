using System;

namespace DALMEVIA.PCSuit.UserLog.Action
{
    /// <summary>
    /// The AppMarketInstallLog used to log information about Install apk .
    /// </summary>
    public class AppMarketInstallLog : DownloadLog
    {
        /// <summary>
        /// Returns the fixed name of this log kind, so a rename of the class does not change the
        /// value it reports.
        /// </summary>
        public override string GetClassName()
        {
            return "AppMarketInstallLog";
        }

    }
}
