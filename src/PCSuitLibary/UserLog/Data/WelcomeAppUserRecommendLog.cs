/*
 * Log entry for the welcome-app user recommend action. The constructor snapshots guid, source and
 * client version from Config once, when the entry is built, and GetClassName returns that action's
 * log name.
 */
using System;

using CoreUtils.Common;

namespace PCSuitLibary.UserLog.Data
{
    internal class WelcomeAppUserRecommendLog : UserLogBase
    {
        public bool isTestUser;          //是否是新手体验
        public string guid;
        public string source;
        public string clientVersion;

        public WelcomeAppUserRecommendLog(bool isTestUser)
            : base()
        {
            this.isTestUser = isTestUser;
            this.guid = Config.GetGUIDValue();
            this.source = Config.GetLastSource();
            this.clientVersion = Config.GetApplicationVersion();
        }

        public override string GetClassName()
        {
            return LogConstant.Action.WELCOME_APP_USER_RECOMMEND;
        }
    }
}
