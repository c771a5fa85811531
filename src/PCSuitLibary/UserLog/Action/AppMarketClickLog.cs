/*
 * Carries a string-to-long map in ClickInfo, which starts null and must be assigned by the caller.
 */
using System;
using System.Collections.Generic;

namespace PCSuitLibary.UserLog.Action
{
    public class AppMarketClickLog:UserLogBase
    {
        public Dictionary<string, long> ClickInfo;
        public override string GetClassName()
        {
            return "AppMarketClickLog";
        }
    }
}
