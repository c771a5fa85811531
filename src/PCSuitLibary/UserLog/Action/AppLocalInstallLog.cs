/*
 * Records a locally installed app's name and how the install began, using the nested Type enum;
 * source stays NotSet, the enum's zero value, until it is assigned.
 */
using System;

namespace PCSuitLibary.UserLog.Action
{
    class AppLocalInstallLog : UserLogBase
    {
        public enum Type
        {
            NotSet,
            FromDoubleClick,
            FromImport
        }
        public string name;
        public Type source;

        public override string GetClassName()
        {
            return "AppLocalInstallLog";
        }
    }
}
