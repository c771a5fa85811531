using System;

namespace PCSuitLibary.UserLog.Action
{
    /// <summary>
    /// Numeric values may be stored in logs; do not renumber.
    /// </summary>
    public enum LinkContent
    {
        NONEDEVICE = 0,
        CANCELAUTOCONNECT = 1
    }
}
