/*
 * Log record for a connection-guide session: a device instance id, three flags, and an ordered
 * list of step names that starts empty.
 */
using System;
using PCSuitLibary.UserLog;
using System.Collections.Generic;

namespace DALMEVIA.PCSuit.UserLog.Action
{
    public class ConnectionGuideLog : UserLogBase
    {
        public string deviceInstanceId;
        public bool search;
        public bool downloadCP;
        public bool install;
        public List<string> steps=new List<string>();
        public override string GetClassName()
        {
            return "ConnectionGuideLog";
        }
    }
}
