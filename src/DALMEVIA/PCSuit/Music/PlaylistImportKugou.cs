/*
 * Import reads the application file path that a music player stores under the current user's
 * registry and takes its folder. Every path through the method returns 65535, including the error
 * paths. Exceptions are logged at trace level and swallowed.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Xml;
using CoreUtils.Common;
using Microsoft.Win32;

namespace DALMEVIA.PCSuit.Music
{
    public class PlaylistImportKugou 
    {


        public int Import()
        {
            // Returned on every path, both successful and failed.
            int error = 65535;

            try
            {
                RegistryKey localKeyStore = Registry.CurrentUser;
                // OpenSubKey gives null when the key does not exist, and the method then falls
                // through to return the same code.
                localKeyStore = localKeyStore.OpenSubKey(@"Software\KuGoo6");
                if (localKeyStore != null)
                {
                    object appPath = localKeyStore.GetValue("AppFileName");
                    // GetValue gives null when the value is absent.
                    if (appPath == null)
                    {
                        return error;
                    }
                    string rootPath = appPath.ToString();
                    // Drops the file name, so "C:\App\x.exe" becomes "C:\App".
                    rootPath = Path.GetDirectoryName(rootPath);

                }
            }
            catch (System.Xml.XmlException xe)
            {
                LogEx.TRACE("[Music]", xe.Message);
            }
            catch (Exception e_i)
            {
                LogEx.TRACE("[Music]", e_i.Message);
            }

            return error;
        }
    }
}
