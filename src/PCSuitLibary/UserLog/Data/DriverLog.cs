/*
 * Records a device instance ID string, reported under the name "DriverLog".
 */
using System;
using Newtonsoft.Json;

namespace PCSuitLibary.UserLog.Data
{
    public class DriverLog : UserLogBase
    {
        public String deviceInstanceId;

        public override string GetClassName()
        {
            return "DriverLog";
        }
    }
}
