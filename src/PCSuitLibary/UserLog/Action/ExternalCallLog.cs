/*
 * Records an external call by page and id, both required by the only constructor. The class name
 * reported is ExternalCallEvent rather than the type name.
 */
using System;
using CoreUtils.Common;
using Newtonsoft.Json;

namespace PCSuitLibary.UserLog.Action
{
    public class ExternalCallLog : UserLogBase
    {
        public string page;
        public string id;

        public override string GetClassName()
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
