/*
 * A field-less log record whose class name, AppStartedEvent, is the value of
 * LogConstant.Action.APP_STARTED.
 */
using System;
using PCSuitLibary.UserLog;

namespace DALMEVIA.PCSuit.UserLog.Action
{
    public class AppStartedLog : UserLogBase
    {
        public override string GetClassName()
        {
            return "AppStartedEvent";
        }
    }
}
