/*
 * Numbered reasons logged for a failed device connection. They cover guide steps (1 to 8, and 17),
 * driver, daemon and device-info failures (9 to 16) and Wi-Fi checks (18 to 22). Unknown is 0, so
 * an unset value reads as Unknown.
 */
using System;

namespace PCSuitLibary.UserLog.Action
{
    public enum FailReason
    {
        Unknown = 0,
        Adb_Not_Set_Direct = 1,
        Adb_Not_Set_Retry = 2,
        Adb_Not_Set_Guide_AfterDebugSwitch = 3,         // 从调试开关进入驱动安装引导
        Adb_Not_Set_Guide_AfterNoDriver = 4,            // 提示下载驱动
        Adb_Not_Set_Guide_AfterDownDriverError = 5,     // 驱动下载失败
        Adb_Not_Set_Guide_AfterUnzipDriverError = 6,    // 驱动解压失败
        Adb_Not_Set_Guide_AfterInstallDriverFail = 7,   // 驱动安装失败
        Adb_Not_Set_Guide_AfterInstallDriverSuccess = 8,// 驱动安装成功，还提示安装错误
        Offline = 9,                            // 驱动什么都正常安装，但是操作系统显示离线
        No_Driver = 10,                         // 驱动不存在
        Down_Driver_Error = 11,                 // 驱动下载失败
        Unzip_Driver_Error = 12,                // 驱动解压失败
        Install_Driver_Error = 13,              // 驱动安装失败       
        InstallAndLanuchDaemon_Fail = 14,       // 安装并启动守护进程失败 
        CreateSystemConnection_Fail = 15,       // 创建系统通讯连接失败 
        GetDeviceInfo_TimeOut = 16,             // 获取手机信息超时

        Adb_Not_Set_Guide_Uncover = 17,         //未启用调试程序

        //Invalid Wifi
        INVALID_IP = 18,
        /// <summary>
        /// Some Wi-Fi codes, such as PING_SUCCESS and SAME_SUBNET, record a check result, so not
        /// every member marks a failure.
        /// </summary>
        PING_FAILED = 19,
        PING_SUCCESS = 20,
        DIFF_SUBNET = 21,
        SAME_SUBNET = 22,
    }
}
