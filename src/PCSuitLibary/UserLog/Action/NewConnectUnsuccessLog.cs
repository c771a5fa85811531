/*
 * Describes a failed connection with two failure reasons, the device type, the composite device in
 * use, the current driver and the OS environment.
 */
using System;
using CoreUtils.Common;
using CoreUtils.DeviceMgr.Model;
using Newtonsoft.Json;
using DALMEVIA.PCSuit;
using DALMEVIA.PCSuit.Network.ConnectionService;

namespace PCSuitLibary.UserLog.Action
{
    public class NewConnectUnsuccessLog : UserLogBase
    {
        /// <summary>
        /// failReason starts as Unknown, so an unfilled log still carries a reason; failReason2
        /// holds the enum's zero value.
        /// </summary>
        public FailReason failReason = FailReason.Unknown;
        public DeviceInfo.TYPE deviceType;
        public AndroidDevice workingCompositeDevice;
        public Driver currentDriver;
        public CoreUtils.DeviceMgr.Model.OSEnvironment os;
        public FailReason failReason2;

        public override string GetClassName()
        {
            return "NewUnsuccessConnectLog";
        }
    }
}
