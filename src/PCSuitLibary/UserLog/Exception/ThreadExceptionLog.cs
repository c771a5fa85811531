/*
 * Thread exception log entry with no fields of its own; it supplies only its log name.
 */
using System;

using CoreUtils.Common;
namespace PCSuitLibary.UserLog.Exception
{
    public class ThreadExceptionLog : UserLogBase
    {
        public override string GetClassName()
        {
            return LogConstant.Exception.THREAD_EXCEPTION;
        }
    }
}
