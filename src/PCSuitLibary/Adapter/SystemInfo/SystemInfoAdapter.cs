using System;
using System.Data;
using CoreUtils.Consts.AndroidOS;
using DALMEVIA.PCSuit;
using PCSuitLibary.Cache;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Delegates;

namespace PCSuitLibary.Adapter.SystemInfo
{
    /// <summary>
    /// Asks the phone for its system info. The reply is one row: imei, model, Android version,
    /// brand, API level, card size, card free space, contacts, messages, unread messages, drafts,
    /// apps, Wi-Fi usable, mobile network usable, Wi-Fi connected. It sets the API level the
    /// adapters build their requests for, goes into CacheDeviceSystemSync (which works out the
    /// connection status from it) and to the callback; a failure gives the callback null.
    /// </summary>
    internal class SystemInfoAdapter : AdapterParent
    {
        private static SystemInfoAdapter instance = null;

        private SystemInfoCallback mCallback = null;

        private SystemInfoAdapter()
        {
        }

        public static SystemInfoAdapter GetInstance()
        {
            if (instance == null)
            {
                instance = new SystemInfoAdapter();
                AdapterWatcher.GetInstance().AddAdapterItem(instance);
            }
            return instance;
        }

        public bool GetSystemInfo(SystemInfoCallback callback)
        {
            mCallback = callback;
            int messageId = -1;
            byte[] request = CmdBuilder.BuildGetSystemInfoCmd(ref messageId);
            return messageId != -1 && SendData(request);
        }

        public override void OnDataReceived(byte[] data)
        {
            DeviceSystemInfo info = null;
            try
            {
                int messageId, type;
                DataTable table;
                TypeConvert.ByteToData(data, out messageId, out type, out table);
                if (table != null && table.Rows.Count > 0 && type != (int)AndroidDataTables.Type.Exception)
                {
                    DataRow row = table.Rows[0];
                    Func<int, string> cell = i => TypeConvert.BinaryObjectToString(row[i]);
                    info = new DeviceSystemInfo
                    {
                        imei = cell(0), modal = cell(1), osVersion = cell(2), brand = cell(3), sdSize = cell(5), sdAvailable = cell(6),
                        contactCount = int.Parse(cell(7)), smsCount = int.Parse(cell(8)), smsUnread = int.Parse(cell(9)),
                        smsDraft = int.Parse(cell(10)), appCount = int.Parse(cell(11)),
                        isWifiValid = cell(12), isMobileNetworkValid = cell(13), isWifiConnected = cell(14),
                    };
                    SetAPILevel((APILevel)int.Parse(cell(4)));
                    CacheDeviceSystemSync.GetInstance().SetDeviceSystemInfo(info);
                }
            }
            catch (Exception exp)
            {
                LogEx.ERROR("[SystemInfo]", exp.Message);
                info = null;
            }
            Notify(info);
        }

        public override void OnDataReceivedError(int messageId)
        {
            Notify(null);
        }

        public override void OnDataSent(int messageId)
        {
            // A sent request waits for its reply.
        }

        public override void OnDataSendError(int messageId)
        {
            Notify(null);
        }

        public override void Refresh()
        {
            CacheDeviceSystemSync.GetInstance().ClearCacheDeviceSystemInfo();
        }

        private void Notify(DeviceSystemInfo info)
        {
            if (mCallback != null)
            {
                mCallback(info);
            }
        }
    }
}
