/*
 * Fetches the phone's installed application list for callers, answering from a cache when it is
 * filled and otherwise asking the phone. GetAppList stores the caller's callback and moves the
 * work to a thread-pool thread: a cache hit answers at once, and a miss builds a get-apps command
 * and sends it through the base adapter. The reply comes back through the base class callback into
 * OnData. OnData parses the table, turns rows into AppItemInfo entries with icons written to disk,
 * logs counts and timing, stores the result in the cache and reports the merged cache contents.
 * Only one callback is held, so a new request replaces the target of any reply still pending.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CoreUtils.Consts;
using CoreUtils.Consts.Error;
using CoreUtils.Common;
using DALMEVIA.PCSuit;
using DALMEVIA.PCSuit.Network.ConnectionService;
using PCSuitLibary.Network.ConnectionService;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Delegates;
using System.Threading;

namespace PCSuitLibary.Adapter.Application
{
    internal class ApplicationAdapter : AdapterParent
    {

        /// <summary>
        /// determine whether it is first to query.
        /// </summary>
        private static bool isFirstQuery = true;

        /// <summary>
        /// Content query performance log.
        /// </summary>
        private PCSuitLibary.UserLog.Action.Performance.ContentPerformanceLog mPerformanceLog = null;

        /// <summary>
        /// Stopwatch Object used to calculate time duration.
        /// </summary>
        private System.Diagnostics.Stopwatch mStopwatch = null;

        /// <summary>
        /// Receives either (failure text, null) or (null, info), and serves both the cache path and
        /// the network reply path.
        /// </summary>
        private GetAppListCallback mAppListCallack = null;

        /// <summary>
        /// Service instance
        /// </summary>
        private static ApplicationAdapter instance = null;

        private System.Random mRandom = null;

        private ApplicationAdapter()
        {
            mRandom = new Random();
        }

        public static ApplicationAdapter GetInstance()
        {
            // The new instance registers with the watcher so that StopAdapterNetwork and Refresh
            // reach it.
            if (instance == null)
            {
                instance = new ApplicationAdapter();

                AdapterWatcher.GetInstance().AddAdapterItem(instance);
            }

            return instance;
        }

        ~ApplicationAdapter()
        {
            try
            {
                // Removes the static instance, which is the only ApplicationAdapter that
                // GetInstance ever creates.
                AdapterWatcher.GetInstance().RemoveAdapterItem(instance);
            }
            catch (Exception)
            {
            }
        }



        public bool GetAppList(bool isSys, GetAppListCallback callback)
        {

            // The stopwatch starts only for user-app requests; the later system-app reply hands it
            // to the performance log, so a system-only request reuses whichever stopwatch was
            // started last, or null.
            if (!isSys)
            {
                mStopwatch = new System.Diagnostics.Stopwatch();
                mStopwatch.Start();
            }

            // The callback is stored even when it is null; the method then returns false without
            // queuing any work.
            mAppListCallack = callback;
            if (callback == null)
            {
                return false;
            }

            // isSys is boxed here and unboxed in GetAppsFromPhone; returning true means the work
            // was queued, not that the list has arrived.
            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(GetAppListCache), isSys);
            return true;
        }


        private void GetAppListCache(object o)
        {
            AppManInfo appInfo = PCSuitLibary.Cache.CacheAppsSyn.GetInstance().GetAppList();
            // The cache counts as filled only when both the user and system lists are present; a
            // half-filled cache goes back to the phone.
            if (appInfo != null && appInfo.userAppList != null && appInfo.sysAppList != null)
            {
                // Invoked on the thread-pool thread, not on the caller's thread.
                this.mAppListCallack.Invoke(null, appInfo);
                return;
            }

            GetAppsFromPhone(o);
        }







        private void GetAppsFromPhone(object o)
        {
            bool isSys = (bool)o;

            try
            {
                int messageId = -1;
                // The builder sets messageId, and -1 means no command was built, so nothing is
                // sent. A failed send is only logged here; a send error the service reports later
                // goes to OnDataSendError.
                byte[] sendData = CmdBuilder.BuildGetAppsCmd(isSys, ref messageId);
                if (messageId != -1 && !SendData(sendData))
                {
                    LogEx.WARN("[APP]", " Send Command to request App Failed...");
                }
            }
            catch (Exception exp)
            {
                LogEx.WARN("[APP]", exp.Message + exp.StackTrace);
            }
        }


        /// <summary>
        /// Clearing the cache forces a round trip to the phone, and passing false starts the
        /// stopwatch.
        /// </summary>
        public bool SyncAppList(GetAppListCallback callback)
        {
            PCSuitLibary.Cache.CacheAppsSyn.GetInstance().ClearCache();
            return GetAppList(false, callback);
        }


        public override void OnDataReceived(byte[] data)
        {
            OnData(data);
        }

        public override void OnDataReceivedError(int messageId)
        {
            // Both error paths report the retry message with no info; messageId is not checked,
            // because only one request is tracked.
            NotifyGetAppList(PCSuitLibary.Properties.ResourceLibary.App_Retrieve_Failed_Retry, null);
        }

        public override void OnDataSent(int messageId)
        {
            // A sent request waits for its reply.
        }

        public override void OnDataSendError(int messageId)
        {
            NotifyGetAppList(PCSuitLibary.Properties.ResourceLibary.App_Retrieve_Failed_Retry, null);
        }


        /// <summary>
        /// Data received from DataPacket class
        /// </summary>
        /// <param name="data"> data</param>
        public void OnData(byte[] data)
        {
            try
            {
                int messageId = 0;
                int datatableType = 0;
                DataTable dataTable = null;


                // Splits the payload into the message id, the table type code and the table
                // itself.
                CoreUtils.Common.TypeConvert.ByteToData(data, out messageId, out datatableType, out dataTable);

                // An empty table counts as a failure whatever its type; this check runs first, so
                // an empty Exception table reports the generic failure.
                if (dataTable == null || dataTable.Rows.Count == 0)
                {
                    string strFailed = PCSuitLibary.Properties.ResourceLibary.App_Retrieve_Failed;

                    LogEx.WARN("[Contact]", "Trace from Model: Null Table Exception: " + strFailed);

                    NotifyGetAppList(strFailed, null);
                }
                else if (datatableType == (int)CoreUtils.Consts.AndroidDataTables.Type.Exception)
                {
                    string failed = PCSuitLibary.Properties.ResourceLibary.App_Retrieve_Failed;
                    LogEx.ERROR("[Contact]", "Trace from Model: DataTableHeaderType.Type.Exception: " + failed);
                    // Exception tables carry the error type in column 0 and the error details in
                    // column 1 of the first row.
                    LogEx.ERROR("[Contact]", "DataTable Error Type: " + TypeConvert.BinaryObjectToString(dataTable.Rows[0][0]));
                    LogEx.ERROR("[Contact]", "DataTable Error Info: " + TypeConvert.BinaryObjectToString(dataTable.Rows[0][1]));

                    NotifyGetAppList(failed, null);
                }
                else //DataTableHeaderType.Type.OK
                {
                    List<AppItemInfo> appList = null;
                    int sysAppCount = 0;
                    int usrAppCount = 0;

                    bool isSysApp = false;
                    // Only the SysApp type marks rows as system apps; any other non-exception type
                    // is treated as user apps.
                    if (datatableType == (int)CoreUtils.Consts.AndroidDataTables.Type.SysApp)
                    {
                        isSysApp = true;
                    }

                    SplitAppData(dataTable, isSysApp, out appList, out sysAppCount, out usrAppCount);

                    PCSuitLibary.Model.App.AppMarketHelper.UpdateAppsScore(ref appList);

                    PCSuitLibary.UserLog.Data.AppLog mAppList = DALMEVIA.PCSuit.UserLog.DataLogHelper.GenerateAppLog(sysAppCount, usrAppCount);
                    PCSuitLibary.UserLog.LogDataItem logData = new PCSuitLibary.UserLog.LogDataItem(mAppList.GetClassName(), Newtonsoft.Json.JsonConvert.SerializeObject(mAppList));

                    PCSuitLibary.CloudServer.UserActionLog.GetInstance().AddLog(logData, false);

                    // The list is stored by kind, and then the merged cache is read back, so the
                    // callback receives both lists, not just this reply.
                    PCSuitLibary.Cache.CacheAppsSyn.GetInstance().SetAppList(isSysApp, appList, usrAppCount, sysAppCount);
                    AppManInfo mAppInfo = PCSuitLibary.Cache.CacheAppsSyn.GetInstance().GetAppList();

                    if (isSysApp)
                    {
                        mPerformanceLog = new PCSuitLibary.UserLog.Action.Performance.ContentPerformanceLog(mStopwatch);
                        if (isFirstQuery)
                        {
                            isFirstQuery = false;
                            mPerformanceLog.first = true;
                        }
                        mPerformanceLog.type = PCSuitLibary.UserLog.Action.Performance.OpreationType.GetAppList;
                        mPerformanceLog.count = mAppInfo.sysAppCount + mAppInfo.usrAppCount;
                        mPerformanceLog.message = "sysAppCount:" + mAppInfo.sysAppCount + ", usrAppCount:" + mAppInfo.usrAppCount;

                        if (mPerformanceLog.device != "other")
                        {
                            PCSuitLibary.CloudServer.UserActionLog.GetInstance().AddLog(
                               new PCSuitLibary.UserLog.LogDataItem(mPerformanceLog.GetClassName(), Newtonsoft.Json.JsonConvert.SerializeObject(mPerformanceLog)),
                               false,
                               PCSuitLibary.CloudServer.UserActionLog.LogType.ActionLogType.Performance);
                        }

                        if (mStopwatch != null)
                        {
                            mStopwatch.Stop();
                        }
                    }

                    NotifyGetAppList(null, mAppInfo);
                }
            }
            catch (Exception exp)
            {
                // Parse errors end up here, for example int.Parse failing on the counts, and are
                // only logged; the callback is not called in that case.
                LogEx.ERROR("[APP]", exp.Message);
            }
        }

        /// <summary>
        /// Failure text wins: a non-null failInfo is sent as (text, null) even when appManInfo is
        /// also given.
        /// </summary>
        private void NotifyGetAppList(string failInfo, AppManInfo appManInfo)
        {
            if (mAppListCallack != null)
            {
                if (failInfo != null)
                {
                    mAppListCallack(failInfo, null);
                }
                else
                {
                    mAppListCallack(null, appManInfo);
                }
            }
            else
            {
                LogEx.ERROR("[APP]", "Get App's info callback is null!!!");
            }
        }

        private void SplitAppData(DataTable table, bool isSys, out List<AppItemInfo> appList, out int sysAppCount, out int usrAppCount)
        {
            appList = null;
            sysAppCount = 0;
            usrAppCount = 0;

            if (table != null && table.Rows.Count > 0 && table.Columns.Count > 0)
            {
                // Row 0 is a header with the user count in column 0 and the system count in column
                // 1; app rows start at index 1, so a three-row table yields two apps.
                usrAppCount = int.Parse(CoreUtils.Common.TypeConvert.BinaryObjectToString(table.Rows[0][0]));
                sysAppCount = int.Parse(CoreUtils.Common.TypeConvert.BinaryObjectToString(table.Rows[0][1]));

                appList = new System.Collections.Generic.List<AppItemInfo>();
                string localPath = Config.GetExternalLocalAppsPath();

                for (int i = 1; i < table.Rows.Count; i++)
                {
                    AppItemInfo item = new AppItemInfo();
                    appList.Add(item);
                    // App row columns are: 0 icon bytes, 1 label, 2 data path, 3 package, 4
                    // version name, 5 version code, 7 permissions, 8 size, 9 source path, 10
                    // last-modified time and 11 an optional signature; column 6 is not read.
                    item.labelName = CoreUtils.Common.TypeConvert.BinaryObjectToString(table.Rows[i][1]);
                    item.dataPath = CoreUtils.Common.TypeConvert.BinaryObjectToString(table.Rows[i][2]);
                    item.packageName = CoreUtils.Common.TypeConvert.BinaryObjectToString(table.Rows[i][3]);
                    item.package = item.packageName;
                    item.isSys = isSys;
                    item.versionName = CoreUtils.Common.TypeConvert.BinaryObjectToString(table.Rows[i][4]) ?? string.Empty;
                    item.versionCode = CoreUtils.Common.TypeConvert.BinaryObjectToString(table.Rows[i][5]);
                    string permissionStr = CoreUtils.Common.TypeConvert.BinaryObjectToString(table.Rows[i][7]);
                    item.perssionsList = null;
                    if (permissionStr != null)
                    {
                        // For example, "A^B" becomes ["A","B"]. Split always returns at least one
                        // element, so any non-null string gives a list (an empty string gives one
                        // empty entry); null leaves perssionsList null.
                        string[] permissionArr = permissionStr.Split('^');
                        if (permissionArr.Length > 0)
                        {
                            item.perssionsList = new List<string>();
                            foreach (string str in permissionArr)
                            {
                                item.perssionsList.Add(str);
                            }
                        }
                    }
                    item.permissionsDescription = CoreUtils.Common.ApkHelper.GetPermissionsDescription(item.perssionsList);
                    string value = TypeConvert.BinaryObjectToString(table.Rows[i][8]);
                    if (value != null)
                    {
                        // long.Parse throws on non-numeric text, which escapes to OnData's catch
                        // and abandons the whole list; a null size leaves the size fields at their
                        // defaults.
                        item.size = long.Parse(value);
                        item.sizeString = CoreUtils.Common.TypeConvert.SetBytesSizetoSizeString(item.size);
                    }
                    item.sourcePath = CoreUtils.Common.TypeConvert.BinaryObjectToString(table.Rows[i][9]);
                    // Only source paths starting with "/mnt" are marked Sdcard; all others keep
                    // the default location.
                    if (item.sourcePath != null && item.sourcePath.StartsWith("/mnt"))
                    {
                        item.installedLocation = AppItemInfo.Type.Sdcard;
                    }
                    string lastModifyStr = CoreUtils.Common.TypeConvert.BinaryObjectToString(table.Rows[i][10]);
                    long lastModifytime = 0;
                    // TryParse is used, so a malformed timestamp just leaves lastModifyTime unset.
                    if (lastModifyStr != null && long.TryParse(lastModifyStr, out lastModifytime))
                    {
                        item.lastModifyTime = CoreUtils.Common.TypeConvert.FormatDatetime(CoreUtils.Common.TypeConvert.GetStandardLocalTime(lastModifytime), true);
                    }

                    byte[] iconData = (byte[])table.Rows[i][0];

                    if (iconData != null)
                    {
                        string iconPath = localPath + "\\" + item.packageName.Replace('.', '_') + "_icon_" + mRandom.Next() + ".jpg";
                        using (System.IO.FileStream fs = new System.IO.FileStream(iconPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                        {
                            using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs))
                            {
                                bw.Write(iconData);
                            }
                        }

                        item.iconPath = "file:///" + iconPath.Replace('\\', '/');
                    }
                    else
                    {
                        item.iconPath = "";
                    }

                    // The signature column appears only when the table has more than 11 columns;
                    // its value is upper-cased.
                    if (table.Columns.Count > 11)
                    {
                        string strSignature = CoreUtils.Common.TypeConvert.BinaryObjectToString(table.Rows[i][11]);
                        item.signature = (strSignature != null ? strSignature.ToUpper() : null);
                    }
                }
            }
        }



        public override void Refresh()
        {
            // Clearing the cache makes the next GetAppList miss it and ask the phone.
            PCSuitLibary.Cache.CacheAppsSyn.GetInstance().ClearCache();
        }

        public int GetPhoneAPI()
        {
            // Returns the shared static value that SetAPILevel last derived.
            return apiValue;
        }
    }
}
