/*
 * Log record holding counts of system and user apps, set once through the constructor and reported
 * under the name AppLog.
 */
using PCSuitLibary.UserLog;

namespace DALMEVIA.PCSuit.UserLog.Data
{
    public class AppLog : UserLogBase
    {
        public int SysAppCount;
        public int UserAppCount;
        public AppLog(int sysAppCount, int userAppCount)
        {
            SysAppCount = sysAppCount;
            UserAppCount = userAppCount;
        }
        public override string GetClassName()
        {
            return "AppLog";
        }
    }
}
