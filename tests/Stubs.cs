/*
 * Test helpers that run stub programs beside the tests and point the library at them. StubProcess
 * starts a program with redirected output and blocks until it prints its ready line. HttpStub runs
 * the HTTP stub on a free port with a temporary root and sets it as the default web proxy, so
 * every later default-proxy WebRequest in the process goes to it. AdbStub copies the adb and phone
 * stubs into the application's startup folder over a fresh phone-state folder. PhoneStubs pairs
 * that with the running phone agent as one fixture shared by the phone collection. Test
 * parallelization is off because the proxy, environment variable and copied programs are
 * process-wide.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PCSuit.Tests
{
    /// <summary>
    /// Starts a stand-in program from the tests' folder and stops it by its process id.
    /// </summary>
    public abstract class StubProcess : IDisposable
    {
        /// <summary>
        /// Null until Launch runs, which Dispose checks for.
        /// </summary>
        private Process mProcess;

        protected void Launch(string exe, string args, string readyLine)
        {
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(TestPaths.Base, exe), args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
            };
            mProcess = Process.Start(info);
            string line;
            // Reads lines until one starts with readyLine. If the program exits first, ReadLine
            // returns null and the assertion below fails the test instead of waiting forever.
            while ((line = mProcess.StandardOutput.ReadLine()) != null && !line.StartsWith(readyLine))
            {
            }
            Assert.NotNull(line);
        }

        public virtual void Dispose()
        {
            try
            {
                // Kill throws InvalidOperationException if the process exits between the check and
                // the call; that is swallowed so disposal still completes.
                if (mProcess != null && !mProcess.HasExited)
                    mProcess.Kill();
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    /// <summary>
    /// The HTTP stand-in, set as the proxy every web request of the library goes through.
    /// </summary>
    public sealed class HttpStub : StubProcess
    {
        /// <summary>
        /// Each stub gets its own temporary folder and port, so files served for one test are not
        /// seen by another.
        /// </summary>
        public readonly string Root = TestPaths.NewDir("http");
        public readonly int Port = TestPaths.FreePort();

        public HttpStub() : this(0)
        {
        }

        public HttpStub(int delayMs)
        {
            Launch("StubServer.exe", "--port " + Port + " --root " + Root + " --delay-ms " + delayMs, "listening");
            // Process-wide: every later WebRequest using the default proxy is sent to the stub,
            // whatever host its url names.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port + "/");
        }

        /// <summary>
        /// Places a file the stand-in serves at http://host/path.
        /// </summary>
        public string Serve(string host, string path, byte[] content)
        {
            string file = Path.Combine(Root, "files", host, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);
            return "http://" + host + "/" + path;
        }

        public string[] Requests()
        {
            // Requests are read from requests.log in the root; while that file is absent, an empty
            // array is returned.
            string log = Path.Combine(Root, "requests.log");
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }
    }

    /// <summary>
    /// The adb stand-in where AdbService runs adb.exe (Application.StartupPath, the test host's
    /// folder), over a fresh phone-state folder.
    /// </summary>
    public sealed class AdbStub : IDisposable
    {
        public readonly string PhoneDir = TestPaths.NewDir("phone");
        private static readonly string[] Programs = { "adb.exe", "PhoneStub.exe" };

        public AdbStub()
        {
            // The variable is set before any stub program is copied or started, so the programs
            // started afterwards by this process inherit it.
            Environment.SetEnvironmentVariable("STUB_PHONE_DIR", PhoneDir);
            foreach (string program in Programs)
            {
                string from = Path.Combine(TestPaths.Base, program);
                // A program missing from the tests' folder is skipped, and a copy left in the
                // startup folder is overwritten.
                if (File.Exists(from))
                    File.Copy(from, Path.Combine(System.Windows.Forms.Application.StartupPath, program), true);
            }
        }

        /// <summary>
        /// The phone's file system as the stand-ins keep it.
        /// </summary>
        public string PhonePath(string remote)
        {
            // Leading slashes are trimmed so Path.Combine does not treat the remote path as
            // rooted. For example, /sdcard/a.txt becomes PhoneDir/fs/sdcard/a.txt.
            return Path.Combine(PhoneDir, "fs", remote.TrimStart('/'));
        }

        /// <summary>
        /// Replaces the list adb devices prints ("serial\tstate" lines).
        /// </summary>
        public void SetDevices(params string[] lines)
        {
            File.WriteAllLines(Path.Combine(PhoneDir, "devices"), lines);
        }

        public void Dispose()
        {
            // Kills the process whose id is recorded in phone.pid, ignoring ArgumentException when
            // no such process runs. The copied programs are then deleted.
            string pid = Path.Combine(PhoneDir, "phone.pid");
            if (File.Exists(pid))
            {
                try { Process.GetProcessById(int.Parse(File.ReadAllText(pid))).Kill(); } catch (ArgumentException) { }
            }
            foreach (string program in Programs)
                File.Delete(Path.Combine(System.Windows.Forms.Application.StartupPath, program));
        }
    }

    /// <summary>
    /// The adb stand-in and the phone agent stand-in over one phone-state folder, the agent
    /// listening on 127.0.0.1:10101.
    /// </summary>
    public sealed class PhoneStubs : StubProcess
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the environment variable and
        /// copied programs exist when the agent is launched.
        /// </summary>
        public readonly AdbStub Adb = new AdbStub();

        public PhoneStubs()
        {
            Launch("PhoneStub.exe", "", "listening");
        }

        public string PhonePath(string remote)
        {
            return Adb.PhonePath(remote);
        }

        public override void Dispose()
        {
            // The agent is killed before the copied programs are deleted.
            base.Dispose();
            Adb.Dispose();
        }
    }

    /// <summary>
    /// Tests in the phone collection share one PhoneStubs, created once and disposed after the last
    /// of them.
    /// </summary>
    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<PhoneStubs>
    {
    }

    public static class TestPaths
    {
        public static string Base
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string NewDir(string name)
        {
            // A GUID in N format makes each folder name unique within the shared pcsuit-tests
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "pcsuit-tests", name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port, which is read and then released
            // for a stub to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void WaitFor(Func<bool> condition, int timeoutMs = 20000)
        {
            // Polls every 20 ms until the condition holds, failing with "timed out" once the
            // deadline passes. The default 20000 ms allows roughly 1000 polls.
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
