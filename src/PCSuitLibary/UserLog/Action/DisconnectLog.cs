/*
 * Records a disconnect event together with its ConnectCondition, reported under the name
 * "DisconnectLog".
 */
using System;
using Newtonsoft.Json;

namespace PCSuitLibary.UserLog.Action
{
    public class DisconnectLog : UserLogBase
    {
        public ConnectCondition connectCondition;

        public override string GetClassName()
        {
            return "DisconnectLog";
        }
    }
}
