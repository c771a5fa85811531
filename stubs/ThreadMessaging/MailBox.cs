// Stand-in for the ThreadMessaging library's MailBox, written from its callers (UserActionLog
// writes, the NorviTecHelper program reads): a mailbox that carries serializable objects from one
// process to another. Each message is a file in a shared folder (MAILBOX_DIR, default
// <temp>/ThreadMessaging/MailBox), named by its time and a counter so that it is read in order.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace ThreadMessaging
{
    public class MailBox : IDisposable
    {
        private static MailBox mInstance;
        private static int mCounter;
        private readonly string mDir;

        private MailBox(string dir)
        {
            mDir = dir;
            Directory.CreateDirectory(mDir);
        }

        public static MailBox GetInstance()
        {
            if (mInstance == null)
            {
                string dir = Environment.GetEnvironmentVariable("MAILBOX_DIR");
                mInstance = new MailBox(string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "ThreadMessaging", "MailBox") : dir);
            }
            return mInstance;
        }

        /// <summary>
        /// Posts a message; it appears to readers whole, never half written.
        /// </summary>
        public void RunWriter(object message)
        {
            string name = DateTime.UtcNow.Ticks.ToString("D20") + "-" + Interlocked.Increment(ref mCounter).ToString("D10") + "-" + Guid.NewGuid().ToString("N");
            string temp = Path.Combine(mDir, name + ".tmp");
            using (FileStream fs = File.Create(temp))
                new BinaryFormatter().Serialize(fs, message);
            File.Move(temp, Path.Combine(mDir, name + ".msg"));
        }

        /// <summary>
        /// Takes the oldest message, waiting up to timeout milliseconds; null when none came.
        /// </summary>
        public object RunReader(int timeout)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            while (true)
            {
                string[] files = Directory.GetFiles(mDir, "*.msg");
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    try
                    {
                        object message;
                        using (FileStream fs = File.OpenRead(file))
                            message = new BinaryFormatter().Deserialize(fs);
                        File.Delete(file);
                        return message;
                    }
                    catch (IOException)
                    {
                    }
                }
                if (DateTime.Now >= end)
                    return null;
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
        }
    }
}
