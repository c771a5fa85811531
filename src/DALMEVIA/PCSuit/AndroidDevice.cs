using System.Drawing.Design;
using System.IO.Ports;
using System.Management;
using DALMEVIA.PCSuit.DeviceConnectionLayer.Utility;
using DALMEVIA.PCSuit.DeviceConnectionLayer;

namespace DALMEVIA.PCSuit
{
    /// <summary>
    /// Handset or emulator. deviceID is the USB instance ID, or the adb serial for emulators.
    /// adbName stays null until adb matching succeeds.
    /// </summary>
    public class AndroidDevice
    {
        /// <summary>
        /// 设备的唯一标识符
        /// </summary>
        public string deviceID;

        /// <summary>
        /// 显示名称
        /// </summary>
        public string displayName;

        /// <summary>
        /// 昵称
        /// </summary>
        public string nickName;

        /// <summary>
        /// 名称
        /// </summary>
        public string name;

        /// <summary>
        /// adb名称
        /// </summary>
        public string adbName;

        /// <summary>
        /// 设备类型
        /// </summary>
        public AdbService.DEVICE_TYPE type = AdbService.DEVICE_TYPE.UNKNOWN;

        /// <summary>
        /// 连接状态
        /// </summary>
        public AdbService.Device.STATE state = AdbService.Device.STATE.NOTSET;

        /// <summary>
        /// 物理指针
        /// </summary>
        public Device physicalDevice;

        /// <summary>
        /// Shallow copy, so physicalDevice is shared with the original.
        /// </summary>
        public object Clone()
        {
            AndroidDevice device = (AndroidDevice)this.MemberwiseClone();
            return device;
        }
    }
}
