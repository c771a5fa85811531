/*
 * Looks in the current user's registry for a player's AppFileName value and reduces it to its
 * directory. Import returns 65535 on every path, whether the key or value is absent, the lookup
 * succeeds, or an exception is caught and traced.
 */
using System;
using System.IO;
using Microsoft.Win32;

using CoreUtils.Common;

namespace PCSuitLibary.MusicUtils
{
    public class PlaylistImportKugou
    {
        public int Import()
        {
            int id = 65535;
            try
            {
                // Read the config from registry to get localtion of KuGoo music config
                RegistryKey hklm = Registry.CurrentUser;
                // OpenSubKey returns null for a missing key, and in that case nothing else is
                // read.
                hklm = hklm.OpenSubKey("Software\\KuGoo6");
                if (hklm != null)
                {
                    Object path = hklm.GetValue("AppFileName");
                    if (path == null)
                    {
                        return id;
                    }
                    string szPath = path.ToString();
                    // GetDirectoryName strips the file name, so "C:\A\b.exe" becomes "C:\A".
                    szPath = Path.GetDirectoryName(szPath);
                }
            }
            catch (System.Xml.XmlException e)
            {
                // Exceptions are only traced, and the method still returns 65535.
                LogEx.TRACE("[Music]", e.Message);
            }
            catch (Exception e)
            {
                LogEx.TRACE("[Music]", e.Message);
            }
            return id;
        }
    }
}
