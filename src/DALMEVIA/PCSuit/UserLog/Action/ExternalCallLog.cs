/*
 * User-log entry for an external call, holding the page and id passed to the constructor and
 * reported under the name "ExternalCallEvent".
 */
using System;
using PCSuitLibary.UserLog;

namespace DALMEVIA.PCSuit.UserLog.Action
{
    public class ExternalCallLog : UserLogBase
    {
        public string page;
        public string id;
        /**
		 * 获取类名称
		 */
        public override String GetClassName()
        {
            return "ExternalCallEvent";
        }
        public ExternalCallLog(string page, string id)
        {
            this.page = page;
            this.id = id;
        }
    }
}
