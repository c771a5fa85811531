namespace DALMEVIA.PCSuit
{
    /// <summary>
    /// The user's choices, kept where Config keeps its settings; a value never set reads as null.
    /// </summary>
    static class UserSettings
    {
        internal enum Type
        {
            OffLineDownLoadPath,
            AlbumPath,
            DEVICE_NAME,
            InstalledApps,
            AUTO_UPGRADE_IGNORE_CURRENT_VERSION,
            AUTO_UPGRADE_TARGET_VERSION,
            APP_MARKET_USER_RECOMMEND_OMIT_LIST,
            APP_MARKET_USER_RECOMMEND_OMIT_LIST_OMIT_HOME,
        }

        internal static string GetKeyValue(Type key)
        {
            return Config.GetConfigValue("UserSettings_" + key);
        }

        internal static string SetKeyValue(Type key, string value)
        {
            return Config.SetConfigValue("UserSettings_" + key, value);
        }
    }
}
