/*
 * Carries one Android device check record: PC and phone details, how many seconds the check took
 * and whether it succeeded. Its class name equals
 * LogConstant.Action.ANDROID_DEVICE_CHECK_TIME_LOG.
 */
using System;
using PCSuitLibary.UserLog;

namespace DALMEVIA.PCSuit.UserLog.Action
{
    public class AndroidDeviceCheckTimeLog : UserLogBase
    {
        public string pcOS; //pc系统名称
        public string pcOSBits; //pc系统位数
        public string phoneBrand; //android设备品牌
        public string deviceInstanceId; //android设备instacne id
        public string deviceName; //android设备名称
        public int checkTime; //耗时的秒数
        public bool checkResult; //检测结果true-成功，false-失败

        public override string GetClassName()
        {
            return "AndroidDeviceCheckTimeLog";
        }
    }
}
