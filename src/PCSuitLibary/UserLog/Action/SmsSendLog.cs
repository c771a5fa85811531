/*
 * Records options chosen when sending an SMS. isUseDefaultCard starts true, while the other flags
 * start false.
 */
using System;
using Newtonsoft.Json;


namespace PCSuitLibary.UserLog.Action
{
    class SmsSendLog : UserLogBase
    {
        public bool withName;
        public bool withNickName;
        public bool isDualCard;

        public bool isUseDefaultCard;

        public SmsSendLog()
            : base()
        {
            // This is the only flag that defaults to true, so a caller that never sets it reports
            // the default card as used.
            isUseDefaultCard = true;
        }

        public override string GetClassName()
        {
            return "SmsSendLog";
        }
    }
}
