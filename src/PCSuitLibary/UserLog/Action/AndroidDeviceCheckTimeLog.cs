/*
 * A plain data holder for one device check: PC OS and bitness, phone brand, device identity, and
 * the check's duration and result. GetClassName is not overridden, so the base implementation
 * applies.
 */
using System;

namespace PCSuitLibary.UserLog.Action
{
    public class AndroidDeviceCheckTimeLog : UserLogBase
    {
        public string   pcOS;
        public string   pcOSBits;
        public string   phoneBrand;
        public string   deviceInstanceId;
        public string   deviceName;
        public int      checkTime;
        public bool     checkResult;
    }
}
