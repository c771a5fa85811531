using System;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace CoreUtils.DeviceMgr.Utility
{
    /// <summary>
    /// What the log records report about the PC.
    /// </summary>
    public static class WindowsHelper
    {
        public static int GetWindowsBit()
        {
            return Environment.Is64BitOperatingSystem ? 64 : 32;
        }

        /// <summary>
        /// The installed .NET Framework 4 version, or null when the registry does not tell.
        /// </summary>
        public static string GetNetFrameworkVersion()
        {
            return ReadMachineValue(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Version");
        }

        /// <summary>
        /// Internet Explorer's version, or null when it is not installed.
        /// </summary>
        public static string GetIEVersion()
        {
            return ReadMachineValue(@"SOFTWARE\Microsoft\Internet Explorer", "svcVersion")
                ?? ReadMachineValue(@"SOFTWARE\Microsoft\Internet Explorer", "Version");
        }

        /// <summary>
        /// Physical memory in bytes as WMI reports it; 0 where WMI is not available.
        /// </summary>
        public static long GetPhysicMemory()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject o in searcher.Get())
                        return Convert.ToInt64(o["TotalPhysicalMemory"]);
                }
            }
            catch (Exception ex)
            {
                DALMEVIA.PCSuit.LogEx.WARN("[General]", "GetPhysicMemory: " + ex.Message);
            }
            return 0;
        }

        private static string ReadMachineValue(string path, string name)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    object value = key == null ? null : key.GetValue(name);
                    return value == null ? null : value.ToString();
                }
            }
            catch (Exception ex)
            {
                DALMEVIA.PCSuit.LogEx.WARN("[General]", "Registry " + path + ": " + ex.Message);
                return null;
            }
        }
    }

    /// <summary>
    /// The user32 calls the controls draw with (Windows only).
    /// </summary>
    public static class Win32Api
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
    }
}
