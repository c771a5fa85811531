/*
 * Works out the folders the program reads and writes, and creates each one on every call. It also
 * keeps small per-user settings in the registry and provides a reversible string cipher. The
 * folder getters build on each other: a root under the machine-wide application data folder, Temp
 * and Cache beneath that root, and feature folders beneath Temp. Offline folders sit under a path
 * read from user settings, and backups sit under the user's Documents. Settings go through
 * GetConfigValue and SetConfigValue, which log errors and return null; the first-run, source and
 * GUID helpers are built on these two. Encrypt and Decrypt share one key and IV and work only as a
 * pair.
 */
using System;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Security;
using System.Security.Cryptography;

namespace DALMEVIA.PCSuit
{
    static class Config
    {
        /// <summary>
        /// Names the root folders under application data and Documents, and the registry subkey;
        /// its lowercased form is the default source value. GetOfflineCachePath and the two
        /// registry path constants repeat this name as a literal, so any change must be made there
        /// too.
        /// </summary>
        const string mApplicationName = "NorvitecEnt";
        internal static string GetApplicationName()
        {
            return mApplicationName;
        }

        /// <summary>
        /// 获取程序(现在为管家)所在路径
        /// </summary>
        internal static string GetApplicationPath()
        {
            // Comes from the setup of the current application domain, not from this assembly's
            // location, so it is the host's base folder.
            return AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        }

        internal static string GetExternalAppDataPath()
        {
            string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The trailing separator lets callers append names by plain concatenation. Every
            // getter below that adds a subfolder with a separator keeps the same shape.
            string externalApp = Path.Combine(commonAppData, mApplicationName) + Path.DirectorySeparatorChar;
            // The folder is created on every call, so callers never check that it exists. Nested
            // getters re-create their whole parent chain this way.
            FileUtil.SafeDirectoryCreate(externalApp);
            return externalApp;
        }

        internal static string GetAssemblyDownloadPath(string assemblyName, System.Version version)
        {
            string path = Path.Combine(Path.Combine(GetExternalAppDataPath(), assemblyName), version.ToString());
            FileUtil.SafeDirectoryCreate(path);
            return path;
        }

        /// <summary>
        /// The library's own version, which the upgrade check and the log records report.
        /// </summary>
        internal static string GetApplicationVersion()
        {
            return typeof(Config).Assembly.GetName().Version.ToString();
        }

