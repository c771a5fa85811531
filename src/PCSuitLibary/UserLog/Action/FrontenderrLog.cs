/*
 * Holds a URL, a numeric line and a message; GetClassName is not overridden.
 */
using System;

namespace PCSuitLibary.UserLog.Action
{
    class FrontenderrLog : UserLogBase
    {
        public string url;
        public long line;
        public string msg;
    }
}
