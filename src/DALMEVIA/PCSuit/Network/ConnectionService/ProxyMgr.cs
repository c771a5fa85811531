/*
 * Stores and reads the application's proxy settings through Config. The mode is kept under
 * "proxystatus" as the enum's integer text. The server is kept under "proxyserver" as a
 * "user:password@ip:port" string that passes through Config.Encrypt on the way in and
 * Config.Decrypt on the way out. Proxy.ToString builds that string and Proxy.Parse reads it back,
 * filling in port 80 when none is given. GetIEProxy separately reads the current user's Internet
 * Settings from the registry.
 */
using System;
using Microsoft.Win32;
using DALMEVIA.PCSuit.Network;

namespace DALMEVIA.PCSuit.Network.ConnectionService
{
    /// <summary>
    /// 代理管理类
    /// </summary>
    public static class ProxyMgr
    {
        /// <summary>
        /// 代理类型
        /// </summary>
        public enum ProxyType
        {
            /// <summary>
            /// 直接联接
            /// </summary>
            NONE,
            /// <summary>
            /// IE代理
            /// </summary>
            IE_PROXY,
            /// <summary>
            /// 指定代理服务器
            /// </summary>
            USER_PROXY
        }
        /// <summary>
        /// 代理类
        /// </summary>
        public class Proxy
        {
            public enum Category
            {
                HTTP,
                SOCKET
            }

            /// <summary>
            /// 类型
            /// </summary>
            public Category proxyCat;
            /// <summary>
            /// IP
            /// </summary>
            public string Ip;
            /// <summary>
            /// 端口
            /// </summary>
            public string Port;
            /// <summary>
            /// 用户名
            /// </summary>
            public string User;
            /// <summary>
            /// 密码
            /// </summary>
            public string Password;

            /// <summary>
            /// 是否需要身份验证
            /// </summary>
            public bool CredentialNeeded()
            {
                // Only the user name decides. A user with an empty password still counts as
                // needing credentials.
                return !String.IsNullOrEmpty(User);
            }

            /// <summary>
            /// 输出内容
            /// </summary>
            public new String ToString()
            {
                if (String.IsNullOrEmpty(Ip) || String.IsNullOrEmpty(Port))
                {
                    return String.Empty;
                }
                String ret = Ip + ":" + Port;
                if (String.IsNullOrEmpty(User))
                {
                    return ret;
                }
                if (String.IsNullOrEmpty(Password))
                {
                    return User + "@" + ret;
                }
                return User + ":" + Password + "@" + ret;
            }
            /// <summary>
            /// 解析内容
            /// </summary>
            public bool Parse(String credential)
            {
                if (String.IsNullOrEmpty(credential))
                {
                    return false;
                }
                Int32 i = -1;
                Int32 j = credential.IndexOf("@");
                if (j != -1)
                {
                    String usersAndPassword = credential.Substring(0, j);
                    String address = credential.Substring(j + 1, credential.Length - j - 1);
                    i = usersAndPassword.IndexOf(":");
                    if (i != -1)
                    {
                        User = usersAndPassword.Substring(0, i);
                        Password = usersAndPassword.Substring(i + 1, usersAndPassword.Length - i - 1);
                    }
                    else
                    {
                        User = usersAndPassword;
                    }

                    i = address.IndexOf(":");
                    if (i != -1)
                    {
                        Ip = address.Substring(0, i);
                        Port = address.Substring(i + 1, address.Length - i - 1);
                    }
                    else
                    {
                        Ip = address;
                        Port = "80";
                    }
                    return true;
                }
                i = credential.IndexOf(":");
                if (i != -1)
                {
                    Ip = credential.Substring(0, i);
                    Port = credential.Substring(i + 1, credential.Length - i - 1);
                }
                else
                {
                    Ip = credential;
                    Port = "80";
                }
                return true;
            }
        }
        /// <summary>
        /// Config keys for the stored mode and for the stored server string.
        /// </summary>
        private const String STR_PROXY_STATUS = "proxystatus";
        private const String STR_PROXY_SERVER = "proxyserver";

        /// <summary>
        /// 获取代理类型
        /// </summary>
        public static ProxyType GetProxyType()
        {
            // Any value other than "1" or "2", including a missing one, reads as NONE.
            // SetProxyType writes the enum's integer value, which matches this switch.
            String strState = Config.GetConfigValue(STR_PROXY_STATUS);
            if (String.IsNullOrEmpty(strState))
            {
                return ProxyType.NONE;
            }
            switch (strState)
            {
                case "0":                    
                    return ProxyType.NONE;                    
                case "1":                    
                    return ProxyType.IE_PROXY;                    
                case "2":                    
                    return ProxyType.USER_PROXY;                   
                default:
                    return ProxyType.NONE;                    
            }
        }

        /// <summary>
        /// 获取代理
        /// </summary>
        public static Proxy GetProxy()
        {
            // The stored text goes through Config.Decrypt before parsing. An empty decrypted
            // string yields null, meaning no proxy is configured.
            String sProxyServer = Config.GetConfigValue(STR_PROXY_SERVER);
            String sProxyDecrpted = Config.Decrypt(sProxyServer);
            if (String.IsNullOrEmpty(sProxyDecrpted) || String.IsNullOrEmpty(sProxyDecrpted))
            {
                return null;
            }
            Proxy theProxy = new Proxy();
            if (theProxy.Parse(sProxyDecrpted))
            {
                return theProxy;
            }
            return null;
        }

        /// <summary>
        /// 设置代理类型
        /// </summary>
        public static void SetProxyType(ProxyType state)
        {
            try
            {
                // Exceptions from Config are swallowed, so a failed write keeps the previous mode
                // without any report.
                Config.SetConfigValue(STR_PROXY_STATUS, ((Int32)state).ToString());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 设置代理
        /// </summary>
        public static void SetProxy(Proxy proxy)
        {
            // A null proxy leaves the stored server unchanged.
            if (proxy != null)
            {
                String sProxyEncrypted = Config.Encrypt(proxy.ToString());
                Config.SetConfigValue(STR_PROXY_SERVER, sProxyEncrypted);
            }
        }

        /// <summary>
        /// 获取IE代理设置
        /// </summary>
        public static String GetIEProxy()
        {
            try
            {
                // Reads the current user's WinINet settings. A missing key gives an empty string.
                RegistryKey HKCU = Registry.CurrentUser;
                HKCU = HKCU.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings");
                if (HKCU == null)
                {
                    return String.Empty;
                }

                object obj = HKCU.GetValue(@"ProxyEnable");
                // ProxyEnable is unboxed as Int32, so a missing or non-DWORD value throws and ends
                // in the catch with an empty result.
                Int32 i = (Int32)obj;
                obj = HKCU.GetValue(@"ProxyServer");
                HKCU.Close();
                // The ProxyServer text is returned unparsed, and only when ProxyEnable is 1.
                if (i != 1)
                {
                    return String.Empty;
                }
                if (obj == null)
                {
                    return String.Empty;
                }
                return obj.ToString();   //获取代理服务器地址
            }
            catch (Exception e)
            {
                LogEx.WARN("[General]", "GetIEProxy Exception " + e.Message);
                return String.Empty;
            }
        }
    }
}