        internal static string GetExternalLocalAppsPath()
        {
            // Sits under Temp, which sits under the application data root, so one call creates all
            // three levels.
            string appsPath = Path.Combine(GetExternalTempPath(), @"Apps" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(appsPath);
            return appsPath;
        }

        /// <summary>
        /// Where the upgrade package is downloaded to, and the file that marks it checked.
        /// </summary>
        internal static string GetOfflineAutoUpgradeFileName()
        {
            // Only the cache folder is created; the file itself is neither checked nor made here.
            return Path.Combine(GetOfflineCachePath(), "AutoUpgrade.exe");
        }

        internal static string GetOfflineAutoUpgradeCheckFileName()
        {
            return Path.Combine(GetOfflineCachePath(), "AutoUpgrade.check");
        }

        internal static string GetExternalCachePath()
        {
            // Same pattern as Temp, one level below the application data root.
            string cachePath = Path.Combine(GetExternalAppDataPath(), @"Cache" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(cachePath);
            return cachePath;
        }

        internal static string GetExternalTempPath()
        {
            string externalTemp = Path.Combine(GetExternalAppDataPath(), @"Temp" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(externalTemp);
            return externalTemp;
        }

        internal static string GetExternalContactPhotoPath()
        {
            string externalJumpListIcon = Path.Combine(GetExternalTempPath(), @"ContactPhoto" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(externalJumpListIcon);
            return externalJumpListIcon;
        }

        internal static string GetExternalScreenPath()
        {
            string externalScreenPath = Path.Combine(GetExternalTempPath(), @"Screen" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(externalScreenPath);
            return externalScreenPath;
        }

        internal static string GetExternalModuleDownloadPath()
        {
            string modulepath = Path.Combine(GetExternalTempPath(), @"Modules" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(modulepath);
            return modulepath;
        }

        internal static string GetExternalMusicPath()
        {
            string musicPath = Path.Combine(GetExternalAppDataPath(), @"Music" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(musicPath);
            // These concatenations work only because musicPath already ends with a separator.
            // Picture, Lyric and Temp are made up front, but only the Music folder itself is
            // returned.
            FileUtil.SafeDirectoryCreate(musicPath + @"Picture" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(musicPath + @"Lyric" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(musicPath + @"Temp" + Path.DirectorySeparatorChar);
            return musicPath;
        }

        internal static string GetExternalPhotoPath()
        {
            string photoPath = Path.Combine(GetExternalTempPath(), @"Photo" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(photoPath);
            return photoPath;
        }

        internal static string GetExternalEBookPath()
        {
            string ebookPath = Path.Combine(GetExternalTempPath(), @"EBook" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(ebookPath);
            return ebookPath;
        }

        internal static string GetExternalVideoPath()
        {
            string videoPath = Path.Combine(GetExternalTempPath(), @"Video" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(videoPath);
            return videoPath;
        }

        internal static string GetOfflineDownloadPath()
        {
            // The root comes from user settings rather than from application data, so every
            // offline folder below moves when that setting changes.
            string offLine = UserSettings.GetKeyValue(UserSettings.Type.OffLineDownLoadPath);
            FileUtil.SafeDirectoryCreate(offLine);
            return offLine;
        }
       
        internal static string GetOfflineCachePath()
        {
            // Builds the same folder as GetExternalCachePath, but writes the name out as a literal
            // instead of using mApplicationName.
            string localAppData = "NorvitecEnt" + Path.DirectorySeparatorChar + "Cache" + Path.DirectorySeparatorChar;
            string offLineCache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), localAppData);
            FileUtil.SafeDirectoryCreate(offLineCache);
            return offLineCache;
        }

        internal static string GetOfflineEBookPath()
        {
            string offLineEBook = Path.Combine(GetOfflineDownloadPath(), @"EBook" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(offLineEBook);
            return offLineEBook;
        }

        internal static string GetOfflineMusicPath()
        {
            string offLineMusic = Path.Combine(GetOfflineDownloadPath(), @"Music" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(offLineMusic);
            return offLineMusic;            
        }

        internal static string GetOfflineVideoPath()
        {
            string offLineVideo = Path.Combine(GetOfflineDownloadPath(), @"Video" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(offLineVideo);
            return offLineVideo;
        }

        internal static string GetOfflineAppPath()
        {
            string offLineApp = Path.Combine(GetOfflineDownloadPath(), @"App" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(offLineApp);
            return offLineApp;
        }

        internal static string GetOfflineDevicePath()
        {
            string offLineDevice = Path.Combine(GetOfflineDownloadPath(), @"Device" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(offLineDevice);
            return offLineDevice;
        }

        //我的电脑 - 文档
        internal static string GetDocumentPath()
        {
            // Personal is the current user's Documents folder. CommonApplicationData, used above,
            // is shared by all users.
            string rootPath =  Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), mApplicationName) + Path.DirectorySeparatorChar;
            FileUtil.SafeDirectoryCreate(rootPath);
            return rootPath;
        }

        internal static string GetDocumentBackupPath()
        {
            string backuppath = Path.Combine(GetDocumentPath(), @"Backup" + Path.DirectorySeparatorChar);
            FileUtil.SafeDirectoryCreate(backuppath);
            return backuppath;
        }
        
        internal static string GetNewWebPath()
        {
            // Unlike the other getters, this one does not create the folder; it only returns the
            // path.
            string webpath = Path.Combine(GetExternalAppDataPath(), @"NewWeb" + Path.DirectorySeparatorChar);
            return webpath;
        }

        /// <summary>
        /// Writes a string value under the per-user settings key and returns what the registry then
        /// holds for that key, so a non-null result confirms the write. Null means the key could
        /// not be opened or created, or that an exception was logged.
        /// </summary>
        internal static string SetConfigValue(string key, string value)
        {
            try
            {
                RegistryKey reg = Registry.CurrentUser;
                const string path = @"Software\BrineZo\NorvitecEnt";
                // Opened writable because SetValue on a read-only handle throws.
                reg = reg.OpenSubKey(path, true);
                if (reg == null)
                {
                    // CreateSubKey opens a key that already exists or creates it. Walking
                    // Software, then the vendor segment, then mApplicationName rebuilds the path
                    // that the literal above names.
                    reg = Registry.CurrentUser.CreateSubKey("Software");
                    if (reg == null)
                        return null;
                    reg = reg.CreateSubKey("BrineZo");
                    if (reg == null)
                        return null;
                    reg = reg.CreateSubKey(mApplicationName);
                }
                if (reg == null)
                    return null;
                reg.SetValue(key, value);
                object value2 = reg.GetValue(key);
                reg.Close();
                if (value2 == null)
                    return null;
                return value2.ToString();
            }
            catch(Exception ex)
            {
                LogEx.WARN("[General]", "SetConfigValue Exception " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Opens the settings key read-only and returns the value as text. Returns null when the
        /// key or value is missing or the read throws. Non-string registry values come back through
        /// ToString, so a DWORD 1 is returned as "1".
        /// </summary>
        internal static string GetConfigValue(string key)
        {
            try
            {
                RegistryKey reg = Registry.CurrentUser;
                const string path = @"Software\BrineZo\NorvitecEnt";
                reg = reg.OpenSubKey(path);
                if (reg == null)
                    return null;
                object value = reg.GetValue(key);
                reg.Close();
                if (value == null)
                    return null;
                return value.ToString();
            }
            catch (Exception ex)
            {
                LogEx.WARN("[General]", "GetConfigValue Exception " + ex.Message);
                return null;
            }
        }

        internal static string GetGUIDValue()
        {
            return GetConfigValue("Pririlor_GUID");
        }

        internal static string GetLastSource()
        {
            return GetConfigValue("LastSource");
        }

        internal static string GetFirstSource()
        {
            return GetConfigValue("FirstSource");
        }

        /// <summary>
        /// Remembers within this process that the first-run flag was seen, because the method
        /// clears that flag in the registry the first time it finds it.
        /// </summary>
        private static bool mIsFirstRunAfterSetup = false;

        /// <summary>
        /// Example: if setup leaves FirstRun as "1", the first call returns true and writes "0".
        /// Later calls in the same process still return true through the cached flag, and the next
        /// process start gets false.
        /// </summary>
        internal static bool IsFirstRunAfterSetup()
        {
            if (mIsFirstRunAfterSetup)
                return true;

            string firstrun = GetConfigValue("FirstRun");
            
            if (string.IsNullOrEmpty(firstrun) || firstrun == "0")
            {
                return false;
            }
            else
            {
                mIsFirstRunAfterSetup = true;
                SetConfigValue("FirstRun", "0");
                return true;
            }
        }

        internal static void SetLastSource(string source)
        {
            // Null or empty falls back to the lowercased application name, so the stored value is
            // never empty. SetFirstSource follows the same rule.
            if(string.IsNullOrEmpty(source))
                SetConfigValue("LastSource", mApplicationName.ToLower());
            else
                SetConfigValue("LastSource", source);
        }

        internal static void SetFirstSource(string source)
        {
            if (string.IsNullOrEmpty(source))
                SetConfigValue("FirstSource", mApplicationName.ToLower());
            else
                SetConfigValue("FirstSource", source);
        }

        internal static void InitGUID()
        {
            // Writes only when no value exists, so repeated calls keep the first GUID. If the
            // write fails the value stays missing and the next call tries again. Guid.ToString
            // gives the 36-character hyphenated form.
            if (Config.GetGUIDValue() == null)
            {
                Config.SetConfigValue("Pririlor_GUID", Guid.NewGuid().ToString());
            }
        }

        /// <summary>
        /// Eight bytes each, which is the DES block and key size. Encrypt and Decrypt both read
        /// these arrays, so changing either one makes every string written earlier undecryptable.
        /// </summary>
        private static byte[] IV = { 0x20, 0x09, 0x09, 0x07, 0x20, 0x10, 0x04, 0x10 };
        private static byte[] KEY = { 0x23, 0x7A, 0x2B, 0x76, 0x2F, 0x1E, 0x0D, 0x07 };

        /// <summary>
        /// Encodes the text as UTF-8, encrypts it with DES using the shared key and IV, and returns
        /// Base64 text that Decrypt turns back into the input.
        /// </summary>
        public static string Encrypt(string encryptString)
        {
            if (string.IsNullOrEmpty(encryptString))
            {
                // Failures inside the try also return empty, so an empty result cannot tell empty
                // input apart from an error.
                return string.Empty;
            }

            byte[] key = KEY;
            byte[] iv = IV;

            byte[] byEnc = System.Text.Encoding.UTF8.GetBytes(encryptString);

            try
            {
                // The provider's defaults are CBC mode and PKCS7 padding. For example, "hello" is
                // 5 bytes, is padded to 8, and comes out as 12 Base64 characters; an 8-byte input
                // gets a whole extra block, giving 16 bytes and 24 characters.
                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                MemoryStream ms = new MemoryStream();
                CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateEncryptor(key, iv), CryptoStreamMode.Write);

                cst.Write(byEnc, 0, byEnc.Length);
                // Writes the padded last block into the memory stream. Without this call, ToArray
                // would lack the final block.
                cst.FlushFinalBlock();

                return Convert.ToBase64String(ms.ToArray());
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reverses Encrypt: Base64 to bytes, DES decryption with the same key and IV, then UTF-8
        /// decoding. Returns empty for empty input or on any failure.
        /// </summary>
        public static string Decrypt(string decryptStr)
        {
            if (string.IsNullOrEmpty(decryptStr))
            {
                return string.Empty;
            }
            try
            {
                byte[] key = KEY;
                byte[] iv = IV;
                // Text that is not valid Base64 throws FormatException here, which the catch turns
                // into an empty string.
                byte[] byEnc = Convert.FromBase64String(decryptStr);

                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                MemoryStream ms = new MemoryStream();
                CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateDecryptor(key, iv), CryptoStreamMode.Write);

                cst.Write(byEnc, 0, byEnc.Length);
                // The padding is checked when the final block is flushed, so ciphertext made with
                // another key usually fails here and also yields an empty string.
                cst.FlushFinalBlock();

                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
