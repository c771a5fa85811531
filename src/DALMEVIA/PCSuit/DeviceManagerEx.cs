/*
 * Keeps one shared registry of the Android phones, emulators and removable drives attached to the
 * PC, and tracks which phone and which drive are current. A scan first lists USB phones and pairs
 * them with adb devices by name. It then lists removable drives and links each drive to the phone
 * it belongs to. The drive step reads the phone lists the phone step just built, so ScanDevices
 * runs them in that order. Insert and remove handlers rescan and compare against a snapshot,
 * recording the last phone inserted or removed. Between BeginTryConnecting and EndTryConnecting,
 * each scan tries to follow the phone being reconnected to its new entry and makes that entry
 * current.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.IO;
using DALMEVIA.PCSuit.DeviceConnectionLayer;
using DALMEVIA.PCSuit.DeviceConnectionLayer.Utility;
using DALMEVIA.PCSuit.TextUtils;

namespace DALMEVIA.PCSuit
{
    class DeviceManagerEx
    {
        #region Constants

        private const string USBCOMPISITEDEVICE = "USB Composite Device";
        /// <summary>
        /// Exclusive upper bound on the edit distance at which the similarity stage pairs a USB
        /// name with an adb name: distances 0, 1 and 2 match, while 3 or more do not.
        /// </summary>
        private const int SIMILARITY_THRESHOLD = 3;

        #endregion

        #region Variables

        /// <summary>
        /// Created on the first GetInstance call; its constructor runs a full scan.
        /// </summary>
        private static DeviceManagerEx mInstance;

        /// <summary>
        /// The phone the rest of the program works with; set it through CurrentAndroidDevice so the
        /// adb work device and the current drive follow it. Scans swap it for the newly built
        /// object with the same deviceID.
        /// </summary>
        private AndroidDevice mCurrentAndroidDevice;
        /// <summary>
        /// The drive linked to the current phone or chosen by a caller; the drive scan keeps it
        /// only when that drive is found again, and otherwise sets it to null.
        /// </summary>
        private StorageDevice mCurrentStorageDevice;

        /// <summary>
        /// True between BeginTryConnecting and EndTryConnecting; only then do scans try to follow
        /// mTryConnectingDevice to a new entry.
        /// </summary>
        private bool mInTryConnecting;
        private AndroidDevice mTryConnectingDevice;
        /// <summary>
        /// The last phone seen vanishing by UsbRemoved and the last phone seen appearing by
        /// UsbInserted; both are cleared when a reconnect attempt begins or ends, and
        /// UpdateTryConnectingDeviceCaseTwo reads them.
        /// </summary>
        private AndroidDevice mRemovedDevice;
        private AndroidDevice mInsertedDevice;

        /// <summary>
        /// All phones from the last scan, supported or not, plus emulators, keyed by deviceID.
        /// mSupportDevices holds the supported subset as the same objects, and mPhones holds the
        /// raw phone objects used to cluster drives.
        /// </summary>
        private Dictionary<string, AndroidDevice> mAndroidDevices;
        private Dictionary<string, StorageDevice> mStorageDevices;
        private List<AndroidDevice> mSupportDevices;
        private List<AndroidPhone> mPhones;

        #endregion

        #region Relationship

        /// <summary>
        /// Keys are the phone's deviceID here and the drive name (StorageDevice.name) in the
        /// reverse map. Both maps are emptied at the start of every phone scan and every drive
        /// scan. Only the drive scan or a BuildRelationship call refills them, so after a
        /// phone-only rescan no drive is linked.
        /// </summary>
        private Dictionary<string, StorageDevice> mAndroids2Storages; // relationship from composite device to u disk, Device ID, Disk Label
        private Dictionary<string, AndroidDevice> mStorages2Androids; // relationship from u disk device to composite device, Disk Label, Device ID

        #endregion

        #region Properties

        internal StorageDevice CurrentStorageDevice
        {
            get { return mCurrentStorageDevice; }
            set { mCurrentStorageDevice = value; }
        }

        internal AndroidDevice CurrentAndroidDevice
        {
            get
            {
                return mCurrentAndroidDevice;
            }
            set
            {
                // Setting a phone also takes its linked drive from the relationship map (null when
                // there is none) and passes its adbName to adb as the work device. A phone not yet
                // paired with adb has a null adbName, so adb receives null, just as when the phone
                // is cleared.
                mCurrentAndroidDevice = value;

                if (mCurrentAndroidDevice != null)
                {
                    mCurrentStorageDevice = GetStorageDevice(mCurrentAndroidDevice);

                    AdbService.Instance.SetWorkDevice(mCurrentAndroidDevice.adbName);
                }
                else
                {
                    AdbService.Instance.SetWorkDevice(null);
                }
            }
        }

        /// <summary>
        /// The device monitor's names (IDeviceMonitor) for the current devices.
        /// </summary>
        internal AndroidDevice ConnectedAndroidDevice
        {
            get { return CurrentAndroidDevice; }
            set { CurrentAndroidDevice = value; }
        }

        internal StorageDevice ConnectedStorageDevice
        {
            get { return CurrentStorageDevice; }
            set { CurrentStorageDevice = value; }
        }

        /// <summary>
        /// A phone reached over Wi-Fi; the library has no Wi-Fi connection of its own, so only a
        /// caller sets it.
        /// </summary>
        internal CoreUtils.DeviceMgr.Model.WifiDevice ConnectedWifiDevice { get; set; }

        /// <summary>
        /// The Wi-Fi device when there is one, else the current Android device.
        /// </summary>
        internal object CurrentDevice
        {
            // The cast gives both operands of ?? a common type; a Wi-Fi device that has been set
            // wins even while a USB phone is current.
            get { return (object)ConnectedWifiDevice ?? CurrentAndroidDevice; }
        }

        /// <summary>
        /// Compares against a copy of the last drive scan without rescanning; the static overload
        /// lists the fields that must all match.
        /// </summary>
        internal bool Exists(StorageDevice storage)
        {
            return Exists(GetStorageDevices(false), storage);
        }

        /// <summary>
        /// Looks only among the supported devices from the last scan, so a phone counts only if a
        /// supported device with the same name and type was found.
        /// </summary>
        internal bool Exists(AndroidDevice android)
        {
            return Exists(GetAndroidDevices(false), android);
        }

        internal AndroidDevice TryConnectingDevice
        {
            get
            {
                return mTryConnectingDevice;
            }
        }

        internal bool TryConnecting
        {
            get
            {
                return mInTryConnecting;
            }
        }

        /// <summary>
        /// Counts every phone found, supported or not, plus the emulators added during adb pairing.
        /// </summary>
        internal int TotalDeviceCount
        {
            get
            {
                return mAndroidDevices.Count;
            }
        }

        internal int SupportDeviceCount
        {
            get
            {
                return mSupportDevices.Count;
            }
        }

        /// <summary>
        /// Set when any phone in the last phone scan is not supported; reset to false at the start
        /// of each phone scan.
        /// </summary>
        internal bool HasNotSupportDevice { get; private set; }

        #endregion

        #region Initialization

        private DeviceManagerEx()
        {
            mAndroidDevices = new Dictionary<string, AndroidDevice>();
            mStorageDevices = new Dictionary<string, StorageDevice>();
            mSupportDevices = new List<AndroidDevice>();
            mPhones = new List<AndroidPhone>();

            mAndroids2Storages = new Dictionary<string, StorageDevice>();
            mStorages2Androids = new Dictionary<string, AndroidDevice>();

            mInTryConnecting = false;
            mTryConnectingDevice = null;
            mRemovedDevice = null;
            mInsertedDevice = null;

            // The constructor scans at once, so the first GetInstance call pays for a full phone
            // and drive scan.
            ScanDevices();
        }

        #endregion

        /// <summary>
        /// Creates the single instance on first use and returns that same instance afterwards.
        /// </summary>
        internal static DeviceManagerEx GetInstance()
        {
            if (mInstance == null)
            {
                mInstance = new DeviceManagerEx();
            }

            return mInstance;
        }

        /// <summary>
        /// Two drives count as the same only when name, volume label, total size and free space all
        /// match, so a drive reports absent once its free space changes. A null list, a null target
        /// or null entries never match.
        /// </summary>
        internal static bool Exists(List<StorageDevice> storages, StorageDevice storage)
        {
            if (storages != null)
            {
                foreach (StorageDevice s in storages)
                {
                    if (s != null && storage != null
                            && s.availableFreeSpace == storage.availableFreeSpace
                            && s.name == storage.name
                            && s.totalSize == storage.totalSize
                            && s.volumeLabel == storage.volumeLabel)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Matches on name, ignoring case, and on device type, so a phone and an emulator with the
        /// same name stay distinct.
        /// </summary>
        internal static bool Exists(List<AndroidDevice> androids, AndroidDevice android)
        {
            if (androids != null)
            {
                foreach (AndroidDevice a in androids)
                {
                    if (a != null && android != null
                            && (a.name.ToLower() == android.name.ToLower())
                            && a.type == android.type)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Gives the index of the first device whose name equals the given name, ignoring case.
        /// Returns false with index -1 when there is no such device or the list is null.
        /// </summary>
        private static bool Exists(List<AndroidDevice> androids, string name, out int index)
        {
            index = -1;

            if (androids != null)
            {
                for (int i = 0; i < androids.Count; ++i)
                {
                    AndroidDevice d = androids[i];
                    if (d != null
                            && (d.name.ToLower() == name.ToLower()))
                    {
                        index = i;

                        return true;
                    }
                }
            }
            return false;
        }

        #region Scan Devices

        /// <summary>
        /// Rebuilds the drive list from ready removable drives. It clusters drives against mPhones
        /// and looks them up in mAndroidDevices, so a phone scan must run first. Any exception is
        /// logged and ends the scan, keeping the drives added so far and skipping the reset of the
        /// current drive.
        /// </summary>
        private void ScanStorageDevices()
        {
            try
            {
                mStorageDevices.Clear();

                ClearRelationships();

                bool isCurrentDeviceExisting = false;

                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    if (drive.IsReady && drive.DriveType == DriveType.Removable)
                    {
                        StorageDevice storage = new StorageDevice();
                        AndroidPhone androidPhone = null;

                        storage.name = drive.Name;

                        // This is a portable device whose name equals the drive name, if one
                        // exists. Otherwise it is a placeholder UsbStorage with the generic
                        // storage brand and the drive name as product. The placeholder is never
                        // clustered, because clustering is only tried on devices the lookup
                        // returned.
                        storage.physicalDevice = GetPhysicalDeviceByDiskName(drive.Name);
                        if (storage.physicalDevice == null)
                        {
                            storage.physicalDevice = new UsbStorage(null)
                            {
                                Brand = Properties.ResourceCommunication.DEVICE_IDENTIFY_STORAGE,
                                Product = drive.Name
                            };
                            storage.displayName = storage.physicalDevice.DisplayName;
                        }
                        else
                        {
                            // Clustering decides whether the drive belongs to one of the phones
                            // just scanned and returns that phone in androidPhone.
                            if (storage.physicalDevice is UsbStorage)
                            {
                                // Cluster when the Usb device is a composite Usb device
                                storage.clusterred = DeviceManager.GetInstance().Cluster(mPhones, storage.physicalDevice as UsbStorage, out androidPhone);
                            }

                            storage.displayName = storage.physicalDevice.DisplayName;
                        }

                        storage.volumeLabel = drive.VolumeLabel;
                        storage.totalSize = drive.TotalSize;
                        storage.availableFreeSpace = drive.AvailableFreeSpace;

                        if (!mStorageDevices.ContainsKey(storage.name))
                        {
                            mStorageDevices.Add(storage.name, storage);

                            if (storage.clusterred)
                            {
                                // The clustered phone is looked up by its DeviceInstanceId, which
                                // must equal the deviceID key the phone scan used.
                                AndroidDevice android = mAndroidDevices[androidPhone.DeviceInstanceId];

                                BuildRelationship(android, storage);

                                // A drive linked to the current phone becomes the current drive,
                                // even if a different drive was current before.
                                if (mCurrentAndroidDevice != null
                                        && mCurrentAndroidDevice.deviceID == android.deviceID)
                                {
                                    mCurrentStorageDevice = storage;

                                    isCurrentDeviceExisting = true;
                                }
                            }

                            // Otherwise the previous current drive is kept when a drive with the
                            // same name, size and label reappears. Free space is left out because
                            // it changes between scans, and the new object replaces the old one so
                            // its sizes are fresh.
                            if (mCurrentStorageDevice != null
                                && mCurrentStorageDevice.name == storage.name
                                && mCurrentStorageDevice.totalSize == storage.totalSize
                                && mCurrentStorageDevice.volumeLabel == storage.volumeLabel)
                            {
                                mCurrentStorageDevice = storage;

                                isCurrentDeviceExisting = true;
                            }

                        }
                    }
                }

                // No drive in this scan matched the current one, for example because it was
                // unplugged, so the current drive is cleared.
                if (!isCurrentDeviceExisting)
                {
                    mCurrentStorageDevice = null;
                }
            }
            catch (Exception exception)
            {
                LogEx.ERROR(LogEx.GenerateMessage(), exception.Message + exception.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the phone lists from USB, pairs them with adb devices and, during a reconnect
        /// attempt, follows the phone being reconnected. Only supported phones take part in adb
        /// pairing, so unsupported phones keep a null adbName. A current phone that no longer
        /// appears is left as it was; only a phone that reappears is swapped for its new object.
        /// </summary>
        private void ScanAndroidDevices()
        {
            /* 1. Scan out all the usb devices which with its vid and pid is in vidpids.xml. */
            List<String> devicesInfo = DeviceHelper.ListUsbDevices();

            /* 2. Keep a copy of old dictionary, use the copy to update tryconnecting device. */
            Dictionary<string, AndroidDevice> oldAndroidDevices = new Dictionary<string, AndroidDevice>(mAndroidDevices);
            ClearRelationships();
            mAndroidDevices.Clear();
            mPhones.Clear();
            mSupportDevices.Clear();

            HasNotSupportDevice = false;

            /* 3. Scan out the IUsbConnection which with the Id in step 1. */
            foreach (string deviceInfo in devicesInfo)
            {
                if (!string.IsNullOrEmpty(deviceInfo))
                {
                    Device d = null;

                    // Only entries the lower layer returns as an AndroidPhone become AndroidDevice
                    // items; the nickname is the config value keyed by the device name.
                    if (DeviceManager.GetInstance().SearchPhone(deviceInfo, out d)
                        && d is AndroidPhone)
                    {
                        if (!d.Support)
                        {
                            HasNotSupportDevice = true;
                        }

                        AndroidDevice item = new AndroidDevice
                        {
                            deviceID = deviceInfo,
                            displayName = d.DisplayName,
                            name = d.DeviceName,
                            nickName = Config.GetConfigValue(d.DeviceName),
                            adbName = null,
                            physicalDevice = d,
                            type = AdbService.DEVICE_TYPE.HANDSET,
                        };

                        if (!mAndroidDevices.ContainsKey(item.deviceID))
                        {
                            mAndroidDevices.Add(item.deviceID, item);
                        }

                        if (d is AndroidPhone)
                        {
                            mPhones.Add(d as AndroidPhone);
                        }

                        // The current phone is swapped for the new object with the same deviceID,
                        // so later code sees the new physicalDevice and the adbName set in step 5.
                        if (mCurrentAndroidDevice != null
                            && mCurrentAndroidDevice.deviceID == item.deviceID)
                        {
                            mCurrentAndroidDevice = item;
                        }

                        // Runs for each item before step 5. When it makes the item current, the
                        // item's adbName is still null and no drive is linked; the step after
                        // pairing and the later drive scan fill these in.
                        UpdateTryConnectingDeviceCaseOne(item);

                        if (d.Support)
                        {
                            mSupportDevices.Add(item);
                        }
                    }
                }
            }

            /* 4. Scan out the Adb devices. */
            List<AdbService.Device> adbDevices = AdbService.Instance.GetAvailableDevices();

            /* 5. Match IUsbConnection with Adb device and get the result. */
            List<AndroidDevice> devices = GetAndroidDevices(false);
            // devices is the live mSupportDevices list, so the adbName and state written during
            // pairing land on the same objects held in mAndroidDevices.
            if (adbDevices != null && mAndroidDevices != null)
            {
                MapDevices(ref devices, ref adbDevices);
            }

            // The device followed in step 3 gets its adbName only in step 5, so the adb work device
            // is set again from it.
            if (mInTryConnecting && mTryConnectingDevice != null && mTryConnectingDevice == mCurrentAndroidDevice)
            {
                CurrentAndroidDevice = mTryConnectingDevice;
            }

            // Runs after pairing, so the new set it compares against the pre-scan copy already
            // includes emulators.
            UpdateTryConnectingDeviceCaseTwo(ref oldAndroidDevices, ref mAndroidDevices);
        }

        /// <summary>
        /// Follows the phone being reconnected to a newly built item, first by identical deviceID
        /// and otherwise by equal, non-empty DeviceHelper.GetName results. A phone that returns
        /// under a new deviceID is therefore still tracked. Each match also makes the item current
        /// through the property setter.
        /// </summary>
        private void UpdateTryConnectingDeviceCaseOne(AndroidDevice item)
        {
            /* Update mTryConnectingDevice. */
            if (mInTryConnecting)
            {
                if (mTryConnectingDevice != null
                    && mTryConnectingDevice.deviceID == item.deviceID)
                {
                    mTryConnectingDevice = item;
                    CurrentAndroidDevice = item;
                }
                else if (mTryConnectingDevice != null
                        && item != null)
                {
                    string nameTry = DeviceHelper.GetName(mTryConnectingDevice.deviceID);
                    string nameNew = DeviceHelper.GetName(item.deviceID);
                    if (!string.IsNullOrEmpty(nameTry) && !string.IsNullOrEmpty(nameNew) && nameTry == nameNew)
                    {
                        mTryConnectingDevice = item;
                        CurrentAndroidDevice = item;
                    }
                }
            }
        }

        /// <summary>
        /// Two more ways to follow the phone being reconnected. If the phone count is unchanged and
        /// exactly one id was swapped for another with the same GetVid value as the followed phone,
        /// the new one is followed. Then, if both a removal and an insertion were recorded and all
        /// three devices share a GetVid value, the inserted one is followed; this check runs last,
        /// so it wins when both apply.
        /// </summary>
        private void UpdateTryConnectingDeviceCaseTwo(ref Dictionary<string, AndroidDevice> oldDevices, ref Dictionary<string, AndroidDevice> newDevices)
        {
            if (mInTryConnecting && mTryConnectingDevice != null)
            {
                string vidTry = DeviceHelper.GetVid(mTryConnectingDevice.deviceID);
                if (oldDevices.Count == newDevices.Count)
                {
                    AndroidDevice dNew = CompareAndroidDevices(ref oldDevices, ref newDevices);
                    if (dNew != null)
                    {
                        string vidNew = DeviceHelper.GetVid(dNew.deviceID);
                        if (!string.IsNullOrEmpty(vidTry) && !string.IsNullOrEmpty(vidNew) && vidTry == vidNew)
                        {
                            mTryConnectingDevice = dNew;
                            CurrentAndroidDevice = dNew;
                        }
                    }
                }


                // UsbRemoved and UsbInserted set these fields after their own scans, so here they
                // hold results from earlier events within the same attempt.
                if (mRemovedDevice != null && mInsertedDevice != null)
                {
                    string removedVid = DeviceHelper.GetVid(mRemovedDevice.deviceID);
                    string newVid = DeviceHelper.GetVid(mInsertedDevice.deviceID);
                    if (!string.IsNullOrEmpty(removedVid) && !string.IsNullOrEmpty(newVid) && !string.IsNullOrEmpty(vidTry) && removedVid == newVid && vidTry == newVid)
                    {
                        mTryConnectingDevice = mInsertedDevice;
                        CurrentAndroidDevice = mInsertedDevice;
                    }
                }
            }
        }

        /// <summary>
        /// Pairs USB phones with adb devices in stages; each stage receives what the previous stage
        /// left unpaired. Pairing writes adbName and state onto the AndroidDevice. Stages 3 and 4
        /// pair nothing themselves: stage 3 drops phones whose physicalDevice is not an
        /// IConnection, and stage 4 passes both lists on.
        /// </summary>
        private void MapDevices(ref List<AndroidDevice> wdmDevices, ref List<AdbService.Device> adbDevices)
        {
            /* 1. Match based on similarity. */
            List<AndroidDevice> devicesleft1 = null;
            List<AdbService.Device> adbDevicesleft1 = null;
            MapDevicesWithSimilarity(ref wdmDevices, ref adbDevices,
                out devicesleft1, out adbDevicesleft1);
            // Returning early needs both lists empty; if only adb devices remain, such as
            // emulators, the later stages still run.
            if (adbDevicesleft1.Count == 0 && devicesleft1.Count == 0)
            {
                return;
            }

            /* 2. Remove simulator from ADB List, and add them into the result list. */
            List<AndroidDevice> devicesleft2 = null;
            List<AdbService.Device> adbDevicesleft2 = null;
            MapDevicesWithSimulator(ref devicesleft1, ref adbDevicesleft1,
                out devicesleft2, out adbDevicesleft2);
            if (devicesleft2.Count == 0 && adbDevicesleft2.Count == 0)
            {
                return;
            }

            /* 3. Match with IConnection connected. */
            List<AndroidDevice> devicesleft3 = null;
            List<AdbService.Device> adbDevicesleft3 = null;
            MapDevicesWithIUsbConnection(ref devicesleft2, ref adbDevicesleft2,
                out devicesleft3, out adbDevicesleft3);
            if (devicesleft3.Count == 0 && adbDevicesleft3.Count == 0)
            {
                return;
            }

            /* 4. Match with adb device available. */
            List<AndroidDevice> devicesleft4 = null;
            List<AdbService.Device> adbDevicesleft4 = null;
            MapDevicesWithAdbInterfaceAvailble(ref devicesleft3, ref adbDevicesleft3,
                out devicesleft4, out adbDevicesleft4);
            if (adbDevicesleft4.Count == 0 && devicesleft4.Count == 0)
            {
                return;
            }

            /* 5. Decode based on the distance. */
            List<AndroidDevice> devicesleft5 = null;
            List<AdbService.Device> adbDevicesleft5 = null;

            MapDevicesWithMessyCode(ref devicesleft4, ref adbDevicesleft4,
                out devicesleft5, out adbDevicesleft5);
        }

        /// <summary>
        /// Builds a matrix of edit distances between every USB name (rows) and every adb name
        /// (columns). It then keeps taking the smallest entry below SIMILARITY_THRESHOLD, pairs
        /// those two devices and blanks out their row and column, so each side is paired at most
        /// once. Example: distances [[1,5],[4,0]] pair row 1 with column 1 first (0), then row 0
        /// with column 0 (1); with [[3,7]] nothing is paired.
        /// </summary>
        private void MapDevicesWithSimilarity(ref List<AndroidDevice> wdmDevices, ref List<AdbService.Device> adbDevices,
                        out List<AndroidDevice> leftWdmDevices, out List<AdbService.Device> leftAdbDevices)
        {
            int countWdm = wdmDevices.Count;
            int countAdb = adbDevices.Count;
            // The leftovers are copies, so removing from them leaves intact the indices used into
            // wdmDevices and adbDevices.
            leftWdmDevices = new List<AndroidDevice>(wdmDevices);
            leftAdbDevices = new List<AdbService.Device>(adbDevices);

            int[,] matchMatrix = new int[countWdm, countAdb];

            for (int i = 0; i < countWdm; ++i)
            {
                for (int j = 0; j < countAdb; ++j)
                {
                    AndroidDevice wDevice = wdmDevices[i];
                    AdbService.Device aDevice = adbDevices[j];

                    matchMatrix[i, j] = TextSimilarity.LevenshteinDistance(wDevice.name, aDevice.name);
                }
            }

            int x = 0;
            int y = 0;
            // Ends when no remaining entry is below the threshold; blanked entries hold
            // int.MaxValue and can never be picked again.
            while (MatrixMin(matchMatrix, countWdm, countAdb, out x, out y))
            {
                wdmDevices[x].adbName = adbDevices[y].name;
                wdmDevices[x].state = adbDevices[y].state;

                leftWdmDevices.Remove(wdmDevices[x]);
                leftAdbDevices.Remove(adbDevices[y]);

                MatrixDelete(matchMatrix, countWdm, countAdb, x, y);
            }
        }

        /// <summary>
        /// width is the row count (USB devices) and height the column count (adb devices). Rows are
        /// scanned in order and only strictly smaller values replace the minimum, so among equal
        /// minima the first found wins. Returns false when every entry is 3 or more.
        /// </summary>
        private bool MatrixMin(int[,] matrix, int width, int height, out int x, out int y)
        {
            int min = SIMILARITY_THRESHOLD;
            x = y = 0;

            bool find = false;
            for (int i = 0; i < width; ++i)
            {
                for (int j = 0; j < height; ++j)
                {
                    if (matrix[i, j] < min)
                    {
                        min = matrix[i, j];
                        x = i;
                        y = j;
                        find = true;
                    }
                }
            }

            return find;
        }

        /// <summary>
        /// Sets row x and column y to int.MaxValue, which MatrixMin can never take as below the
        /// threshold.
        /// </summary>
        private void MatrixDelete(int[,] matrix, int width, int height, int x, int y)
        {
            for (int i = 0; i < width; ++i)
            {
                matrix[i, y] = int.MaxValue;
            }

            for (int j = 0; j < height; ++j)
            {
                matrix[x, j] = int.MaxValue;
            }

        }

        /// <summary>
        /// Each adb entry of type EMULATOR becomes its own AndroidDevice and is taken out of the
        /// adb leftovers; the USB leftovers pass through unchanged.
        /// </summary>
        private void MapDevicesWithSimulator(ref List<AndroidDevice> wdmDevices, ref List<AdbService.Device> adbDevices,
                        out List<AndroidDevice> leftWdmDevices, out List<AdbService.Device> leftAdbDevices)
        {
            leftWdmDevices = new List<AndroidDevice>(wdmDevices);
            leftAdbDevices = new List<AdbService.Device>(adbDevices);

            for (int i = 0; i < adbDevices.Count; ++i)
            {
                AdbService.Device adb = adbDevices[i];
                if (adb.type == AdbService.DEVICE_TYPE.EMULATOR)
                {
                    AddSimulatorDevice(adb);

                    leftAdbDevices.Remove(adb);
                }
            }
        }

        /// <summary>
        /// The emulator's adb name serves as deviceID, name and adbName; its display name is the
        /// configured nickname, or the adb name when none is set. It is added to both collections
        /// only when its id is new, so a repeat within one scan is ignored.
        /// </summary>
        private void AddSimulatorDevice(AdbService.Device simulator)
        {
            if (mAndroidDevices == null)
            {
                mAndroidDevices = new Dictionary<string, AndroidDevice>();
            }

            AndroidDevice device = new AndroidDevice
            {
                name = simulator.name,
                nickName = Config.GetConfigValue(simulator.name),
                displayName = string.IsNullOrEmpty(Config.GetConfigValue(simulator.name)) ? simulator.name : Config.GetConfigValue(simulator.name),
                deviceID = simulator.name,
                type = AdbService.DEVICE_TYPE.EMULATOR,
                state = simulator.state,
                adbName = simulator.name
            };

            if (!mAndroidDevices.ContainsKey(device.deviceID))
            {
                mAndroidDevices.Add(device.deviceID, device);
                mSupportDevices.Add(device);
            }
        }

        /// <summary>
        /// Pairs nothing: it only narrows the USB leftovers to phones whose physicalDevice is an
        /// IConnection and passes the adb devices on.
        /// </summary>
        private void MapDevicesWithIUsbConnection(ref List<AndroidDevice> wdmDevices, ref List<AdbService.Device> adbDevices,
                        out List<AndroidDevice> leftWdmDevices, out List<AdbService.Device> leftAdbDevices)
        {
            leftWdmDevices = new List<AndroidDevice>(wdmDevices);
            leftAdbDevices = new List<AdbService.Device>(adbDevices);

            for (int i = 0; i < wdmDevices.Count; ++i)
            {
                AndroidDevice wDevice = wdmDevices[i];

                if (wDevice.physicalDevice == null || !(wDevice.physicalDevice is IConnection))
                {
                    leftWdmDevices.Remove(wDevice);
                }
            }

        }

        /// <summary>
        /// Passes both lists on unchanged, as copies.
        /// </summary>
        private void MapDevicesWithAdbInterfaceAvailble(ref List<AndroidDevice> wdmDevices, ref List<AdbService.Device> adbDevices,
                        out List<AndroidDevice> leftWdmDevices, out List<AdbService.Device> leftAdbDevices)
        {
            leftWdmDevices = new List<AndroidDevice>(wdmDevices);
            leftAdbDevices = new List<AdbService.Device>(adbDevices);
        }

        /// <summary>
        /// Last step for when exactly one USB phone and one adb device remain: they are paired when
        /// the edit distance equals the length of the USB name. Example: "ABC" against "xyz" needs
        /// three substitutions, so 3 == 3 and they are paired; "ABC" against "xyzw" gives 4 and is
        /// not paired.
        /// </summary>
        private void MapDevicesWithMessyCode(ref List<AndroidDevice> wdmDevices, ref List<AdbService.Device> adbDevices,
                        out List<AndroidDevice> leftWdmDevices, out List<AdbService.Device> leftAdbDevices)
        {
            leftWdmDevices = new List<AndroidDevice>(wdmDevices);
            leftAdbDevices = new List<AdbService.Device>(adbDevices);

            if (wdmDevices.Count == 1 && adbDevices.Count == 1)
            {
                AndroidDevice wDevice = wdmDevices[0];
                AdbService.Device aDevice = adbDevices[0];

                if (TextSimilarity.LevenshteinDistance(wDevice.name, aDevice.name) == wDevice.name.Length)
                {
                    wDevice.adbName = aDevice.name;
                    wDevice.state = aDevice.state;

                    leftWdmDevices.Remove(wDevice);
                    leftAdbDevices.Remove(aDevice);
                }
            }
        }

        /// <summary>
        /// Looks up the portable device entry whose Name equals the drive name, escaping
        /// backslashes and quotes for WQL; the doubled backslash in the LIKE pattern is one literal
        /// backslash to WQL. Only the first row is used, because every path leaves the loop.
        /// Returns null when there is no row or the lookup yields no device.
        /// </summary>
        private Device GetPhysicalDeviceByDiskName(string diskName)
        {
            Device device = null;

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(string.Format("SELECT DeviceID, Manufacturer, Description, Name FROM Win32_PnPEntity WHERE PNPDeviceID LIKE 'WPDBUSENUMROOT\\\\UMB%' AND Name = '{0}'", diskName.Replace("\\", "\\\\").Replace("'", "\\'")));
            foreach (ManagementObject queryObject in searcher.Get())
            {
                string deviceID = queryObject.Properties["DeviceID"].Value.ToString();
                // When the lookup fails but still returns a device, its maker, brand and product
                // come from WMI, and its alias is the WMI name with backslashes removed (E:\
                // becomes E:). When the lookup succeeds, only Alias, kept as is, and DeviceName
                // are set.
                if (!DeviceManager.GetInstance().SearchStorage(deviceID, out device))
                {
                    // storage not found, try other interface
                    if (device == null)
                    {
                        break;
                    }

                    device.Manifactor = queryObject.Properties["Manufacturer"].Value.ToString();
                    device.Brand = queryObject.Properties["Manufacturer"].Value.ToString();
                    device.Product = queryObject.Properties["Description"].Value.ToString();

                    device.Alias = queryObject.Properties["Name"].Value.ToString().Replace("\\", "");
                    device.DeviceName = diskName;
                    break;
                }

                // storage is found in vidpid.xml
                if (device == null)
                {
                    break;
                }

                device.Alias = queryObject.Properties["Name"].Value.ToString();
                device.DeviceName = diskName;
                break;
            }

            return device;
        }

        /// <summary>
        /// Detects a one-for-one swap between two equally sized snapshots. It gathers the ids
        /// present in both; when exactly one id differs, it pairs the only old entry not shared
        /// with the only new one. It returns the new entry if both GetVid values are non-null and
        /// equal. Example: old {A, B}, new {A, C}: same = {A}, and 1 == 2 - 1, so B and C are
        /// compared; no change, several changes or unequal values give null.
        /// </summary>
        private AndroidDevice CompareAndroidDevices(ref Dictionary<string, AndroidDevice> oldDevices, ref Dictionary<string, AndroidDevice> newDevices)
        {
            if (oldDevices.Count == newDevices.Count)
            {
                List<AndroidDevice> oldDevicesList = new List<AndroidDevice>(oldDevices.Values);
                List<AndroidDevice> newDevicesList = new List<AndroidDevice>(newDevices.Values);

                List<string> same = new List<string>();

                for (int oldIndex = 0; oldIndex < oldDevices.Count; oldIndex++)
                {
                    for (int newIndex = 0; newIndex < newDevices.Count; newIndex++)
                    {
                        if (oldDevicesList[oldIndex].deviceID == newDevicesList[newIndex].deviceID)
                        {
                            if (same.Contains(oldDevicesList[oldIndex].deviceID))
                            {
                                break;
                            }
                            else
                            {
                                same.Add(oldDevicesList[oldIndex].deviceID);
                                break;
                            }
                        }
                    }
                }

                if (same.Count == newDevices.Count - 1)
                {
                    AndroidDevice oldOne = null;
                    for (int i = 0; i < oldDevices.Count; ++i)
                    {
                        if(!same.Contains(oldDevicesList[i].deviceID))
                        {
                            oldOne = oldDevicesList[i];
                            break;
                        }
                    }

                    AndroidDevice newOne = null;
                    for (int i = 0; i < newDevices.Count; ++i)
                    {
                        if (!same.Contains(newDevicesList[i].deviceID))
                        {
                            newOne = newDevicesList[i];
                            break;
                        }
                    }

                    if (oldOne != null && newOne != null)
                    {
                        string oldVid = DeviceHelper.GetVid(oldOne.deviceID);
                        string newVid = DeviceHelper.GetVid(newOne.deviceID);

                        if (oldVid != null && newVid != null && oldVid == newVid)
                        {
                            return newOne;
                        }
                    }
                }
            }

            return null;
        }

        #endregion

        #region Utilities
        private void ClearRelationships()
        {
            mAndroids2Storages.Clear();
            mStorages2Androids.Clear();
        }
        #endregion

        #region Interfaces

        /// <summary>
        /// When asked, rescans under a lock on the drive dictionary, then returns a new list of the
        /// drives, so changes to that list do not reach the manager.
        /// </summary>
        internal List<StorageDevice> GetStorageDevices(bool rescan)
        {
            if (rescan)
            {
                lock (mStorageDevices)
                {
                    ScanStorageDevices();
                }
            }

            return new List<StorageDevice>(mStorageDevices.Values);
        }

        /// <summary>
        /// Unlike GetStorageDevices, returns the live supported-device list itself, not a copy; the
        /// next phone scan clears and refills that same list. Unsupported phones are never in it.
        /// </summary>
        internal List<AndroidDevice> GetAndroidDevices(bool rescan)
        {
            if (rescan)
            {
                lock (mAndroidDevices)
                {
                    ScanAndroidDevices();
                }
            }

            return mSupportDevices;
        }

        /// <summary>
        /// Null when the phone has no linked drive, including right after a phone-only rescan.
        /// </summary>
        internal StorageDevice GetStorageDevice(AndroidDevice android)
        {
            if (mAndroids2Storages.ContainsKey(android.deviceID))
            {
                return mAndroids2Storages[android.deviceID];
            }

            return null;
        }

        internal AndroidDevice GetAndroidDevice(StorageDevice storage)
        {
            if (mStorages2Androids.ContainsKey(storage.name))
            {
                return mStorages2Androids[storage.name];
            }

            return null;
        }

        /// <summary>
        /// The first link for a phone or for a drive wins; later calls with the same keys leave the
        /// existing entries in place. Null arguments are ignored.
        /// </summary>
        internal void BuildRelationship(AndroidDevice composite, StorageDevice storage)
        {
            if (composite != null && storage != null)
            {
                if (!mAndroids2Storages.ContainsKey(composite.deviceID))
                {
                    mAndroids2Storages.Add(composite.deviceID, storage);
                }

                if (!mStorages2Androids.ContainsKey(storage.name))
                {
                    mStorages2Androids.Add(storage.name, composite);
                }
            }
        }

        /// <summary>
        /// Phones are scanned before drives because drive clustering reads mPhones and
        /// mAndroidDevices from the phone scan.
        /// </summary>
        internal void ScanDevices()
        {
            lock (mAndroidDevices)
            {
                ScanAndroidDevices();
            }

            lock (mStorageDevices)
            {
                ScanStorageDevices();
            }
        }

        /// <summary>
        /// Re-reads the live sizes of the current drive by name; both values stay 0 when there is
        /// no current drive or the drive is not ready. Free space here is TotalFreeSpace, which,
        /// unlike the AvailableFreeSpace stored by the scan, ignores per-user quotas.
        /// </summary>
        internal void GetCurrentStorageDeviceSize(ref long totalSize, ref long availableFreeSize)
        {
            totalSize = 0;
            availableFreeSize = 0;

            if (mCurrentStorageDevice != null)
            {
                DriveInfo[] drives = DriveInfo.GetDrives();

                foreach (DriveInfo drive in drives)
                {
                    if (drive.IsReady
                        && drive.Name.Equals(mCurrentStorageDevice.name))
                    {
                        totalSize = drive.TotalSize;
                        availableFreeSize = drive.TotalFreeSpace;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rescans, then keeps only the pre-scan entries whose keys still exist, holding the
        /// pre-scan objects, and swaps these in as the dictionaries. mRemovedDevice ends as the
        /// last vanished phone in enumeration order, or null. Returns true if any phone or drive
        /// vanished.
        /// </summary>
        internal bool UsbRemoved()
        {
            Dictionary<string, AndroidDevice> androidDevicesOld = new Dictionary<string, AndroidDevice>(mAndroidDevices);
            Dictionary<string, StorageDevice> storageDevicesOld = new Dictionary<string, StorageDevice>(mStorageDevices);

            mRemovedDevice = null;
            ScanDevices();

            Dictionary<string, AndroidDevice> androidDevicesNow = new Dictionary<string, AndroidDevice>();
            Dictionary<string, StorageDevice> storageDevicesNow = new Dictionary<string, StorageDevice>();

            bool removeAny = false;
            foreach (KeyValuePair<string, AndroidDevice> item in androidDevicesOld)
            {
                if (mAndroidDevices.ContainsKey(item.Key) && !androidDevicesNow.ContainsKey(item.Key))
                {
                    androidDevicesNow.Add(item.Key, item.Value);
                }
                else
                {
                    mRemovedDevice = item.Value;
                    removeAny = true;
                }
            }

            foreach (KeyValuePair<string, StorageDevice> item in storageDevicesOld)
            {
                if (mStorageDevices.ContainsKey(item.Key) && !storageDevicesNow.ContainsKey(item.Key))
                {
                    storageDevicesNow.Add(item.Key, item.Value);
                }
                else
                {
                    removeAny = true;
                }

            }

            mAndroidDevices = androidDevicesNow;
            mStorageDevices = storageDevicesNow;

            LogEx.TRACE("[Connection]", mRemovedDevice == null ? "No Removed Device!" : mRemovedDevice.deviceID);

            return removeAny;
        }

        /// <summary>
        /// Insertion is checked first and removal only when nothing was inserted, so an event that
        /// both adds and removes devices reports only the insertion. Each check rescans, so this
        /// can scan twice.
        /// </summary>
        internal void UsbChanged(out bool isInserted, out bool isRemoved)
        {
            isInserted = UsbInserted();
            isRemoved = false;
            if (!isInserted)
            {
                isRemoved = UsbRemoved();
            }
        }

        /// <summary>
        /// Rescans and adds each new key to the pre-scan snapshot, which then replaces the
        /// dictionaries. Entries that have vanished stay until UsbRemoved runs, and existing keys
        /// keep their pre-scan objects. mInsertedDevice is the last new phone found, or null;
        /// returns true if any phone or drive is new.
        /// </summary>
        internal bool UsbInserted()
        {
            Dictionary<string, AndroidDevice> androidDevicesOld = new Dictionary<string, AndroidDevice>(mAndroidDevices);
            Dictionary<string, StorageDevice> storageDevicesOld = new Dictionary<string, StorageDevice>(mStorageDevices);

            mInsertedDevice = null;
            ScanDevices();

            bool isInserted = false;
            foreach (KeyValuePair<string, AndroidDevice> item in mAndroidDevices)
            {
                if (!androidDevicesOld.ContainsKey(item.Key))
                {
                    isInserted = true;
                    mInsertedDevice = item.Value;
                    androidDevicesOld.Add(item.Key, item.Value);
                }
            }

            foreach (KeyValuePair<string, StorageDevice> item in mStorageDevices)
            {
                if (!storageDevicesOld.ContainsKey(item.Key))
                {
                    isInserted = true;
                    storageDevicesOld.Add(item.Key, item.Value);
                }
            }

            mAndroidDevices = androidDevicesOld;
            mStorageDevices = storageDevicesOld;

            LogEx.TRACE("[Connection]", mInsertedDevice == null ? "No Inserted Device!" : mInsertedDevice.deviceID);

            return isInserted;
        }

        /// <summary>
        /// Starts following the current phone through reconnects; recorded insertions and removals
        /// are cleared so only events from this attempt count.
        /// </summary>
        internal void BeginTryConnecting()
        {
            mInTryConnecting = true;

            mTryConnectingDevice = mCurrentAndroidDevice;
            mRemovedDevice = null;
            mInsertedDevice = null;
        }

        /// <summary>
        /// Stops following and drops the recorded events; the current phone stays as it was set.
        /// </summary>
        internal void EndTryConnecting()
        {
            mInTryConnecting = false;

            mTryConnectingDevice = null;
            mRemovedDevice = null;
            mInsertedDevice = null;
        }

        /// <summary>
        /// Looks up any phone from the last scan by id, supported or not, emulators included;
        /// returns null for a null, empty or unknown id.
        /// </summary>
        internal AndroidDevice GetAndroidDevice(string deviceId)
        {
            if (!string.IsNullOrEmpty(deviceId) && mAndroidDevices.ContainsKey(deviceId))
            {
                return mAndroidDevices[deviceId];
            }

            return null;
        }

        #endregion
    }
}
