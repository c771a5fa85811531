/*
 * Answers a request payload whose first two big-endian ints are its id and its type. Types 100,
 * 0x65 and 0x66 are handled on the raw bytes: a gzipped JSON echo, and chunked file push and pull
 * through FilePacket. Every other type is read field by field by Reader from offset 16. Those
 * replies are built by Table as a header of id, reply type, row count and column count, then
 * length-prefixed cells, with -1 marking a null. Content requests go through Tables, and file
 * requests go through Phone, which maps a phone path into the fs folder under Program.Dir. Any
 * exception thrown while answering becomes a reply of type -1 that holds the exception's type name
 * and message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace PhoneStub
{
    /// <summary>
    /// Reads a request and makes its reply.
    /// </summary>
    internal static class Agent
    {
        private const int TYPE_GENERAL = 0;
        private const int TYPE_SYSAPP = 2;
        private const int TYPE_EXCEPTION = -1;
        private const int CHUNK = 0x80000;

        // A 1x1 PNG, the icon of every app.
        private static readonly byte[] Icon = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

        internal static int ToInt(byte[] data, int index)
        {
            return (data[index] << 24) | (data[index + 1] << 16) | (data[index + 2] << 8) | data[index + 3];
        }

        internal static byte[] ToBytes(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        internal static byte[] Answer(byte[] payload)
        {
            int id = ToInt(payload, 0);
            int type = ToInt(payload, 4);
            Program.Log("request " + id + " type " + type);
            try
            {
                switch (type)
                {
                    case 100: return Json(payload);
                    case 0x65: return Push(payload);
                    case 0x66: return Pull(payload);
                }
                Reader r = new Reader(payload);
                switch (type)
                {
                    case 0: return Table(id, TYPE_GENERAL, new[] { "ok" });
                    case 2: return Query(id, r, -1, -1);
                    case 9: return QueryPart(id, r);
                    case 3: return Delete(id, r);
                    case 4: return Insert(id, r);
                    case 5: return Update(id, r);
                    case 10: return SendSms(id, null, r.String(), r.String(), r.String());
                    case 12: return SendSms(id, r.String(), r.String(), r.String(), r.String());
                    case 20: return Apps(id, r.String() == "1");
                    case 80: return Table(id, TYPE_GENERAL, new[] { SetPhoto(r.String(), r.Binary()) });
                    case 400: return Table(id, TYPE_GENERAL, new[] { File.Exists(Phone(r.String())) ? "1" : "0" });
                    case 401: return Thumbnails(id, r, "videos");
                    case 601: return Thumbnails(id, r, "images");
                    case 602: return Wallpaper(id, r.String());
                    case 701: return EBooks(id, r);
                    case 702: return Table(id, TYPE_GENERAL, new[] { Move(r.String(), r.String()) });
                    case 703: return DeleteFiles(id, r);
                    case 801: return Table(id, TYPE_GENERAL, new[] { InstallApk(r.String()) });
                    case 802: return Table(id, TYPE_GENERAL, new[] { Remove(Phone("/data/app/" + r.String() + ".apk")) ? "Success" : "Failure" });
                    case 901: return Table(id, TYPE_GENERAL, new[] { "2121" });
                    case 902: return Table(id, TYPE_GENERAL, new[] { "stopped" });
                    case 10000: return SystemInfo(id);
                    case 100000: return Table(id, TYPE_GENERAL, new[] { "stopped" });
                }
                return Error(id, "UnsupportedOperation", "unknown request type " + type);
            }
            catch (Exception e)
            {
                return Error(id, e.GetType().Name, e.Message);
            }
        }

        internal static string Phone(string path)
        {
            return Path.Combine(Program.Dir, "fs", (path ?? "").TrimStart('/'));
        }

        private static byte[] Error(int id, string kind, string text)
        {
            return Table(id, TYPE_EXCEPTION, new[] { kind, text });
        }

        /// <summary>
        /// A reply of rows of cells; a cell is text, bytes or null.
        /// </summary>
        internal static byte[] Table(int id, int type, params object[][] rows)
        {
            MemoryStream ms = new MemoryStream();
            int cols = rows.Length == 0 ? 0 : rows[0].Length;
            foreach (int v in new[] { id, type, rows.Length, cols })
                ms.Write(ToBytes(v), 0, 4);
            foreach (object[] row in rows)
            {
                foreach (object cell in row)
                {
                    byte[] bytes = cell == null ? null : cell as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(cell));
                    ms.Write(ToBytes(bytes == null ? -1 : bytes.Length), 0, 4);
                    if (bytes != null)
                        ms.Write(bytes, 0, bytes.Length);
                }
            }
            return ms.ToArray();
        }

        private static byte[] Query(int id, Reader r, int start, int length)
        {
            string uri = r.String();
            string[] projection = r.SubTable();
            string selection = r.String();
            string[] args = r.SubTable();
            string order = r.String();
            r.SubTable();
            if (start < 0 && r.Remaining)
            {
                start = int.Parse(r.String());
                length = int.Parse(r.String());
            }
            Tables.Table table = Tables.Open(uri);
            List<Dictionary<string, string>> rows = table.Select(uri, selection, args);
            if (!string.IsNullOrEmpty(order))
                rows = rows.OrderBy(row => row.ContainsKey(order.Split(' ')[0]) ? row[order.Split(' ')[0]] : "").ToList();
            if (start >= 0)
                rows = rows.Skip(start).Take(length).ToList();
            if (projection == null)
                projection = table.Columns();
            return Table(id, TYPE_GENERAL, rows.Select(row => projection.Select(c => (object)(row.ContainsKey(c) ? row[c] : null)).ToArray()).ToArray());
        }

        private static byte[] QueryPart(int id, Reader r)
        {
            return Query(id, r, -1, -1);
        }

        private static byte[] Delete(int id, Reader r)
        {
            string uri = r.String();
            int count = Tables.Open(uri).Delete(uri, r.String(), r.SubTable());
            return Table(id, TYPE_GENERAL, new object[] { count.ToString() });
        }

        private static byte[] Insert(int id, Reader r)
        {
            string uri = r.String();
            Dictionary<string, string> values = r.Values();
            return Table(id, TYPE_GENERAL, new object[] { Tables.Open(uri).Insert(values) });
        }

        private static byte[] Update(int id, Reader r)
        {
            string uri = r.String();
            Dictionary<string, string> values = r.Values();
            int count = Tables.Open(uri).Update(uri, values, r.String(), r.SubTable());
            return Table(id, TYPE_GENERAL, new object[] { count.ToString() });
        }

        private static byte[] SendSms(int id, string resendId, string address, string body, string time)
        {
            Dictionary<string, string> sms = new Dictionary<string, string>
            {
                { "address", address }, { "body", body }, { "date", time }, { "type", "2" }, { "read", "1" },
            };
            Tables.Table table = Tables.Open("content://sms");
            string newId = resendId != null && table.Update("content://sms/" + resendId, sms, null, null) > 0 ? resendId : table.Insert(sms);
            return Table(id, TYPE_GENERAL, new object[] { newId, address, body, time });
        }

        /// <summary>
        /// Row 0 holds the user and system app counts; each other row is one app: icon, label,
        /// data folder, package, version name, version code, uid, permissions ('^' between them),
        /// size, apk path, last modified (ms since 1970), signature.
        /// </summary>
        private static byte[] Apps(int id, bool sys)
        {
            List<App> apps = App.All();
            List<object[]> rows = new List<object[]>();
            rows.Add(new object[] { apps.Count(a => !a.sys).ToString(), apps.Count(a => a.sys).ToString(), null, null, null, null, null, null, null, null, null, null });
            foreach (App a in apps.Where(a => a.sys == sys))
            {
                rows.Add(new object[]
                {
                    Icon, a.label ?? a.package, "/data/data/" + a.package, a.package, a.versionName ?? "1.0", a.versionCode ?? "1", "10001",
                    a.permissions == null ? null : string.Join("^", a.permissions), a.size.ToString(), a.apk,
                    a.modified.ToString(), a.signature ?? "3082a1b2",
                });
            }
            return Table(id, sys ? TYPE_SYSAPP : TYPE_GENERAL, rows.ToArray());
        }

        /// <summary>
        /// One row: imei, model, Android version, brand, API level, card size, card free space,
        /// contacts, messages, unread messages, drafts, apps, Wi-Fi usable, mobile network usable,
        /// Wi-Fi connected.
        /// </summary>
        private static byte[] SystemInfo(int id)
        {
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { "imei", "355066000000000" }, { "modal", "Android SDK built for x86" }, { "osVersion", "4.0.2" },
                { "brand", "generic" }, { "sdkVersion", "14" }, { "sdSize", "1073741824" }, { "sdAvailable", "536870912" },
                { "isWifiValid", "true" }, { "isMobileNetworkValid", "false" }, { "isWifiConnected", "true" },
            };
            string file = Path.Combine(Program.Dir, "systeminfo.json");
            if (File.Exists(file))
            {
                foreach (KeyValuePair<string, string> pair in JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)))
                    values[pair.Key] = pair.Value;
            }
            List<Dictionary<string, string>> sms = Tables.Open("content://sms").Select("content://sms", null, null);
            return Table(id, TYPE_GENERAL, new object[]
            {
                values["imei"], values["modal"], values["osVersion"], values["brand"], values["sdkVersion"], values["sdSize"], values["sdAvailable"],
                Tables.Open("content://com.android.contacts/raw_contacts").Select("content://com.android.contacts/raw_contacts", null, null).Count.ToString(),
                sms.Count.ToString(), sms.Count(m => m.ContainsKey("read") && m["read"] == "0").ToString(),
                sms.Count(m => m.ContainsKey("type") && m["type"] == "3").ToString(), App.All().Count(a => !a.sys).ToString(),
                values["isWifiValid"], values["isMobileNetworkValid"], values["isWifiConnected"],
            });
        }

        /// <summary>
        /// Rows of id and the picture's bytes, for the (id, path) pairs asked for.
        /// </summary>
        private static byte[] Thumbnails(int id, Reader r, string table)
        {
            List<object[]> rows = new List<object[]>();
            while (r.Remaining)
            {
                string itemId = r.String();
                string path = table == "images" ? r.String() : null;
                if (itemId == null)
                    continue;
                if (path == null)
                {
                    Dictionary<string, string> row = Tables.Open("content://media/external/" + table + "/media").Select("content://media/external/" + table + "/media/" + itemId, null, null).FirstOrDefault();
                    path = row == null ? null : row["_data"];
                }
                rows.Add(new object[] { itemId, path != null && File.Exists(Phone(path)) ? File.ReadAllBytes(Phone(path)) : null });
            }
            return Table(id, TYPE_GENERAL, rows.ToArray());
        }

        private static byte[] Wallpaper(int id, string path)
        {
            if (!File.Exists(Phone(path)))
                return Table(id, TYPE_GENERAL, new object[] { null });
            File.WriteAllText(Path.Combine(Program.Dir, "wallpaper.txt"), path);
            return Table(id, TYPE_GENERAL, new object[] { path });
        }

        /// <summary>
        /// Rows of path, name, size and last-modified time of the files with the extensions.
        /// </summary>
        private static byte[] EBooks(int id, Reader r)
        {
            string[] folders = r.SubTable() ?? new string[0];
            string[] extensions = r.SubTable() ?? new string[0];
            List<object[]> rows = new List<object[]>();
            foreach (string folder in folders)
            {
                string dir = Phone(folder);
                if (!Directory.Exists(dir))
                    continue;
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    if (!extensions.Any(e => file.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
                        continue;
                    FileInfo info = new FileInfo(file);
                    rows.Add(new object[] { "/" + file.Substring(Phone("").Length).Replace('\\', '/'), info.Name, info.Length.ToString(), Millis(info.LastWriteTimeUtc).ToString() });
                }
            }
            return Table(id, TYPE_GENERAL, rows.ToArray());
        }

        private static string Move(string from, string to)
        {
            File.Move(Phone(from), Phone(to));
            return to;
        }

        private static byte[] DeleteFiles(int id, Reader r)
        {
            int count = 0;
            while (r.Remaining)
                count += Remove(Phone(r.String())) ? 1 : 0;
            return Table(id, TYPE_GENERAL, new object[] { count.ToString() });
        }

        private static bool Remove(string file)
        {
            if (!File.Exists(file))
                return false;
            File.Delete(file);
            return true;
        }

        private static string InstallApk(string path)
        {
            if (!File.Exists(Phone(path)))
                return "Failure [INSTALL_FAILED_INVALID_URI]";
            File.Copy(Phone(path), Phone("/data/app/" + Path.GetFileName(path)), true);
            return "Success";
        }

        private static string SetPhoto(string personId, byte[] photo)
        {
            string file = Phone("/data/photos/" + personId + ".jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, photo ?? new byte[0]);
            return personId;
        }

        internal static long Millis(DateTime utc)
        {
            return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        /// <summary>
        /// A JSON command (id, 100, command, error code, UTF-8 text) is answered with the same
        /// layout and the text gzipped: {"cmd": command, "request": the text sent}.
        /// </summary>
        private static byte[] Json(byte[] payload)
        {
            int cmd = ToInt(payload, 8);
            string request = Encoding.UTF8.GetString(payload, 16, payload.Length - 16);
            byte[] text = Encoding.UTF8.GetBytes("{\"cmd\":" + cmd + ",\"request\":" + request + "}");
            MemoryStream ms = new MemoryStream();
            ms.Write(payload, 0, 16);
            using (GZipStream gzip = new GZipStream(ms, CompressionMode.Compress, true))
                gzip.Write(text, 0, text.Length);
            return ms.ToArray();
        }

        /// <summary>
        /// Push packet: id, 0x65, total, offset, name, data. The data is written at the offset (no
        /// further than total) and the reply tells the next offset, total when the file is whole.
        /// </summary>
        private static byte[] Push(byte[] payload)
        {
            FilePacket p = FilePacket.Parse(payload);
            string file = Phone(p.Name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (FileStream fs = new FileStream(file, p.Current == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
            {
                fs.Seek(p.Current, SeekOrigin.Begin);
                int count = Math.Max(0, Math.Min(p.Data.Length, p.Total - p.Current));
                fs.Write(p.Data, 0, count);
                return FilePacket.Build(p.Id, 0x65, p.Total, p.Current + count, p.Name, new byte[0]);
            }
        }

        /// <summary>
        /// Pull packet: id, 0x66, total, offset, name. The reply carries the file's size and the
        /// chunk at the offset; a missing file has size -1.
        /// </summary>
        private static byte[] Pull(byte[] payload)
        {
            FilePacket p = FilePacket.Parse(payload);
            string file = Phone(p.Name);
            if (!File.Exists(file))
                return FilePacket.Build(p.Id, 0x66, -1, 0, p.Name, new byte[0]);
            using (FileStream fs = File.OpenRead(file))
            {
                fs.Seek(p.Current, SeekOrigin.Begin);
                byte[] chunk = new byte[Math.Max(0, Math.Min(CHUNK, fs.Length - p.Current))];
                fs.Read(chunk, 0, chunk.Length);
                return FilePacket.Build(p.Id, 0x66, (int)fs.Length, p.Current, p.Name, chunk);
            }
        }
    }

    internal class FilePacket
    {
        public int Id, Total, Current;
        public string Name;
        public byte[] Data;

        public static FilePacket Parse(byte[] payload)
        {
            FilePacket p = new FilePacket { Id = Agent.ToInt(payload, 0), Total = Agent.ToInt(payload, 8), Current = Agent.ToInt(payload, 12) };
            int nameLength = Agent.ToInt(payload, 16);
            p.Name = Encoding.UTF8.GetString(payload, 20, nameLength);
            int dataLength = Agent.ToInt(payload, 20 + nameLength);
            p.Data = new byte[dataLength];
            Array.Copy(payload, 24 + nameLength, p.Data, 0, dataLength);
            return p;
        }

        public static byte[] Build(int id, int type, int total, int current, string name, byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            byte[] nameBytes = Encoding.UTF8.GetBytes(name);
            foreach (int v in new[] { id, type, total, current, nameBytes.Length })
                ms.Write(Agent.ToBytes(v), 0, 4);
            ms.Write(nameBytes, 0, nameBytes.Length);
            ms.Write(Agent.ToBytes(data.Length), 0, 4);
            ms.Write(data, 0, data.Length);
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Reads the fields of a request after its header: strings and byte blocks with a length
    /// before them, and sub-tables (a header of type, rows and columns, then the cells).
    /// </summary>
    internal class Reader
    {
        private readonly byte[] mData;
        private int mPos = 16;

        public Reader(byte[] data)
        {
            mData = data;
        }

        public bool Remaining
        {
            get { return mPos + 4 <= mData.Length; }
        }

        public byte[] Binary()
        {
            int length = Agent.ToInt(mData, mPos);
            mPos += 4;
            if (length < 0)
                return null;
            byte[] value = new byte[length];
            Array.Copy(mData, mPos, value, 0, length);
            mPos += length;
            return value;
        }

        public string String()
        {
            byte[] value = Binary();
            return value == null ? null : Encoding.UTF8.GetString(value);
        }

        /// <summary>
        /// A sub-table's cells as text, row by row; null when none was sent.
        /// </summary>
        public string[] SubTable()
        {
            byte[] table = Binary();
            if (table == null)
                return null;
            int rows = Agent.ToInt(table, 4), cols = Agent.ToInt(table, 8);
            Reader cells = new Reader(table) { mPos = 12 };
            string[] values = new string[rows * cols];
            for (int i = 0; i < values.Length; i++)
                values[i] = cells.String();
            return values;
        }

        /// <summary>
        /// The names and values of an insert or update: a two-column sub-table of name and value.
        /// </summary>
        public Dictionary<string, string> Values()
        {
            string[] cells = SubTable() ?? new string[0];
            Dictionary<string, string> values = new Dictionary<string, string>();
            for (int i = 0; i + 1 < cells.Length; i += 2)
                values[cells[i]] = cells[i + 1];
            return values;
        }
    }
}
