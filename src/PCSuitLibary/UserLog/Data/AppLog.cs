/*
 * Holds AppLog, which reports the counts of system and user apps, and UploadAppDetail, which
 * describes one app and can make a copy of itself.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PCSuitLibary.UserLog.Data
{
    public class AppLog : UserLogBase
    {
        public int SysAppCount;
        public int UserAppCount;

        public override string GetClassName()
        {
            return "AppLog";
        }

        /// <summary>
        /// Both counts are stored as given, with no range check.
        /// </summary>
        public AppLog(int sysAppCount, int userAppCount)
        {
            this.SysAppCount = sysAppCount;
            this.UserAppCount = userAppCount;
        }
    }

    public class UploadAppDetail : ICloneable
    {
        public String label;
        public String packageName;
        public String versionName;
        public String versionCode;
        public String minSDKVersion;
        /// <summary>
        /// return iconBase64 without the prefix,eg.  data:image/jpeg;base64
        /// </summary>
        public String iconBase64;
        /// <summary>
        /// with the unit, as 25M
        /// </summary>
        public String size;

        public List<string> permissions;

        /// <summary>
        ///  System app or user app
        /// </summary>
        public bool isSys;

        /// <summary>
        /// MemberwiseClone copies each field. The strings can be shared because they cannot be
        /// changed. permissions is copied into a new list, so adding to or removing from the
        /// clone's list leaves the original alone. A null permissions list stays null in the clone.
        /// </summary>
        public object Clone()
        {
            UploadAppDetail o = (UploadAppDetail)this.MemberwiseClone();
            if(permissions != null)
            {
                o.permissions = new List<string>();
                o.permissions.AddRange(permissions);
            }
            return o;
        }
    }
}
