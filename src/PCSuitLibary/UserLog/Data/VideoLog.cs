/*
 * Records a video count, reported under the name "VideoLog".
 */
namespace PCSuitLibary.UserLog.Data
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
