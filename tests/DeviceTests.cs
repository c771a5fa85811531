/*
 * Drives the device side of the suite: scanning and hot-plug through DeviceManagerEx, and install,
 * file transfer and shell calls through the AdbService singleton. Every adb-backed test runs
 * inside an AdbStub using block, whose device list and phone directory the tests set and read
 * back. Both services are shared singletons, so each test selects its own work device rather than
 * relying on test order. The last two tests need no stub: one reads the model table from the build
 * output, the other expects the app list request to fail when no agent answers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DALMEVIA.PCSuit;
using DALMEVIA.PCSuit.DeviceConnectionLayer.Utility;
using PCSuitLibary.Adapter.Application;
using Xunit;

namespace PCSuit.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void ScanListsTheEmulatorAndMakesItTheWorkDevice()
        {
            using (new AdbStub())
            {
                // Passing true forces a fresh scan, and Single also checks that exactly one device
                // was listed; here both the id and the adb name equal the serial.
                AndroidDevice device = DeviceManagerEx.GetInstance().GetAndroidDevices(true).Single();
                Assert.Equal("emulator-5554", device.deviceID);
                Assert.Equal("emulator-5554", device.adbName);
                Assert.Equal(AdbService.DEVICE_TYPE.EMULATOR, device.type);
                Assert.Equal(AdbService.Device.STATE.ONLINE, device.state);

                // Assigning the current device is what selects the adb work device, as the next
                // asserts show; assigning null at the end clears it again.
                DeviceManagerEx.GetInstance().CurrentAndroidDevice = device;

                Assert.Equal("emulator-5554", AdbService.Instance.GetWorkDevice());
                Assert.Equal(AdbService.Device.STATE.ONLINE, AdbService.Instance.GetWrokDeviceState());
                // StartUp takes a package/activity component name and is run against the work
                // device selected above.
                Assert.True(AdbService.Instance.StartUp("com.norvitec.agent/.MainActivity"));
                DeviceManagerEx.GetInstance().CurrentAndroidDevice = null;
                Assert.Null(AdbService.Instance.GetWorkDevice());
            }
        }

        [Fact]
        public void UnplugAndPlugAreSeenByTheHotPlugCalls()
        {
            using (AdbStub adb = new AdbStub())
            {
                DeviceManagerEx manager = DeviceManagerEx.GetInstance();
                // A first scan fills the manager's list, so the later hot-plug calls have a
                // previous state to compare against.
                manager.GetAndroidDevices(true);
                bool inserted, removed;

                // With no lines the stub reports no devices, so the next hot-plug check sees a
                // removal and no insertion.
                adb.SetDevices();
                manager.UsbChanged(out inserted, out removed);
                Assert.False(inserted);
                Assert.True(removed);
                // Reading without a rescan already returns nothing, so UsbChanged updated the
                // manager's own list.
                Assert.Empty(manager.GetAndroidDevices(false));

                // Each line gives the serial and the state separated by a tab, as adb devices
                // prints them.
                adb.SetDevices("emulator-5554\tdevice");
                Assert.True(manager.UsbInserted());
                Assert.NotNull(manager.GetAndroidDevice("emulator-5554"));

                adb.SetDevices("emulator-5554\toffline");
                // A device listed as offline makes the status update report false.
                Assert.False(AdbService.Instance.UPDateDevicesStatus());
            }
        }

        [Fact]
        public void InstallCheckAndUninstallTheAgentPackage()
        {
            using (AdbStub adb = new AdbStub())
            {
                // The serial is given in upper case here, and the install calls below still
                // succeed with it.
                AdbService.Instance.SetWorkDevice("EMULATOR-5554");
                string apk = Path.Combine(TestPaths.NewDir("apk"), "com.norvitec.agent.apk");
                // The package holds 1234 zero bytes; that size is what the update checks below
                // compare against.
                File.WriteAllBytes(apk, new byte[1234]);

                // Before any install the package is reported as not installed.
                Assert.Equal(AdbService.APK_STATE.NOT_INSTALLED, AdbService.Instance.IsUpdateNeeded("com.norvitec.agent", 1234, DateTime.Now));
                Assert.Equal(AdbService.INSTALL_STATE.SUCCESS, AdbService.Instance.InstallNoOverWrite(apk));
                Assert.Equal(AdbService.INSTALL_STATE.ALREADY_EXISTS, AdbService.Instance.InstallNoOverWrite(apk));
                // The second argument is compared with the installed package: 1234 matches the
                // pushed file and reads as LATEST, 999 does not and reads as NOT_LATEST.
                Assert.Equal(AdbService.APK_STATE.LATEST, AdbService.Instance.IsUpdateNeeded("com.norvitec.agent", 1234, DateTime.Now));
                Assert.Equal(AdbService.APK_STATE.NOT_LATEST, AdbService.Instance.IsUpdateNeeded("com.norvitec.agent", 999, DateTime.Now));
                // Install, unlike InstallNoOverWrite, succeeds over the existing copy.
                Assert.True(AdbService.Instance.Install(apk));

                Assert.True(AdbService.Instance.UnInstall("com.norvitec.agent"));
                // PhonePath maps a device path into the stub's directory, so the removal can be
                // checked on disk; a second uninstall then has nothing to remove and returns
                // false.
                Assert.False(File.Exists(adb.PhonePath("/data/app/com.norvitec.agent.apk")));
                Assert.False(AdbService.Instance.UnInstall("com.norvitec.agent"));

                string empty = Path.Combine(TestPaths.NewDir("apk"), "com.broken.apk");
                File.WriteAllBytes(empty, new byte[0]);
                // A zero-length file is refused, and Error holds the fixed message asserted on the
                // next line.
                Assert.False(AdbService.Instance.Install(empty));
                Assert.Equal("不是安装包文件", AdbService.Instance.Error);
            }
        }

        [Fact]
        public void PushThenPullGivesBackTheSameBytes()
        {
            using (AdbStub adb = new AdbStub())
            {
                AdbService.Instance.SetWorkDevice("emulator-5554");
                // The space in the folder name checks that local paths reach adb in one piece.
                string dir = Path.Combine(TestPaths.NewDir("push"), "my files");
                Directory.CreateDirectory(dir);
                // 5000 bytes of the repeating pattern 0 to 255, so any shifted or dropped block
                // shows in the comparison.
                byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
                File.WriteAllBytes(Path.Combine(dir, "a.bin"), data);

                Assert.True(AdbService.Instance.Push(Path.Combine(dir, "a.bin"), "/sdcard/a.bin"));
                Assert.True(AdbService.Instance.Pull(Path.Combine(dir, "b.bin"), "/sdcard/a.bin"));

                Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "b.bin")));
                Assert.False(AdbService.Instance.Pull(Path.Combine(dir, "c.bin"), "/sdcard/none.bin"));
                Assert.Contains("system", AdbService.Instance.Shell("ls -l /sdcard/a.bin"));
                // An answer longer than a pipe holds is read while adb runs.
                string longCommand = new string('x', 70000);
                // The shell answers an unknown command with the command followed by ": not found",
                // so the whole 70000-character reply must come back.
                Assert.Contains(longCommand + ": not found", AdbService.Instance.Shell(longCommand));
                Assert.True(AdbService.Instance.RestartAdb());
            }
        }

        [Fact]
        public void TheUsbModelsLoadFromTheBuiltOutput()
        {
            // The vendor and product ids in the USB instance path are looked up in the model table
            // loaded from the build output.
            Assert.Equal("Nexus One", DeviceHelper.FindModel("USB\\VID_18D1&PID_4E12\\HT9CPP800000", "phone").Product);
        }

        [Fact]
        public void WithNoAgentListeningTheAppListReportsTheFailure()
        {
            string error = null;
            ManualResetEvent done = new ManualResetEvent(false);

            // The callback runs on another thread, so the error is handed back through the
            // variable and the event.
            ApplicationAdapter.GetInstance().SyncAppList((e, info) => { error = e; done.Set(); });

            // Twenty seconds covers the failed connection; a false WaitOne means the callback
            // never fired.
            Assert.True(done.WaitOne(20000), "no callback");
            Assert.Equal(PCSuitLibary.Properties.ResourceLibary.App_Retrieve_Failed_Retry, error);
        }
    }
}
