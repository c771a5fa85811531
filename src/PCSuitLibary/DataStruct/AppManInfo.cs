/*
 * Groups a device's apps into user and system lists, each with a separately stored count.
 */
using System.Collections.Generic;

namespace PCSuitLibary.DataStruct
{
    public class AppManInfo
    {
        public int sysAppCount;
        public int usrAppCount;

        public List<AppItemInfo> userAppList;
        public List<AppItemInfo> sysAppList; 
    }
}
