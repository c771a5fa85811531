/*
 * Records a pass through a connection guide: the device id, a list of step names, and booleans for
 * search, download and install. The constructor creates steps empty, so callers can add to it
 * without a null check.
 */
using System;
using System.Collections.Generic;
using CoreUtils.Common;
using Newtonsoft.Json;

namespace PCSuitLibary.UserLog.Action
{
    public class ConnectionGuideLog : UserLogBase
    {
        public string deviceInstanceId;
        public List<string> steps;
        public bool search;
        public bool downloadCP;
        public bool install;
        public override string GetClassName()
        {
            return "ConnectionGuideLog";
        }
        public ConnectionGuideLog()
        {
            steps = new List<string>();
        }
    }
}
