/*
 * Records the outcome of one app install with error details, and reports itself under the fixed
 * class name APPINSTALL rather than its type name.
 */
using System;

namespace PCSuitLibary.UserLog.Action
{
    class AppInstallLog : UserLogBase
    {
        public enum InstallType
        {
            USB,
            WIFI,
        }

        public enum InstallSource
        {
            /// <summary>
            /// NotSet is the first member, so source stays NotSet until a caller assigns it.
            /// </summary>
            NotSet,
			LocalInstall,
			DoubleClick,
			Download,
			Restore,
        }

        public bool success;
        public bool canceled;
        public InstallType install_type;
        public string error_type;
        public string error_string;
        public InstallSource source;
        public string error_source_path;
        public string error_file_md5;
        public override string GetClassName()
        {
            return "APPINSTALL";
        }
    }
}
