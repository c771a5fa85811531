/*
 * Holds two Wi-Fi logs: one records an auto-connection state and whether it was automatic, the
 * other records which link content was clicked.
 */
using System;
using Newtonsoft.Json;
namespace PCSuitLibary.UserLog.Action
{
    public class WifiAutoConnectionLog : UserLogBase
    {
        public WifiAutoConnectionStatus State;

        public bool IsAuto;
    }

    /// <summary>
    /// wifi page index页面点击内容链接 
    /// </summary>
    public class WifiLinkClickLog : UserLogBase
    {
        public LinkContent content;
    }
}
