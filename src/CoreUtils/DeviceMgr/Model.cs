namespace CoreUtils.DeviceMgr.Model
{
    /// <summary>
    /// The driver of the phone in use, as the connection log records carry it.
    /// </summary>
    public class Driver
    {
    }

    /// <summary>
    /// The PC's system, as the connection log records carry it.
    /// </summary>
    public class OSEnvironment
    {
    }

    /// <summary>
    /// A phone reached over Wi-Fi rather than USB.
    /// </summary>
    public class WifiDevice
    {
    }
}
