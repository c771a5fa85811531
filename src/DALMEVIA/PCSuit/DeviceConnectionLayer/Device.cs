namespace DALMEVIA.PCSuit.DeviceConnectionLayer
{
    /// <summary>
    /// A USB device as the device list (vidpids.xml) and Windows describe it.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Whether the suite can work with this model.
        /// </summary>
        public bool Support { get; set; }

        /// <summary>
        /// The name the device is known by: its USB serial for a phone, its drive root for a disk.
        /// </summary>
        public string DeviceName { get; set; }

        public string Manifactor { get; set; }
        public string Brand { get; set; }
        public string Product { get; set; }
        public string Alias { get; set; }

        /// <summary>
        /// Brand and product, or the alias Windows gives the device.
        /// </summary>
        public string DisplayName
        {
            get { return string.IsNullOrEmpty(Alias) ? (Brand + " " + Product).Trim() : Alias; }
        }
    }

    /// <summary>
    /// A device the suite reaches through a connection of its own (adb for a phone).
    /// </summary>
    public interface IConnection
    {
    }

    public class AndroidPhone : Device, IConnection
    {
        /// <summary>
        /// The Windows device instance ID, e.g. USB\VID_18D1&amp;PID_4E12\0123456789ABCDEF.
        /// </summary>
        public string DeviceInstanceId { get; set; }
    }

    public class UsbStorage : Device
    {
        public UsbStorage(string deviceInstanceId)
        {
            DeviceInstanceId = deviceInstanceId;
        }

        public string DeviceInstanceId { get; private set; }
    }
}
