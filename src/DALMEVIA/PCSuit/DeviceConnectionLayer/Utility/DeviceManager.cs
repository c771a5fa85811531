using System.Collections.Generic;

namespace DALMEVIA.PCSuit.DeviceConnectionLayer.Utility
{
    /// <summary>
    /// Turns device instance IDs into the phones and disks vidpids.xml knows.
    /// </summary>
    internal class DeviceManager
    {
        private static readonly DeviceManager mInstance = new DeviceManager();

        internal static DeviceManager GetInstance()
        {
            return mInstance;
        }

        internal bool SearchPhone(string deviceId, out Device device)
        {
            device = null;
            DeviceHelper.Model model = DeviceHelper.FindModel(deviceId, "phone");
            if (model == null)
                return false;
            device = new AndroidPhone
            {
                DeviceInstanceId = deviceId,
                DeviceName = DeviceHelper.GetName(deviceId),
                Manifactor = model.Brand,
                Brand = model.Brand,
                Product = model.Product,
                Support = model.Support,
            };
            return true;
        }

        /// <summary>
        /// True for a disk of a known model; for any other ID the device is a plain UsbStorage
        /// for the caller to describe.
        /// </summary>
        internal bool SearchStorage(string deviceId, out Device device)
        {
            UsbStorage storage = new UsbStorage(deviceId);
            device = storage;
            DeviceHelper.Model model = DeviceHelper.FindModel(deviceId, "storage");
            if (model == null)
                return false;
            storage.Manifactor = model.Brand;
            storage.Brand = model.Brand;
            storage.Product = model.Product;
            storage.Support = model.Support;
            return true;
        }

        /// <summary>
        /// Finds the phone a disk belongs to: the one with the same USB serial.
        /// </summary>
        internal bool Cluster(List<AndroidPhone> phones, UsbStorage storage, out AndroidPhone phone)
        {
            phone = null;
            string serial = storage == null ? null : DeviceHelper.GetName(storage.DeviceInstanceId);
            if (phones == null || string.IsNullOrEmpty(serial))
                return false;
            phone = phones.Find(p => string.Equals(DeviceHelper.GetName(p.DeviceInstanceId), serial, System.StringComparison.OrdinalIgnoreCase));
            return phone != null;
        }
    }
}
