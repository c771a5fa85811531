// Stand-in for the agent app on the phone. It listens on 127.0.0.1:10101, where adb forward points,
// and answers the framed requests the PC side builds, from the phone state kept in STUB_PHONE_DIR
// (default <temp>/stub-phone), the folder the adb stand-in also keeps:
//   fs/          the phone's file system (an installed package is fs/data/app/<package>.apk);
//   tables/      the content-provider tables, one JSON file a URI (the image table is made from
//                the pictures under fs/sdcard when first asked for);
//   apps.json    optional details of apps (label, version, permissions, sys); every installed
//                apk is a user app even without them;
//   systeminfo.json  optional values for the system-info reply;
//   requests.log one line a request.
// A frame is a 4-byte big-endian length counting the whole frame, the payload, and the byte 0x5E.
// A payload starts with the message id and its type; a reply carries the request's message id.
// Table replies are laid out as the PC reads them: id, type, rows, columns, then every cell as a
// 4-byte length (-1 for none) and its bytes. Type -1 is an error: its row holds the error's kind
// and text.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PhoneStub
{
    public static class Program
    {
        internal static string Dir;
        internal const byte TERM_FLAG = 0x5E;

        public static int Main(string[] args)
        {
            Dir = Environment.GetEnvironmentVariable("STUB_PHONE_DIR");
            if (string.IsNullOrEmpty(Dir))
                Dir = Path.Combine(Path.GetTempPath(), "stub-phone");
            Directory.CreateDirectory(Path.Combine(Dir, "fs", "sdcard"));
            Directory.CreateDirectory(Path.Combine(Dir, "fs", "data", "app"));
            Directory.CreateDirectory(Path.Combine(Dir, "tables"));
            TcpListener listener = new TcpListener(IPAddress.Loopback, 10101);
            listener.Start();
            Console.WriteLine("listening on 10101");
            Console.Out.Flush();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                object writeLock = new object();
                try
                {
                    while (true)
                    {
                        byte[] length = ReadFully(stream, 4);
                        if (length == null)
                            return;
                        byte[] rest = ReadFully(stream, Agent.ToInt(length, 0) - 4);
                        if (rest == null || rest[rest.Length - 1] != TERM_FLAG)
                            return;
                        byte[] payload = new byte[rest.Length - 1];
                        Array.Copy(rest, payload, payload.Length);
                        byte[] reply = Agent.Answer(payload);
                        if (reply == null)
                            continue;
                        lock (writeLock)
                        {
                            byte[] frame = new byte[reply.Length + 5];
                            Array.Copy(Agent.ToBytes(frame.Length), frame, 4);
                            Array.Copy(reply, 0, frame, 4, reply.Length);
                            frame[frame.Length - 1] = TERM_FLAG;
                            stream.Write(frame, 0, frame.Length);
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static byte[] ReadFully(Stream stream, int count)
        {
            byte[] data = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(data, read, count - read);
                if (n <= 0)
                    return null;
                read += n;
            }
            return data;
        }

        internal static void Log(string line)
        {
            lock (typeof(Program))
                File.AppendAllText(Path.Combine(Dir, "requests.log"), line + "\n");
        }
    }
}
