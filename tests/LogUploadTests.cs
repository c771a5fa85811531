/*
 * Checks user-action logging, action marks and the auto-upgrade flow against an HttpStub, which
 * writes each received record as a JSON line that Records reads back. Some tests route traffic to
 * the stub through the http_proxy variable or WebRequest.DefaultWebProxy, and they reach private
 * fields and methods by reflection. Singletons such as InstanceLog are reset by clearing their
 * static instance field, so the next GetInstance rereads the cache files left by the previous one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using DALMEVIA.PCSuit;
using DALMEVIA.PCSuit.Downloading;
using Newtonsoft.Json.Linq;
using PCSuitLibary.CloudServer;
using PCSuitLibary.UserLog;
using Xunit;

namespace PCSuit.Tests
{
    public class LogUploadTests
    {
        /// <summary>
        /// Each line of the stub's log is one JSON record with the request path and the posted
        /// record; if there is no file yet, there are no records.
        /// </summary>
        private static List<JObject> Records(HttpStub http)
        {
            string log = Path.Combine(http.Root, "logs.log");
            return File.Exists(log) ? File.ReadAllLines(log).Select(JObject.Parse).ToList() : new List<JObject>();
        }

        /// <summary>
        /// Reads a private field, static or instance; pass null as the target for a static one.
        /// </summary>
        private static T Field<T>(Type type, object target, string name)
        {
            return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(target);
        }

        [Fact]
        public void QueuedLogsReachTheServerThroughTheHelperProgram()
        {
            using (HttpStub http = new HttpStub())
            {
                // The helper program is expected next to the running program, so the built copy is
                // placed there and deleted at the end.
                string helper = Path.Combine(Application.StartupPath, "NorviTecHelper.exe");
                File.Copy(Path.Combine(TestPaths.Base, "NorviTecHelper.exe"), helper, true);
                // MONO_PATH lets the helper find its assemblies in the build folder, and
                // http_proxy sends its requests to the stub.
                Environment.SetEnvironmentVariable("MONO_PATH", TestPaths.Base);
                Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + http.Port + "/");
                string mailbox = Path.Combine(Path.GetTempPath(), "ThreadMessaging", "MailBox");
                // The mailbox folder is emptied first, so only this run's messages are in it.
                if (Directory.Exists(mailbox))
                    Array.ForEach(Directory.GetFiles(mailbox), File.Delete);
                try
                {
                    UserActionLog log = UserActionLog.GetInstance();
                    log.StartLog();
                    log.Start();
                    // The false flag queues each item instead of sending it at once; after Exit,
                    // delivery shows up only through the helper, as the wait below on the stub's
                    // records shows.
                    log.AddLog(new LogDataItem("ButtonClickLog", "{\"name\":\"backup\"}"), false);
                    log.AddLog(new DataContentItem { type = DataContentItem.DataType.App, content = "app data" }, false);
                    log.Exit();

                    // Passes once the button-click record has reached the upload path and the app
                    // content has reached the data path.
                    TestPaths.WaitFor(() => Records(http).Any(r => (string)r["path"] == "/log/upload.php" && r["record"]["logPair"].Any(i => (string)i["type"] == "ButtonClickLog"))
                                         && Records(http).Any(r => (string)r["path"] == "/log/data.php" && (string)r["record"]["content"] == "app data"));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("http_proxy", null);
                    // Any helper still running is found through its /proc command line and killed;
                    // errors from processes that have exited or cannot be read are ignored.
                    foreach (Process process in Process.GetProcesses())
                    {
                        try
                        {
                            if (File.ReadAllText("/proc/" + process.Id + "/cmdline").Contains("NorviTecHelper.exe"))
                                process.Kill();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    File.Delete(helper);
                }
            }
        }

        [Fact]
        public void UploadAtOnceAndFailuresCountedForTheNextRun()
        {
            string cache = Config.GetExternalCachePath();
            File.Delete(cache + "UnSend.log");
            File.Delete(cache + "SentFailed.log");
            // Clearing the static instance forces the next GetInstance to build a new InstanceLog.
            FieldInfo instance = typeof(InstanceLog).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static);
            instance.SetValue(null, null);
            using (HttpStub http = new HttpStub())
            {
                // Passing true sends at once, so the first record reaches the stub.
                UserActionLog.GetInstance().AddLog(new LogDataItem("CrashLog", "first"), true);
                TestPaths.WaitFor(() => Records(http).Any(r => r.ToString().Contains("first")));

                // A proxy on a free port has nothing listening, so this send fails and the failure
                // count rises to 1.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + TestPaths.FreePort() + "/");
                UserActionLog.GetInstance().AddLog(new LogDataItem("CrashLog", "second"), true);
                TestPaths.WaitFor(() => Field<int>(typeof(InstanceLog), InstanceLog.GetInstance(), "mSentFailedCount") == 1);
                // Exit saves that count to SentFailed.log, which then reads back as the text 1.
                UserActionLog.GetInstance().Exit();
                Assert.Equal("1", File.ReadAllText(cache + "SentFailed.log"));

                instance.SetValue(null, null);
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + http.Port + "/");
                // A new instance, with the stub reachable again, reports the saved count as a
                // SentFailedCountLog and then deletes the file; the failed record itself is not
                // resent.
                InstanceLog.GetInstance();
                TestPaths.WaitFor(() => !File.Exists(cache + "SentFailed.log"));
                Assert.Contains(Records(http), r => (string)r["record"]["logPair"][0]["type"] == "SentFailedCountLog");
                Assert.DoesNotContain(Records(http), r => r.ToString().Contains("second"));
            }
        }

        [Fact]
        public void ActionsAreMarkedUnlessOnTheIgnoreList()
        {
            using (HttpStub http = new HttpStub())
            {
                http.Serve("stats.example", "tj/actionfilter.txt", Encoding.ASCII.GetBytes("7,9"));
                string temp = Environment.GetEnvironmentVariable("TEMP");
                // TEMP points at a fresh folder while the ignore list is downloaded, and is
                // restored afterwards.
                Environment.SetEnvironmentVariable("TEMP", TestPaths.NewDir("temp") + "/");
                try
                {
                    ActionCounter.DownloadIgnoreList();
                    // The served list 7,9 yields two ignored ids.
                    TestPaths.WaitFor(() => Field<List<ACT>>(typeof(ActionCounter), null, "mListIgnore").Count == 2);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("TEMP", temp);
                }

                ActionCounter.Add(ACT.MUSIC_TAB_OPEN);
                // The worker takes one mark at a time; each must leave its connection free.
                foreach (ACT act in new[] { ACT.VIDEO_TAB_OPEN, ACT.CONTACT_TAB_OPEN, ACT.SMS_TAB_OPEN })
                {
                    // A null worker counts as free; otherwise this waits until the worker is idle
                    // before the next mark.
                    TestPaths.WaitFor(() => !Field<BackgroundWorker>(typeof(ActionCounter), null, "mWorkerPost")?.IsBusy ?? true);
                    ActionCounter.Add(act);
                    TestPaths.WaitFor(() => http.Requests().Any(r => r.Contains("/tj/mark.php") && r.Contains("&id=" + (int)act)));
                }
                // Id 7 is on the ignore list, so no mark request carries it.
                Assert.DoesNotContain(http.Requests(), r => r.Contains("&id=7"));
            }
        }

        [Fact]
        public void NeedUpgradeFollowsTheVersionRules()
        {
            // NeedUpgrade is private and static; its third and fourth arguments are outputs, and
            // the third returns which address to use.
            MethodInfo needUpgrade = typeof(AutoUpgrade).GetMethod("NeedUpgrade", BindingFlags.NonPublic | BindingFlags.Static);
            Func<string, string, string> check = (current, offered) =>
            {
                object[] args = { current, new BranchConfig.UpgradeInfo { version = offered, address = "full", patch = "patch" }, null, null };
                // Returns the chosen address, full or patch, or no when no upgrade is needed.
                return (bool)needUpgrade.Invoke(null, args) ? (string)args[2] : "no";
            };
            UserSettings.SetKeyValue(UserSettings.Type.AUTO_UPGRADE_IGNORE_CURRENT_VERSION, bool.FalseString);

            // A change in the first or second part asks for the full installer, a change in the
            // third or fourth asks for the patch, and an equal or older version asks for nothing.
            Assert.Equal("full", check("1.2.3.4", "2.0.0.0"));
            Assert.Equal("full", check("1.2.3.4", "1.3.0.0"));
            Assert.Equal("patch", check("1.2.3.4", "1.2.4.0"));
            Assert.Equal("patch", check("1.2.3.4", "1.2.3.5"));
            Assert.Equal("no", check("1.2.3.4", "1.2.3.4"));
            Assert.Equal("no", check("1.2.3.4", "1.2.2.9"));
            // A three-part current version falls back to the full installer.
            Assert.Equal("full", check("1.2.3", "1.2.3.1"));

            UserSettings.SetKeyValue(UserSettings.Type.AUTO_UPGRADE_IGNORE_CURRENT_VERSION, bool.TrueString);
            UserSettings.SetKeyValue(UserSettings.Type.AUTO_UPGRADE_TARGET_VERSION, "2.0.0.0");
            try
            {
                // With the ignore flag set, the target version itself is skipped, but a newer one
                // is still offered.
                Assert.Equal("no", check("1.2.3.4", "2.0.0.0"));
                Assert.Equal("full", check("1.2.3.4", "2.0.0.1"));
            }
            finally
            {
                // The flag is reset so that other tests see the default rules.
                UserSettings.SetKeyValue(UserSettings.Type.AUTO_UPGRADE_IGNORE_CURRENT_VERSION, bool.FalseString);
            }
        }

        private static List<DownloadState> Upgrade(HttpStub http, byte[] file, string md5)
        {
            http.Serve("upgrade.example", "files/setup.exe", file);
            http.Serve("upgrade.example", "update/checkEnt.php", Encoding.UTF8.GetBytes(
                "{\"version\":\"999.0.0.0\",\"address\":\"http://upgrade.example/files/setup.exe\",\"versionMD5\":\"" + md5 + "\"}"));
            // Any installer left from an earlier run is deleted, so the checks see only this
            // download.
            File.Delete(Config.GetOfflineAutoUpgradeFileName());
            string checkResult = null;
            AutoUpgrade upgrade = AutoUpgrade.GetInstance();
            // The check result arrives as a string, True when an upgrade is offered.
            upgrade.CheckUpdate(result => checkResult = result);
            TestPaths.WaitFor(() => checkResult != null);
            Assert.Equal(bool.TrueString, checkResult);
            Assert.Equal("999.0.0.0", upgrade.GetNewUpgradeVersion());

            List<DownloadState> states = new List<DownloadState>();
            upgrade.StartUpdate((s, e) => states.Add(((AutoUpgrade.UpgradeDownloadArgs)e).state));
            // Collects download states until the upgrade settles as FINISHED or ERROR.
            TestPaths.WaitFor(() => states.Contains(DownloadState.FINISHED) || states.Contains(DownloadState.ERROR));
            return states;
        }

        [Fact]
        public void UpgradeIsDownloadedAndChecked()
        {
            using (HttpStub http = new HttpStub())
            {
                byte[] file = Encoding.ASCII.GetBytes("new version of the program");
                // The MD5 is lower-case hex without dashes, the form the check answer carries.
                string md5 = BitConverter.ToString(MD5.Create().ComputeHash(file)).Replace("-", "").ToLowerInvariant();

                Assert.Equal(DownloadState.FINISHED, Upgrade(http, file, md5).Last());

                // The verified installer is kept at the offline upgrade path, and the check file
                // records the new version.
                Assert.Equal(file, File.ReadAllBytes(Config.GetOfflineAutoUpgradeFileName()));
                Assert.Contains("999.0.0.0", File.ReadAllText(Config.GetOfflineAutoUpgradeCheckFileName()));
            }
        }

        [Fact]
        public void UpgradeWithTheWrongMd5Fails()
        {
            using (HttpStub http = new HttpStub())
            {
                // A digest that does not match the served bytes ends the download in ERROR, and
                // the file is not kept.
                Assert.Equal(DownloadState.ERROR, Upgrade(http, Encoding.ASCII.GetBytes("damaged"), "00000000000000000000000000000000").Last());
                Assert.False(File.Exists(Config.GetOfflineAutoUpgradeFileName()));
            }
        }
    }
}
