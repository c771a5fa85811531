/*
 * Log record without fields, reported under the name AppMarket.
 */
using PCSuitLibary.UserLog;

namespace DALMEVIA.PCSuit.UserLog.Data
{
    public class AppMarketLog : UserLogBase
    {
        public override string GetClassName()
        {
            return "AppMarket";
        }
    }
}
