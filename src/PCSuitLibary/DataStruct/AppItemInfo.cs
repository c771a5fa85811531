/*
 * Holds one installed app's details as plain public fields that other code fills in. AppManInfo
 * groups these objects into user and system lists. CombineApps in AppMarketUpgrade copies
 * labelName, packageName, versionCode and signature from each one into the market request.
 */
using System.Collections.Generic;
using CoreUtils.Common;

namespace PCSuitLibary.DataStruct
{
    public class AppItemInfo
    {
        public string rateHot;

        public string rateUninstall;

        public int uninstallRateInt;

        public int helth;

        public string iconPath;
        public string sourcePath;

        public string dataPath;

        //label
        public string labelName;

        //versionName
        public string versionName;

        //versionCode
        public string versionCode;

        //package name
        public string packageName;

        //lastModify
        public string lastModifyTime;

        /// <summary>
        /// CombineApps sends this value to the market service as cerStrMd5.
        /// </summary>
        public string signature;

        //application package
        public string package;

        //size String
        public string sizeString;

        //size
        public long size;

        //permission
        public List<string> perssionsList;

        //desc
        public List<ApkHelper.PermissionDescription> permissionsDescription;

        //否系统app ？
        public bool isSys;

        //安装位置
        public Type installedLocation;

        /// <summary>
        /// These are the only two values installedLocation can take.
        /// </summary>
        public enum Type
        {
            Memory,
            Sdcard
        }
    }
}
