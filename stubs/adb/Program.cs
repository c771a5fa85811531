// Stand-in for adb and the phone behind it: one emulator (emulator-5554) whose state lives in a
// folder, STUB_PHONE_DIR (default: <temp>/stub-phone). The phone's file system is <dir>/fs, so an
// installed package is <dir>/fs/data/app/<package>.apk; the package name is the apk file's name.
// It answers the commands AdbService sends, in adb's own words. "shell am start" also starts the
// phone agent stand-in (PhoneStub.exe beside this program) and writes its process id to
// <dir>/phone.pid. A file <dir>/devices, when present, replaces the device list ("serial<TAB>state"
// lines), which is how a test plugs and unplugs the phone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace AdbStub
{
    public static class Program
    {
        private const string SERIAL = "emulator-5554";
        private static string mDir;

        public static int Main(string[] args)
        {
            mDir = Environment.GetEnvironmentVariable("STUB_PHONE_DIR");
            if (string.IsNullOrEmpty(mDir))
                mDir = Path.Combine(Path.GetTempPath(), "stub-phone");
            Directory.CreateDirectory(Path.Combine(mDir, "fs", "data", "app"));

            string devicesFile = Path.Combine(mDir, "devices");
            string[] devices = File.Exists(devicesFile) ? File.ReadAllLines(devicesFile) : new[] { SERIAL + "\tdevice" };
            List<string> a = new List<string>(args);
            if (a.Count >= 2 && a[0] == "-s")
            {
                if (!devices.Contains(a[1] + "\tdevice"))
                {
                    Console.WriteLine("error: device not found");
                    return 1;
                }
                a.RemoveRange(0, 2);
            }
            if (a.Count == 0)
                return 1;
            switch (a[0])
            {
                case "devices":
                    Console.WriteLine("List of devices attached");
                    foreach (string device in devices)
                        Console.WriteLine(device);
                    Console.WriteLine();
                    return 0;
                // Nothing is stopped here, unlike adb, which shuts its server down on kill-server.
                case "kill-server":
                    return 0;
                case "start-server":
                    Console.WriteLine("* daemon started successfully *");
                    return 0;
                // No port is forwarded here, unlike adb, which maps a local port to the device;
                // the agent is instead reached directly on the local port that StartPhoneAgent
                // probes.
                case "forward":
                    return 0;
                case "shell":
                    return Shell(a.Skip(1).ToList());
                case "install":
                    return Install(a.Contains("-r"), a.Last());
                case "uninstall":
                    return Uninstall(a.Last());
                case "push":
                    return Copy(a[1], Phone(a[2]), a[1]);
                case "pull":
                    return Copy(Phone(a[1]), a[2], a[1]);
            }
            Console.WriteLine("adb: unknown command " + a[0]);
            return 1;
        }

        private static string Phone(string remote)
        {
            return Path.Combine(mDir, "fs", remote.TrimStart('/'));
        }

        private static int Shell(List<string> a)
        {
            if (a.Count >= 3 && a[0] == "am" && a[1] == "start")
            {
                string component = a[a.Count - 1];
                Console.WriteLine("Starting: Intent { cmp=" + component + " }");
                StartPhoneAgent();
                return 0;
            }
            if (a.Count >= 2 && a[0] == "ls" && a[1] == "-l")
            {
                string remote = a[a.Count - 1];
                string dir = Phone(Path.GetDirectoryName(remote).Replace('\\', '/'));
                string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(remote)) : new string[0];
                if (files.Length == 0)
                    Console.WriteLine(remote + ": No such file or directory");
                foreach (string file in files)
                {
                    FileInfo info = new FileInfo(file);
                    Console.WriteLine("-rw-r--r-- system   system   {0,8} {1:yyyy-MM-dd HH:mm} {2}", info.Length, info.LastWriteTime, info.Name);
                }
                return 0;
            }
            Console.WriteLine("/system/bin/sh: " + a[0] + ": not found");
            return 0;
        }

        private static int Install(bool replace, string apk)
        {
            apk = apk.Trim('"');
            // The package name is taken from the apk's file name here, unlike adb, which reads it
            // from the manifest inside the apk.
            string package = Path.GetFileNameWithoutExtension(apk);
            string target = Phone("/data/app/" + package + ".apk");
            Console.WriteLine("\tpkg: /data/local/tmp/" + Path.GetFileName(apk));
            if (!File.Exists(apk))
                Console.WriteLine("Failure [INSTALL_FAILED_INVALID_URI]");
            else if (new FileInfo(apk).Length == 0)
                Console.WriteLine("Failure [INSTALL_PARSE_FAILED_NOT_APK]");
            else if (File.Exists(target) && !replace)
                Console.WriteLine("Failure [INSTALL_FAILED_ALREADY_EXISTS]");
            else
            {
                File.Copy(apk, target, true);
                Console.WriteLine("Success");
            }
            return 0;
        }

        private static int Uninstall(string package)
        {
            string target = Phone("/data/app/" + package + ".apk");
            if (File.Exists(target))
            {
                File.Delete(target);
                Console.WriteLine("Success");
            }
            else
                Console.WriteLine("Failure");
            return 0;
        }

        private static int Copy(string from, string to, string shown)
        {
            if (!File.Exists(from))
            {
                Console.WriteLine("failed to copy '" + shown + "': No such file or directory");
                return 1;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(to)));
            File.Copy(from, to, true);
            long length = new FileInfo(to).Length;
            // The reported time is always 0.010 s, so the KB/s figure is just the length divided
            // by ten, not a measured speed as adb gives.
            Console.WriteLine("{0} KB/s ({1} bytes in 0.010s)", length / 10, length);
            return 0;
        }

        /// <summary>
        /// Starts the agent stand-in unless one already listens on the forwarded port.
        /// </summary>
        private static void StartPhoneAgent()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PhoneStub.exe");
            if (!File.Exists(exe))
                return;
            try
            {
                using (TcpClient probe = new TcpClient("127.0.0.1", 10101))
                    return;
            }
            catch (SocketException)
            {
            }
            ProcessStartInfo info = new ProcessStartInfo(exe) { UseShellExecute = false, RedirectStandardOutput = true };
            Process agent = Process.Start(info);
            agent.StandardOutput.ReadLine();
            File.WriteAllText(Path.Combine(mDir, "phone.pid"), agent.Id.ToString());
        }
    }
}
