/*
 * Serializable base for log entries; GetClassName returns the runtime type name.
 */
using System;

namespace PCSuitLibary.UserLog
{
    [Serializable]
    public class UserLogBase
    {
        public virtual string GetClassName()
        {
            return GetType().Name;
        }
    }
}
