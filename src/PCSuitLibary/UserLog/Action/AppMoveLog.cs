/*
 * Records one app move with package details, target location and error strings, reported under the
 * fixed class name APPMOVELOG.
 */
using PCSuitLibary.DataStruct;
using System;

namespace PCSuitLibary.UserLog.Action
{
    class AppMoveLog : UserLogBase
    {
        public string packageName;
        public string versionCode;
        public string labelName;
        public bool hasServices;
        /// <summary>
        /// Defaults to Sdcard when no destination is set.
        /// </summary>
        public AppItemInfo.Type destLocation = AppItemInfo.Type.Sdcard;

        public bool isSuccessful;
        public string error_type;
        public string error_string;

        public override string GetClassName()
        {
            return "APPMOVELOG";
        }
    }
}
