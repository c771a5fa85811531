/*
 * Holds two marker logs for USB insert and remove events. They carry no data and differ only in
 * the names their GetClassName returns.
 */
using System;
using Newtonsoft.Json;

namespace PCSuitLibary.UserLog.Action
{
    public class USBInsertEvent : UserLogBase
    {
        public override string GetClassName()
        {
            return "UsbInsertLog";
        }
    }

    public class USBRemoveEvent : UserLogBase
    {
        public override string GetClassName()
        {
            return "UsbRemoveLog";
        }
    }
}
