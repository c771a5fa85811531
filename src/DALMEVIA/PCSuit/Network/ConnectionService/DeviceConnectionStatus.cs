namespace DALMEVIA.PCSuit.Network.ConnectionService
{
    /// <summary>
    /// How the phone is reached, as CacheDeviceSystemSync works it out. The adapters name the same
    /// states by the way they reach the phone's files: through the agent (Connected_Android), or
    /// through the phone's card mounted on the PC (Connected_Android_Floder, Connected_Local).
    /// </summary>
    public enum DeviceConnectionStatus
    {
        NONE,
        Disconnected = NONE,
        ONLINE,
        Connected_Android = ONLINE,
        OFFLINE,
        NOSD_CARD,
        NOT_MOUNTED,
        Connected_Android_Floder = NOT_MOUNTED,
        SDMODE,
        Connected_Local = SDMODE,
    }
}
