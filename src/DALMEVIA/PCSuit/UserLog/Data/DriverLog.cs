/*
 * User-log entry that holds a device instance id, reported under the name "DriverLog".
 */
using PCSuitLibary.UserLog;

namespace DALMEVIA.PCSuit.UserLog.Data
{
    public class DriverLog: UserLogBase
    { 
        public string deviceInstanceId;
        /**
		 * 获取类名称
		 */
        public override string GetClassName()
        {
            return "DriverLog";
        }
    }
}
