/*
 * A field-less internal entry; only its overridden class name distinguishes it.
 */
using System;

namespace PCSuitLibary.UserLog.Action
{
    class IEAddinLog : UserLogBase
    {
        public override string GetClassName()
        {
            return "IEaddin";
        }
    }
}
