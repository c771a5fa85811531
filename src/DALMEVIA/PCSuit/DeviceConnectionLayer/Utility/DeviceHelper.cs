using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;
using System.Xml;

namespace DALMEVIA.PCSuit.DeviceConnectionLayer.Utility
{
    /// <summary>
    /// The USB devices Windows lists, and the parts of a device instance ID
    /// (USB\VID_xxxx&amp;PID_xxxx\serial). The known models stand in vidpids.xml beside the library.
    /// </summary>
    internal static class DeviceHelper
    {
        internal class Model
        {
            public string Vid;
            public string Pid;
            public string Type;
            public string Brand;
            public string Product;
            public bool Support;
        }

        private static List<Model> mModels;

        internal static List<Model> Models
        {
            get
            {
                if (mModels == null)
                    mModels = LoadModels();
                return mModels;
            }
        }

        private static List<Model> LoadModels()
        {
            List<Model> models = new List<Model>();
            try
            {
                string path = Path.Combine(Path.GetDirectoryName(typeof(DeviceHelper).Assembly.Location), "vidpids.xml");
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                foreach (XmlElement e in doc.SelectNodes("/vidpids/device"))
                {
                    models.Add(new Model
                    {
                        Vid = e.GetAttribute("vid").ToUpperInvariant(),
                        Pid = e.GetAttribute("pid").ToUpperInvariant(),
                        Type = e.GetAttribute("type"),
                        Brand = e.GetAttribute("brand"),
                        Product = e.GetAttribute("product"),
                        Support = e.GetAttribute("support") != "false",
                    });
                }
            }
            catch (Exception ex)
            {
                LogEx.ERROR("[Device]", "vidpids.xml: " + ex.Message);
            }
            return models;
        }

        /// <summary>
        /// The model of a device ID of the given type ("phone" or "storage"), or null.
        /// </summary>
        internal static Model FindModel(string deviceId, string type)
        {
            string vid = GetVid(deviceId);
            string pid = GetPid(deviceId);
            return Models.Find(m => m.Type == type && m.Vid == vid && (m.Pid.Length == 0 || m.Pid == pid));
        }

        /// <summary>
        /// Instance IDs of the present USB devices whose VID and PID vidpids.xml lists. WMI is
        /// Windows-only: where it fails the list is empty, and emulators still come from adb.
        /// </summary>
        internal static List<string> ListUsbDevices()
        {
            List<string> devices = new List<string>();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT DeviceID FROM Win32_PnPEntity WHERE DeviceID LIKE 'USB\\\\VID_%'"))
                {
                    foreach (ManagementObject o in searcher.Get())
                    {
                        string id = o.Properties["DeviceID"].Value.ToString();
                        if (FindModel(id, "phone") != null && !devices.Contains(id))
                            devices.Add(id);
                    }
                }
            }
            catch (Exception ex)
            {
                LogEx.WARN("[Device]", "ListUsbDevices: " + ex.Message);
            }
            return devices;
        }

        /// <summary>
        /// The serial at the end of the ID, which stays the same when the phone re-enumerates.
        /// </summary>
        internal static string GetName(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
                return null;
            int i = deviceId.LastIndexOf('\\');
            return i < 0 || i == deviceId.Length - 1 ? null : deviceId.Substring(i + 1);
        }

        internal static string GetVid(string deviceId)
        {
            return Match(deviceId, "VID_([0-9A-Fa-f]{4})");
        }

        private static string GetPid(string deviceId)
        {
            return Match(deviceId, "PID_([0-9A-Fa-f]{4})");
        }

        private static string Match(string deviceId, string pattern)
        {
            if (string.IsNullOrEmpty(deviceId))
                return null;
            Match m = Regex.Match(deviceId, pattern);
            return m.Success ? m.Groups[1].Value.ToUpperInvariant() : null;
        }
    }
}
