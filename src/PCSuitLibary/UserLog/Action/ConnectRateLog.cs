/*
 * Summarises one connection attempt with flags for a new device, guide use and final success, plus
 * a failure reason and a connection type.
 */
using CoreUtils.Common;
using Newtonsoft.Json;
using System;
using DALMEVIA.PCSuit.Network.ConnectionService;

namespace PCSuitLibary.UserLog.Action
{
    public class ConnectRateLog : UserLogBase
    {
        public bool isNewDevice;
        public bool isConnectionGuide;
        public bool isFinalSuccess;
        /// <summary>
        /// These defaults make an unfilled log read as an unknown failure over an unsupported type.
        /// failReason2 has no initializer, so it holds the enum's zero value.
        /// </summary>
        public FailReason failReason = FailReason.Unknown;
        public DeviceInfo.TYPE connectionType = DeviceInfo.TYPE.UNSUPPORT;

        public FailReason failReason2;

        public override string GetClassName()
        {
            return "ConnectRateLog";
        }
        public ConnectRateLog()
        {
        }
    }
}
