/*
 * Holds one removable drive found by the drive scan: its name, label and sizes, the backing device
 * object and whether it was clustered with a phone; Clone makes a shallow copy.
 */
using DALMEVIA.PCSuit.DeviceConnectionLayer;

namespace DALMEVIA.PCSuit
{
    public class StorageDevice
    {
        public long availableFreeSpace;
        public string displayName;
        public string nickName;  // added for display nickname in backup & restore dialog
        public string name;
        public long totalSize;
        public string volumeLabel;
        public bool clusterred;
        public Device physicalDevice;

        public object Clone()
        {
            StorageDevice device = (StorageDevice)this.MemberwiseClone();
            return device;
        }
    }
}
