using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PCSuitLibary.Properties;

namespace PCSuitLibary.CloudServer
{
    /// <summary>
    /// What the upgrade server says for this edition (the enterprise build asks its own address):
    /// the newest version and where to get it, and which kinds of action log it wants.
    /// </summary>
    internal static class BranchConfig
    {
        internal class UpgradeInfo
        {
            public string version;
            public string address;
            public string patch;
            public string versionMD5;
            public string patchMD5;

            /// <summary>
            /// Kinds of action log to send, e.g. "performance".
            /// </summary>
            public List<string> actionLogs;
        }

        private static UpgradeInfo mLastInfo;

        /// <summary>
        /// Asks the upgrade server again; null when it cannot be reached or read.
        /// </summary>
        internal static UpgradeInfo GetUpgradeInfo()
        {
            string address = Config.GetApplicationName().EndsWith("Ent")
                ? ResourceLibary.CheckAutoUpdateEntServerAddress
                : ResourceLibary.CheckAutoUpdateServerAddress;
            try
            {
                string json = HttpService.GetHttpResponseContent(address + "?guid=" + Config.GetGUIDValue() + "&version=" + Config.GetApplicationVersion());
                UpgradeInfo info = json == null ? null : JsonConvert.DeserializeObject<UpgradeInfo>(json);
                if (info != null)
                    mLastInfo = info;
                return info;
            }
            catch (Exception ex)
            {
                LogEx.WARN("[General]", "GetUpgradeInfo: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Whether this kind of action log is sent, by the last answer of the upgrade server.
        /// </summary>
        internal static bool GetIsActionLogSent(string kind)
        {
            UpgradeInfo info = mLastInfo ?? GetUpgradeInfo();
            return info != null && info.actionLogs != null && info.actionLogs.Contains(kind);
        }
    }
}
