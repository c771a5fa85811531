/*
 * Collects a device's brand, product, rom and email plus three USB string lists. The lists are
 * created empty rather than null, so they can be appended to at once; nothing here ties their
 * entries to one another.
 */
using System;
using System.Collections.Generic;
using CoreUtils.Common;
using Newtonsoft.Json;

namespace PCSuitLibary.UserLog.Action
{
    public class DeviceIdentificationLog : UserLogBase
    {
        public string brand;
        public string product;
        public string rom;
        public string email;
        public List<String> usbDeviceList = new List<string>();
        public List<String> usbDeviceDescription = new List<string>();
        public List<String> usbDeviceClassGuid = new List<string>();
        
        public override string GetClassName()
        {
            return "DeviceIdentificationLog";
        }
    }
}
