/*
 * Keeps a process-wide tally of clicks per app-market name in one lazily created instance; callers
 * add clicks through AddOneCllck until Exit is called, after which new clicks are dropped, and
 * ClickInfo exposes that same dictionary.
 */
using System;
using PCSuitLibary.UserLog;
using System.Collections.Generic;
using CoreUtils.Common;

namespace DALMEVIA.PCSuit.UserLog.Action
{
    class AppMarketClickLog : UserLogBase
    {
        private Dictionary<string, long> info = null;
        public Dictionary<string, long> ClickInfo
        {
            get
            {
                return info;
            }
        }
        /// <summary>
        /// Volatile so the flag set by Exit on one thread is seen by threads adding clicks.
        /// </summary>
        volatile bool mIsExited = false;
        private AppMarketClickLog()
        {
            info = new Dictionary<string, long>();
        }
        public override string GetClassName()
        {
            return "AppMarketClickLog";
        }

        private static AppMarketClickLog mInstance;
        private static readonly object mInstanceLock = new object();

        public static AppMarketClickLog GetInstance()
        {
            // Locking the null check stops two threads' first calls from each building an
            // instance.
            lock (mInstanceLock)
            {
                if (mInstance == null)
                {
                    mInstance = new AppMarketClickLog();
                }
            }
            return mInstance;
        }
        public void AddOneCllck(string name)
        {
            try
            {
                if (mIsExited)
                {
                    return;
                }
                // Locks the dictionary itself so concurrent clicks do not corrupt it; a name's
                // first click stores 1 and later ones add 1.
                lock (info)
                {
                    if (info.ContainsKey(name))
                    {
                        info[name] += 1;
                    }
                    else
                    {
                        info.Add(name, 1);
                    }
                }
            }
            catch (System.Exception e)
            {
                LogEx.WARN("[APP]",e.Message+e.StackTrace);
            }
        }

        public void Exit()
        {
            mIsExited = true;
        }
    }
}
