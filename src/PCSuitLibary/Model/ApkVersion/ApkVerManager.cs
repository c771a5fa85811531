/*
 * Tracks, for each device, whether the version stored in config equals the running application's
 * ProductVersion. The config key is the device string plus "_apk". SetApkVersion writes the
 * current version under that key, and IsLatestApk compares against it. So IsLatestApk returns
 * false for a device until SetApkVersion has run for it.
 */
using System;
using CoreUtils.Common;
using System.Windows.Forms;

namespace PCSuitLibary.Model.ApkVersion
{
    class ApkVerManager
    {
        private const string APK_VER_SUFFIX = "_apk";
        private static ApkVerManager mApkVerManager;

        /// <summary>
        /// Creates the shared instance on the first call and returns that same instance afterwards.
        /// </summary>
        public static ApkVerManager GetInstance()
        {
            if (mApkVerManager == null)
            {
                mApkVerManager = new ApkVerManager();
            }
            return mApkVerManager;
        }

        public bool IsLatestApk(string device)
        {
            if (String.IsNullOrEmpty(device))
                return false;
            // For the device "abc", the key is "abc_apk".
            string device_apk_ver = device + APK_VER_SUFFIX;
            string local_apk_version = Config.GetConfigValue(device_apk_ver);
            string server_apk_version = Application.ProductVersion;

            if (String.IsNullOrEmpty(local_apk_version))
            {
                return false;
            }

            // The comparison is an exact, case-sensitive string match with ProductVersion.
            if (local_apk_version.Equals(server_apk_version))
            {
                return true;
            }
            return false;
        }

        public bool SetApkVersion(string device)
        {
            // Unlike IsLatestApk, a null device is not rejected; concatenation turns it into the
            // key "_apk".
            string device_apk_ver = device + APK_VER_SUFFIX;
            string server_apk_version = Application.ProductVersion;
            // A null return from SetConfigValue is treated as a failed write.
            if (Config.SetConfigValue(device_apk_ver, server_apk_version) == null)
            {
                return false;
            }
            return true;
        }
    }
}
