/*
 * Exception log entry that stores the message and trace strings as passed, under the general
 * exception log name.
 */
using System;

namespace PCSuitLibary.UserLog.Exception
{
    public class ExceptionLog : UserLogBase
    {
        public String message;
        public String trace;

        public ExceptionLog(String message, String trace)
        {
            this.message = message;
            this.trace = trace;
        }

        public override string GetClassName()
        {
            return LogConstant.Exception.GENERAL_EXCEPTION;
        }
    }
}
