using System;

namespace PCSuitLibary.UserLog.Action
{
    /// <summary>
    /// Zero means success; every other value is a failure kind.
    /// </summary>
    public enum WifiAutoConnectionStatus
    {
        SUCCESS = 0,
        TIMEOUT = 1,
        CONNECTFAILED = 2,
        SENDINFOFAILED = 3,
        CODEERROR = 4,
        KEYERROR = 5
    }
}
