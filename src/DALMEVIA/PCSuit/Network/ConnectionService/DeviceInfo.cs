namespace DALMEVIA.PCSuit.Network.ConnectionService
{
    /// <summary>
    /// A device as adb lists it, kept in the connection log records.
    /// </summary>
    public class DeviceInfo
    {
        public enum TYPE
        {
            UNSUPPORT,
        }
    }
}
