/*
 * Log record with no fields of its own, reported under the name ThreadExceptionLog.
 */
using System;
using PCSuitLibary.UserLog;

namespace DALMEVIA.PCSuit.UserLog.Exception
{
    public class ThreadExceptionLog : UserLogBase
    {
        public override string GetClassName()
        {
            return "ThreadExceptionLog";
        }
    }
}
