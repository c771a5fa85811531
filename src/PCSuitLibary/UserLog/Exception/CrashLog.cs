/*
 * Crash log entry that adds no fields and only names its log type.
 */
using System;

namespace PCSuitLibary.UserLog.Exception
{
    public class CrashLog : UserLogBase
    {
        public override string GetClassName()
        {
            return LogConstant.Exception.CRASH;
        }
    }
}
