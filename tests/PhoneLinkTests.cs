/*
 * Drives the phone link end to end against the shared PhoneStubs fixture, whose agent answers from
 * files under its phone directory. Replies collects raw DataProviderParse replies and decodes each
 * into a table. The other tests go through the ApplicationAdapter, JsonAdapter and
 * SystemInfoAdapter singletons and wait on events for their callbacks. Input files written into
 * the phone directory are removed afterwards, because the fixture and the device caches are shared
 * across the phone collection.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using CoreUtils.Common;
using DALMEVIA.PCSuit;
using DALMEVIA.PCSuit.Network.ConnectionService;
using PCSuitLibary.Adapter.Application;
using PCSuitLibary.Adapter.SystemInfo;
using PCSuitLibary.Cache;
using PCSuitLibary.DataStruct;
using Xunit;

namespace PCSuit.Tests
{
    /// <summary>
    /// A receiver that keeps the replies of a DataProviderParse connection.
    /// </summary>
    internal class Replies : ITCPReceiver
    {
        /// <summary>
        /// Auto-reset, so each reply releases exactly one Next. Only the latest reply is held, so a
        /// caller reads each reply before sending the next request.
        /// </summary>
        private readonly AutoResetEvent mArrived = new AutoResetEvent(false);
        private byte[] mLast;

        public void OnData(byte[] data)
        {
            mLast = data;
            mArrived.Set();
        }

        /// <summary>
        /// Errors are ignored; a broken connection shows up as the timeout in Next.
        /// </summary>
        public void OnError(int ErrorCode)
        {
        }

        /// <summary>
        /// Waits up to 10 seconds, then decodes the reply with TypeConvert.ByteToData; the request
        /// id is dropped and the reply type handed back through out.
        /// </summary>
        public DataTable Next(out int type)
        {
            Assert.True(mArrived.WaitOne(10000), "no reply");
            int id;
            DataTable table;
            TypeConvert.ByteToData(mLast, out id, out type, out table);
            return table;
        }
    }

    /// <summary>
    /// xUnit runs tests of one collection one at a time and hands them the same PhoneStubs instance
    /// through the constructor.
    /// </summary>
    [Collection("phone")]
    public class PhoneLinkTests
    {
        private readonly PhoneStubs mPhone;

        public PhoneLinkTests(PhoneStubs phone)
        {
            mPhone = phone;
        }

        /// <summary>
        /// SyncAppList always runs first. For the system list, GetAppList(true) follows on the same
        /// event, reset in between, and its result replaces the first. Each step waits up to 20
        /// seconds and fails on an error string.
        /// </summary>
        private static AppManInfo GetApps(bool isSys)
        {
            AppManInfo result = null;
            string error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            ApplicationAdapter.GetInstance().SyncAppList((e, info) => { error = e; result = info; done.Set(); });
            Assert.True(done.WaitOne(20000), "no app list");
            Assert.Null(error);
            if (isSys)
            {
                done.Reset();
                ApplicationAdapter.GetInstance().GetAppList(true, (e, info) => { error = e; result = info; done.Set(); });
                Assert.True(done.WaitOne(20000), "no system app list");
            }
            return result;
        }

        [Fact]
        public void AppListsComeFromTheAgent()
        {
            // Two apks exist but apps.json lists only chat among user apps, beside three system
            // apps; the user count of 2 shows the notes apk still counts.
            File.WriteAllText(mPhone.PhonePath("/data/app/com.example.chat.apk"), "apk");
            File.WriteAllText(mPhone.PhonePath("/data/app/com.example.notes.apk"), "apk");
            File.WriteAllText(Path.Combine(mPhone.Adb.PhoneDir, "apps.json"),
                "[{\"package\":\"com.example.chat\",\"label\":\"Chat\",\"permissions\":[\"android.permission.INTERNET\",\"x.Y\"]}," +
                "{\"package\":\"com.android.phone\",\"label\":\"Phone\",\"sys\":true}," +
                "{\"package\":\"com.android.settings\",\"sys\":true},{\"package\":\"com.android.camera\",\"sys\":true}]");

            AppManInfo user = GetApps(false);

            Assert.Equal(2, user.usrAppCount);
            Assert.Equal(3, user.sysAppCount);
            AppItemInfo chat = user.userAppList.Single(a => a.labelName == "Chat");
            Assert.Equal("Chat", chat.labelName);
            // Size 3 is the byte length of the "apk" file text.
            Assert.Equal(3, chat.size);
            // A known permission gets its description text, while an unknown one such as x.Y keeps
            // its raw name.
            Assert.Equal(new[] { "访问网络", "x.Y" }, chat.permissionsDescription.Select(p => p.description));
            Assert.True(File.Exists(new Uri(chat.iconPath).LocalPath));
            // The synced list is the very object held in CacheAppsSyn.
            Assert.Same(user, CacheAppsSyn.GetInstance().GetAppList());

            AppManInfo all = GetApps(true);
            Assert.Equal(2, all.usrAppCount);
            Assert.Equal(3, all.sysAppCount);
            Assert.True(all.sysAppList.Single(a => a.labelName == "Phone").isSys);
            File.Delete(mPhone.PhonePath("/data/app/com.example.notes.apk"));
        }

        [Fact]
        public void RequestsThatShareAnIdGetTheirOwnReplies()
        {
            ManualResetEvent holding = new ManualResetEvent(false), release = new ManualResetEvent(false);
            string[] replies = new string[2];
            CountdownEvent done = new CountdownEvent(2);
            // Each JsonAdapter counts its ids from 1. The first reply holds the link's receiving
            // thread, so the replies to the next two requests arrive while both wait.
            Assert.True(new JsonAdapter().ExecuteJsonCmd("ping", "{}", (c, e, text) => { holding.Set(); release.WaitOne(10000); }));
            Assert.True(holding.WaitOne(10000));
            for (int i = 0; i < 2; i++)
            {
                int n = i;
                Assert.True(new JsonAdapter().ExecuteJsonCmd("ping", "{\"n\":" + n + "}", (c, e, text) => { replies[n] = text; done.Signal(); }));
            }
            // Released only after both requests are sent, so their replies queue behind the held
            // one.
            release.Set();

            Assert.True(done.Wait(10000), "a reply was lost");
            // The agent echoes each request, so each callback must hold the n it sent even though
            // the requests share an id.
            Assert.Equal(new[] { "{\"cmd\":0,\"request\":{\"n\":0}}", "{\"cmd\":0,\"request\":{\"n\":1}}" }, replies);
        }

        [Fact]
        public void AnExceptionReplyReachesTheCallerAsAFailure()
        {
            // Unparseable apps.json makes the agent answer with an exception, which SyncAppList
            // passes on as its error text.
            File.WriteAllText(Path.Combine(mPhone.Adb.PhoneDir, "apps.json"), "not json");
            string error = null;
            ManualResetEvent done = new ManualResetEvent(false);

            ApplicationAdapter.GetInstance().SyncAppList((e, info) => { error = e; done.Set(); });

            Assert.True(done.WaitOne(20000));
            Assert.Equal("软件信息获取失败！", error);
            File.Delete(Path.Combine(mPhone.Adb.PhoneDir, "apps.json"));
        }

        [Fact]
        public void QueryUpdateQueryShowsTheChange()
        {
            Replies replies = new Replies();
            DataProviderParse provider = new DataProviderParse(replies);
            // One id variable is threaded by ref through every request builder below, and each
            // reply is read before the next request goes out.
            int id = 0, type;
            const string uri = "content://com.android.contacts/data";
            provider.SendData(provider.Insert(uri, new[] { "mimetype", "data1" }, new[] { "vnd.android.cursor.item/name", "Ann" }, new[] { "string", "string" }, ref id));
            // The insert reply's first cell holds the new row id, used for the update, the id
            // query and the delete.
            string newId = TypeConvert.BinaryObjectToString(replies.Next(out type).Rows[0][0]);

            provider.SendData(provider.Query(uri, new[] { "_id", "data1" }, "mimetype = ?", new[] { "vnd.android.cursor.item/name" }, null, new[] { "string", "string" }, ref id));
            DataTable before = replies.Next(out type);
            provider.SendData(provider.Update(uri + "/" + newId, new[] { "data1" }, new[] { "Ann Lee" }, null, null, new[] { "string" }, ref id, false));
            replies.Next(out type);
            provider.SendData(provider.Query(uri, new[] { "_id", "data1" }, "_id = ?", new[] { newId }, null, new[] { "string", "string" }, ref id, 0, 10));
            DataTable after = replies.Next(out type);
            provider.SendData(provider.Delete(uri, "_id = ?", new[] { newId }, ref id));
            string deleted = TypeConvert.BinaryObjectToString(replies.Next(out type).Rows[0][0]);
            provider.StopConnection();

            Assert.Contains(before.Rows.Cast<DataRow>(), r => TypeConvert.BinaryObjectToString(r[1]) == "Ann");
            Assert.Equal("Ann Lee", TypeConvert.BinaryObjectToString(after.Rows[0][1]));
            Assert.Equal("1", deleted);
        }

        [Fact]
        public void AgentCommandsAreAnswered()
        {
            Replies replies = new Replies();
            DataProviderParse provider = new DataProviderParse(replies);
            int id = 0, type;
            File.WriteAllText(mPhone.PhonePath("/sdcard/new.apk"), "apk");

            // The SMS reply carries the number in its second column.
            provider.SendData(provider.SMSSend("10086", "hello", DateTime.Now, ref id));
            Assert.Equal("10086", TypeConvert.BinaryObjectToString(replies.Next(out type).Rows[0][1]));
            provider.SendData(provider.SendApkInstallCommand("/sdcard/new.apk", ref id));
            Assert.Equal("Success", TypeConvert.BinaryObjectToString(replies.Next(out type).Rows[0][0]));
            // An installed apk appears in /data/app of the phone directory, and is then
            // uninstalled by the name new.
            Assert.True(File.Exists(mPhone.PhonePath("/data/app/new.apk")));
            provider.SendData(provider.SendApkUnInstallCommand("new", ref id));
            Assert.Equal("Success", TypeConvert.BinaryObjectToString(replies.Next(out type).Rows[0][0]));
            // An invalid selection still yields a reply, with type -1.
            provider.SendData(provider.Query("content://sms", null, "broken selection", null, null, null, ref id));
            replies.Next(out type);
            Assert.Equal(-1, type);
            provider.StopConnection();
        }

        [Fact]
        public void SystemInfoSetsTheStatus()
        {
            // The devices and system cache are cleared so the single emulator becomes current from
            // a clean state.
            DeviceManagerEx devices = DeviceManagerEx.GetInstance();
            devices.CurrentAndroidDevice = null;
            devices.CurrentStorageDevice = null;
            CacheDeviceSystemSync.GetInstance().ClearCacheDeviceSystemInfo();
            devices.CurrentAndroidDevice = devices.GetAndroidDevices(true).Single();
            DeviceSystemInfo received = null;
            ManualResetEvent done = new ManualResetEvent(false);
            int changes = 0;
            // Counts status-change notifications: one is expected after connecting and a second
            // after disconnecting.
            CacheMultiDeviceStatus.GetInstance().AddContentsChangedCallbackEvent(e => changes++);

            Assert.True(SystemInfoAdapter.GetInstance().GetSystemInfo(info => { received = info; done.Set(); }));

            Assert.True(done.WaitOne(10000));
            Assert.Equal("355066000000000", received.imei);
            Assert.Equal(DeviceConnectionStatus.ONLINE, CacheDeviceSystemSync.GetInstance().GetDeviceStatus());
            Assert.Equal(CoreUtils.Consts.AndroidOS.APILevel.Level_4_0, AdapterParent.GetApiLevel());
            Assert.Equal(1, changes);

            devices.CurrentAndroidDevice = null;
            // Dropping the device, signalling a USB change and clearing the cache takes the status
            // back to NONE.
            CacheMultiDeviceStatus.GetInstance().USBDevicesChangedCallback();
            CacheDeviceSystemSync.GetInstance().ClearCacheDeviceSystemInfo();
            Assert.Equal(DeviceConnectionStatus.NONE, CacheDeviceSystemSync.GetInstance().GetDeviceStatus());
            Assert.Equal(2, changes);

            // Stopping the adapter network resets the reported API level to Level_1.
            AdapterWatcher.GetInstance().StopAdapterNetwork();
            Assert.Equal(CoreUtils.Consts.AndroidOS.APILevel.Level_1, AdapterParent.GetApiLevel());
        }
    }
}
