/*
 * An internal data holder pairing a URL with a page string; both stay unset until the caller
 * assigns them.
 */
using System;
using CoreUtils.Common;

namespace PCSuitLibary.UserLog.Action
{
    class BrowserUrlChangeLog : UserLogBase
    {
        public string url;
        public string page;

        public override string GetClassName()
        {
            return "browserurlchange";
        }
    }
}
