/*
 * Reuses the page and loading-time log but reports its runtime type name, WebViewDomReadyLog, as
 * class name.
 */
using System;
namespace PCSuitLibary.UserLog.Action.Performance
{
    public class WebViewDomReadyLog : WebViewNetLoadLog
    {
        public WebViewDomReadyLog(string page, int loadingTime) : base(page, loadingTime)
        {

        }
        public override string GetClassName()
        {
            return this.GetType().Name;
        }
    }
}
