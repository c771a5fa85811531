/*
 * Holds performance log types. The two view-shown logs hand their Stopwatch to
 * TimingPerformanceLog and add nothing of their own. WebViewNetLoadLog stores a page and its
 * loading time, and writes a timing trace as soon as it is constructed.
 */
using CoreUtils.Common;
using Newtonsoft.Json;
using System;
using System.Diagnostics;

namespace PCSuitLibary.UserLog.Action.Performance
{  
    class EbookViewShownLog : TimingPerformanceLog
    {
        public EbookViewShownLog(Stopwatch stopwatch) : base(stopwatch)
        { 
        }
    }

   
    class PhotoViewShownLog : TimingPerformanceLog
    {
        public PhotoViewShownLog(Stopwatch stopwatch) : base(stopwatch)
        {
        } 
    }

    public class WebViewNetLoadLog : UserLogBase
    {
        public String Page;
        public int LoadingTime;

        public WebViewNetLoadLog(String page, int loadingTime)
        {
            Page = page;
            LoadingTime = loadingTime;
            // Trace runs after both fields are set, so the trace reports the given LoadingTime.
            Trace();
        }
        public void Trace()
        {
            LogEx.TRACE("[=PERFORMANCE=]", "----------------------------Performance-------------------------"); //$NON-NLS-1$
            // LoadingTime is divided by 1000.0, so 2500 prints as 2.5 seconds. GetType().Name
            // shows the runtime type, so a subclass shows its own name.
            LogEx.TRACE("[=PERFORMANCE=]",
                        "<<" + GetType().Name + ">> consumed: " + LoadingTime / 1000.0 + " seconds"); //$NON-NLS-1$
            LogEx.TRACE("[=PERFORMANCE=]", "----------------------------------------------------------------"); //$NON-NLS-1$
        }
    }
}
