/*
 * Records a photo count, reported under the name "PhotoLog".
 */
namespace PCSuitLibary.UserLog.Data
{
    public class PhotoLog:UserLogBase
    {
        public int count;

        public override string GetClassName()
        {
            return "PhotoLog";
        }
    }
}
