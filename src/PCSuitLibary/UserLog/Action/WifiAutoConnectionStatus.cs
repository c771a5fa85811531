/*
 * Two code sets share one enum: the second reuses 0 to 5, so NO_NETWORK equals SUCCESS and FAILED
 * equals CODEERROR.
 */
using System;

namespace PCSuitLibary.UserLog.Action
{
    public enum WifiAutoConnectionStatus
    {
        SUCCESS = 0,
        TIMEOUT = 1,
        CONNECTFAILED = 2,
        SENDINFOFAILED = 3,
        CODEERROR = 4,
        KEYERROR = 5,

        NO_NETWORK = 0,
        NEW_ADD = 1,
        UPDATE_SSID = 2,
        NOT_CONNECTED = 3,
        FAILED = 4,
        CHANGED = 5,
        DISABLED = 6
    }
}
