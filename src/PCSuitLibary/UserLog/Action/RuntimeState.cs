/*
 * Application run states for logs, with NONE as default 0.
 */
using System;

namespace PCSuitLibary.UserLog.Action
{
    public enum RuntimeState
    {
        NONE = 0,
        EXIT = 1,
        LONGTIME = 2,
        EXITRUN = 3
    }
}
