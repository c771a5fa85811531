/*
 * Records a system notification event whose type is fixed by the constructor; its class name
 * matches LogConstant.Action.SYSTEM_NOTIFICATION.
 */
using System;
using PCSuitLibary.UserLog;

namespace DALMEVIA.PCSuit.UserLog.Action
{
    public class SystemNotificationLog : UserLogBase
    {
        public int type; //用户点击（1）X或非X右上角关闭推送弹出窗口

        public override string GetClassName()
        {
            return "SystemNotificationLog";
        }

        public SystemNotificationLog(int type)
        {
            this.type = type;
        }
    }
}
