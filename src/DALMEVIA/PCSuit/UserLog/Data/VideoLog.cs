/*
 * A user log record holding a single count, reported under the name VideoLog.
 */
using DALMEVIA.PCSuit.Model;
using PCSuitLibary.UserLog;

namespace DALMEVIA.PCSuit.UserLog.Data
{
    public class VideoLog : UserLogBase
    {
        public int count;

        public override string GetClassName()
        {
            return "VideoLog";
        }
    }
}
