/*
 * Extends an upload detail with an IL location that starts as NONE, built by copying seven fields
 * from an existing detail.
 */
using PCSuitLibary.UserLog.Data;

namespace PCSuitLibary.UserLog.Data
{
    public class UploadAppDetailWithIL : UploadAppDetail
    {
        public enum Location
        {
            /// <summary>
            /// NONE is 0, so Memory is 1 and SD is 2.
            /// </summary>
            NONE = 0,
            Memory,
            SD
        }
        public Location IL = Location.NONE;

        public UploadAppDetailWithIL(UploadAppDetail detail)
            : base()
        {
            LA = detail.LA;
            PN = detail.PN;
            VN = detail.VN;
            VC = detail.VC;
            AL = detail.AL;
            SZ = detail.SZ;
            ST = detail.ST;
        }
    }
}
