/*
 * Log entry holding the cpuspeed integer list, which starts as null.
 */
using System;
using System.Collections.Generic;

namespace PCSuitLibary.UserLog.Action
{
    class PCPhysicLog : UserLogBase
    {
        public List<int> cpuspeed;
    }
}
