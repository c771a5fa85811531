/*
 * Adds no fields to UserLogBase; its only behaviour is overriding GetClassName with a fixed event
 * name.
 */
using System;
using PCSuitLibary.UserLog;

namespace DALMEVIA.PCSuit.UserLog.Action
{
    public class AppStoppedLog:UserLogBase
    {
        public override string GetClassName()
        {
            return "AppStoppedEvent";
        }
    }
}
