using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace PhoneStub
{
    /// <summary>
    /// The content-provider tables: rows of column names and text values, one JSON file a table
    /// URI. A URI ending in "/number" means the row with that _id. A selection is "column = ?" or
    /// "column = 'value'" terms joined by AND.
    /// </summary>
    internal static class Tables
    {
        private static readonly object mLock = new object();
        private const string IMAGES = "content://media/external/images/media";

        internal class Table
        {
            public string Uri;
            public int NextId = 1;
            public List<Dictionary<string, string>> Rows = new List<Dictionary<string, string>>();

            public string[] Columns()
            {
                return Rows.SelectMany(r => r.Keys).Distinct().ToArray();
            }

            public List<Dictionary<string, string>> Select(string uri, string selection, string[] args)
            {
                lock (mLock)
                    return Rows.Where(r => Matches(r, uri, selection, args)).Select(r => new Dictionary<string, string>(r)).ToList();
            }

            public string Insert(Dictionary<string, string> values)
            {
                lock (mLock)
                {
                    Dictionary<string, string> row = new Dictionary<string, string>(values);
                    row["_id"] = (NextId++).ToString();
                    Rows.Add(row);
                    Save();
                    return row["_id"];
                }
            }

            public int Update(string uri, Dictionary<string, string> values, string selection, string[] args)
            {
                lock (mLock)
                {
                    List<Dictionary<string, string>> rows = Rows.Where(r => Matches(r, uri, selection, args)).ToList();
                    foreach (Dictionary<string, string> row in rows)
                    {
                        foreach (KeyValuePair<string, string> pair in values)
                            row[pair.Key] = pair.Value;
                    }
                    Save();
                    return rows.Count;
                }
            }

            /// <summary>
            /// Rows removed; a media row takes its file with it.
            /// </summary>
            public int Delete(string uri, string selection, string[] args)
            {
                lock (mLock)
                {
                    List<Dictionary<string, string>> rows = Rows.Where(r => Matches(r, uri, selection, args)).ToList();
                    foreach (Dictionary<string, string> row in rows)
                    {
                        Rows.Remove(row);
                        if (Uri.StartsWith("content://media/") && row.ContainsKey("_data"))
                            File.Delete(Agent.Phone(row["_data"]));
                    }
                    Save();
                    return rows.Count;
                }
            }

            private void Save()
            {
                File.WriteAllText(FileOf(Uri), JsonConvert.SerializeObject(this, Formatting.Indented));
            }
        }

        private static string TableUri(string uri)
        {
            return Regex.Replace(uri ?? "", @"/\d+$", "");
        }

        private static string FileOf(string tableUri)
        {
            return Path.Combine(Program.Dir, "tables", Regex.Replace(tableUri, @"[^A-Za-z0-9]+", "_") + ".json");
        }

        internal static Table Open(string uri)
        {
            string tableUri = TableUri(uri);
            lock (mLock)
            {
                string file = FileOf(tableUri);
                if (File.Exists(file))
                    return JsonConvert.DeserializeObject<Table>(File.ReadAllText(file));
                Table table = new Table { Uri = tableUri };
                if (tableUri == IMAGES)
                    ScanImages(table);
                return table;
            }
        }

        private static bool Matches(Dictionary<string, string> row, string uri, string selection, string[] args)
        {
            Match id = Regex.Match(uri ?? "", @"/(\d+)$");
            if (id.Success && (!row.ContainsKey("_id") || row["_id"] != id.Groups[1].Value))
                return false;
            if (string.IsNullOrEmpty(selection))
                return true;
            int arg = 0;
            foreach (string term in Regex.Split(selection, @"\s+AND\s+", RegexOptions.IgnoreCase))
            {
                Match m = Regex.Match(term.Trim(), @"^\(?\s*(\w+)\s*=\s*(\?|'([^']*)'|(\S+?))\s*\)?$");
                if (!m.Success)
                    throw new ArgumentException("selection not understood: " + term);
                string value = m.Groups[2].Value == "?" ? args[arg++] : m.Groups[3].Success && m.Groups[3].Length > 0 ? m.Groups[3].Value : m.Groups[4].Value;
                string actual;
                if (!row.TryGetValue(m.Groups[1].Value, out actual) || actual != value)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The image table as the media scanner would first make it, from the pictures under
        /// /sdcard.
        /// </summary>
        private static void ScanImages(Table table)
        {
            string root = Agent.Phone("/sdcard");
            foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext != ".jpg" && ext != ".jpeg" && ext != ".png")
                    continue;
                FileInfo info = new FileInfo(file);
                string width = "", height = "";
                try
                {
                    using (Image image = Image.FromFile(file))
                    {
                        width = image.Width.ToString();
                        height = image.Height.ToString();
                    }
                }
                catch (Exception)
                {
                }
                string modified = (Agent.Millis(info.LastWriteTimeUtc) / 1000).ToString();
                table.Rows.Add(new Dictionary<string, string>
                {
                    { "_id", (table.NextId++).ToString() }, { "_display_name", info.Name },
                    { "mime_type", ext == ".png" ? "image/png" : "image/jpeg" }, { "_size", info.Length.ToString() },
                    { "title", Path.GetFileNameWithoutExtension(file) }, { "datetaken", Agent.Millis(info.LastWriteTimeUtc).ToString() },
                    { "description", "" }, { "_data", "/" + file.Substring(Agent.Phone("").Length).Replace('\\', '/').TrimStart('/') },
                    { "latitude", "" }, { "longitude", "" }, { "orientation", "0" }, { "date_added", modified },
                    { "date_modified", modified }, { "width", width }, { "height", height },
                });
            }
        }
    }

    /// <summary>
    /// An app on the phone: the installed apks, with the details apps.json gives, and the
    /// system apps apps.json lists.
    /// </summary>
    internal class App
    {
        public string package;
        public string label;
        public string versionName;
        public string versionCode;
        public string[] permissions;
        public string signature;
        public bool sys;
        public long size;
        public string apk;
        public long modified;

        public static List<App> All()
        {
            string file = Path.Combine(Program.Dir, "apps.json");
            List<App> listed = File.Exists(file) ? JsonConvert.DeserializeObject<List<App>>(File.ReadAllText(file)) : new List<App>();
            List<App> apps = new List<App>();
            foreach (string apk in Directory.GetFiles(Agent.Phone("/data/app"), "*.apk"))
            {
                string package = Path.GetFileNameWithoutExtension(apk);
                App app = listed.FirstOrDefault(a => a.package == package && !a.sys) ?? new App { package = package };
                FileInfo info = new FileInfo(apk);
                app.size = info.Length;
                app.apk = "/data/app/" + info.Name;
                app.modified = Agent.Millis(info.LastWriteTimeUtc);
                apps.Add(app);
            }
            foreach (App app in listed.Where(a => a.sys))
            {
                app.apk = app.apk ?? "/system/app/" + app.package + ".apk";
                apps.Add(app);
            }
            return apps;
        }
    }
}
