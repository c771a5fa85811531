/*
 * Holds a string array args, left null until a caller assigns it, and reports a fixed class name.
 */
using System;
using CoreUtils.Common;
using Newtonsoft.Json;

namespace PCSuitLibary.UserLog.Action
{
    public class AppStartedLog : UserLogBase
    {
        public string[] args;
        public override string GetClassName()
        {
            return "AppStartedEvent";
        }
    }
}
