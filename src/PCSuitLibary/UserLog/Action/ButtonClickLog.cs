/*
 * Names the clicked button. The only constructor takes that name, so every instance is created
 * with one, though null is not rejected.
 */
using System;
using CoreUtils.Common;
using Newtonsoft.Json;

namespace PCSuitLibary.UserLog.Action
{
    public class ButtonClickLog : UserLogBase
    {
        public string button;
        public override string GetClassName()
        {
            return "ButtonClickEvent";
        }
        public ButtonClickLog(string btn)
        {
            button = btn;
        }
    }
}
