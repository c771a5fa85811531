/*
 * An internal holder for a click id and a group count, the latter stored as a string.
 */
using System;

namespace PCSuitLibary.UserLog.Action
{
    class ContactListClickLog : UserLogBase
    {
        public string click_id;
        public string group_count;

        public override string GetClassName()
        {
            return "contactclick";
        }
    }
}
