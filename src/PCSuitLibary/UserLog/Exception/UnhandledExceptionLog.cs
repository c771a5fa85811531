/*
 * Unhandled exception log entry; it supplies only its log type name.
 */
using System;

namespace PCSuitLibary.UserLog.Exception
{
    public class UnhandledExceptionLog : UserLogBase
    {
        public override string GetClassName()
        {
            return LogConstant.Exception.UNHANDLED_EXCEPTION;
        }
    }
}
