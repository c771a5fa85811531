/*
 * Records a system notification as an int type code, which is passed in the constructor and
 * reported as "SystemNotificationLog".
 */
using System;
using Newtonsoft.Json;

namespace PCSuitLibary.UserLog.Action
{
    public class SystemNotificationLog : UserLogBase
    {
        public int type;

        public override string GetClassName()
        {
            return "SystemNotificationLog";
        }

        public SystemNotificationLog(int type)
            : base()
        {
            this.type = type;
        }
    }
}
