/*
 * Log entry with three string fields; its class name is its type name.
 */
using System;

namespace PCSuitLibary.UserLog.Action
{
    class AndroidDeviceLog : UserLogBase
    {
        public string productId;
        public string duid;
        public string muid;
    }
}
