/*
 * Connection event kind for logs: a successful connect or a disconnect.
 */
using System;


namespace PCSuitLibary.UserLog.Action
{
    public enum ConnectCondition
    {
        SuccessConnect = 0,
        DisConnect = 1,
    }
}
