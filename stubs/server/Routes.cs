using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    /// <summary>
    /// The answers the remote servers compute, by host and path. Data they answer from lives in
    /// the root folder (accounts.json); what the library sent is appended to a log there
    /// (cloud.log, logs.log), one JSON line a call.
    /// </summary>
    internal static class Routes
    {
        private static readonly Dictionary<string, string> mKeys = new Dictionary<string, string>();

        internal static bool Answer(HttpListenerRequest request, byte[] body, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            NameValueCollection form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
            if (path.EndsWith("/api") && form["api"] != null)
            {
                Program.Write(response, JsonConvert.SerializeObject(Cloud(form)), "application/json; charset=utf-8");
                return true;
            }
            if (request.Url.Host == "log.example")
            {
                JToken record = Decrypt(body);
                if (record == null)
                {
                    response.StatusCode = 400;
                    return true;
                }
                Record("logs.log", new { path, record });
                Program.Write(response, "ok");
                return true;
            }
            if (request.Url.Host == "iws.coop.kuwo.cn")
                return Kuwo(request, response);
            if (request.Url.Host == "api.t.sina.com.cn")
            {
                NameValueCollection query = HttpUtility.ParseQueryString(request.Url.Query);
                foreach (string name in form.AllKeys)
                    if (name != null)
                        query[name] = form[name];
                string answer = Weibo(path, query, body);
                if (answer == null)
                {
                    response.StatusCode = 401;
                    return true;
                }
                Program.Write(response, answer);
                return true;
            }
            if (request.Url.Host.EndsWith("appmarket.example"))
            {
                object answer = Market(path, HttpUtility.ParseQueryString(request.Url.Query), form);
                if (answer == null)
                    return false;
                Program.Write(response, JsonConvert.SerializeObject(answer), "application/json; charset=utf-8");
                return true;
            }
            if (path == "/tj/mark.php")
            {
                Program.Write(response, "ok");
                return true;
            }
            return false;
        }

        /// <summary>
        /// The log server's decryption: AES-CBC with a zero IV, under the key each sender uses
        /// (InstanceLog, LogProcess); null when neither gives JSON.
        /// </summary>
        private static JToken Decrypt(byte[] body)
        {
            foreach (string key in new[] { "KEY_PLACEHOLDER!", "KEY_PLACEHOLDER_" })
            {
                try
                {
                    using (Aes aes = Aes.Create())
                    {
                        aes.Key = Encoding.ASCII.GetBytes(key);
                        aes.IV = new byte[16];
                        byte[] plain = aes.CreateDecryptor().TransformFinalBlock(body, 0, body.Length);
                        return JToken.Parse(Encoding.UTF8.GetString(plain));
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// The lyrics and pictures server: q is the request, DES-CFB (key and IV 01 23 45 67 89 AB
        /// CD EF, zero padding) in Base64. kuwo.json maps a request's text to {"lyric": "..."},
        /// answered as "TP=content", a blank line and the zlib-packed text, or to
        /// {"picture": "Base64 bytes"}, answered as they are.
        /// </summary>
        private static bool Kuwo(HttpListenerRequest request, HttpListenerResponse response)
        {
            string query = request.Url.Query;
            byte[] q = Convert.FromBase64String(Uri.UnescapeDataString(query.Substring(query.IndexOf("q=") + 2)));
            byte[] key = { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
            DESCryptoServiceProvider des = new DESCryptoServiceProvider { Mode = CipherMode.CFB, Padding = PaddingMode.Zeros };
            string text = Encoding.UTF8.GetString(des.CreateDecryptor(key, key).TransformFinalBlock(q, 0, q.Length)).TrimEnd('\0');
            Record("kuwo.log", new { request = text });
            JToken entry = ReadJson("kuwo.json")[text];
            if (entry == null)
                return false;
            MemoryStream body = new MemoryStream();
            if (entry["lyric"] != null)
            {
                byte[] head = Encoding.ASCII.GetBytes("TP=content\r\n\r\n");
                body.Write(head, 0, head.Length);
                using (DeflaterOutputStream zlib = new DeflaterOutputStream(body) { IsStreamOwner = false })
                {
                    byte[] lyric = Encoding.UTF8.GetBytes((string)entry["lyric"]);
                    zlib.Write(lyric, 0, lyric.Length);
                }
            }
            else
            {
                byte[] picture = Convert.FromBase64String((string)entry["picture"]);
                body.Write(picture, 0, picture.Length);
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body.ToArray(), 0, (int)body.Length);
            return true;
        }

        /// <summary>
        /// The Weibo OAuth service: a request token, the authorize page that shows a PIN for an
        /// account of weibo.json ({"name": {"password": "...", "id": "..."}}), the access token
        /// for that PIN, the user's details, and posts, appended to weibo.log. Null answers 401.
        /// </summary>
        private static string Weibo(string path, NameValueCollection query, byte[] body)
        {
            switch (path)
            {
                case "/oauth/request_token":
                    return "oauth_token=" + Guid.NewGuid().ToString("N") + "&oauth_token_secret=" + Guid.NewGuid().ToString("N");
                case "/oauth/authorize":
                    JToken account = ReadJson("weibo.json")[query["userId"] ?? ""];
                    if (account == null || (string)account["password"] != query["passwd"])
                        return "<html><body><p>用户名或密码错误</p></body></html>";
                    string pin = new Random().Next(100000, 999999).ToString();
                    lock (mKeys)
                        mKeys["pin" + pin] = (string)account["id"];
                    return "<html><body><p>授权码：" + pin + "</p></body></html>";
                case "/oauth/access_token":
                    string user;
                    lock (mKeys)
                        if (!mKeys.TryGetValue("pin" + query["oauth_verifier"], out user))
                            return null;
                    return "oauth_token=" + Guid.NewGuid().ToString("N") + "&oauth_token_secret=" + Guid.NewGuid().ToString("N") + "&user_id=" + user;
                case "/users/show.json":
                    return JsonConvert.SerializeObject(new { id = query["user_id"], screen_name = "user" + query["user_id"] });
                case "/statuses/update.json":
                    Record("weibo.log", new { status = query["status"] });
                    return JsonConvert.SerializeObject(new { text = query["status"] });
                case "/statuses/upload.json":
                    string[] parts = Regex.Split(Encoding.GetEncoding("iso-8859-1").GetString(body), "\r?\n\r?\n");
                    string status = Regex.Split(parts[1], "\r?\n--")[0];
                    string picture = Regex.Replace(parts[3], "\r?\n--[^\n]*--\r?\n$", "");
                    Record("weibo.log", new { status, picture = picture.Length });
                    return JsonConvert.SerializeObject(new { text = status });
                default:
                    return null;
            }
        }

        /// <summary>
        /// The app market, from the catalog in market.json: {"apps": [{"packageName", "title",
        /// "versionCode", "versionName", "rateUninstall", "rateHot", "recommend": [package names],
        /// "recovery": true, "security": [{"vendor": {"name"}, "result": 1 or -1}]}]}. Every app is
        /// free: no price, no purchase.
        /// </summary>
        private static object Market(string path, NameValueCollection query, NameValueCollection form)
        {
            JArray apps = (JArray)ReadJson("market.json")["apps"] ?? new JArray();
            Func<string, JToken> find = name => apps.FirstOrDefault(a => (string)a["packageName"] == name);
            Func<JToken, object> item = a => new
            {
                packageName = (string)a["packageName"],
                title = (string)a["title"],
                versionCode = (string)a["versionCode"],
                versionName = (string)a["versionName"],
                downloadUrl = "http://files.appmarket.example/" + a["packageName"] + ".apk",
                iconPath = "http://files.appmarket.example/" + a["packageName"] + ".png",
                detailUrl = "http://www.appmarket.example/app/" + a["packageName"],
            };
            switch (path)
            {
                case "/app/getScore.php":
                    return (form["packagenames"] ?? "").Split(',').Select(find).Where(a => a != null)
                        .Select(a => new { packageName = (string)a["packageName"], rateUninstall = (string)a["rateUninstall"], rateHot = (string)a["rateHot"] });
                case "/app/getItemRecommend.php":
                    JToken app = find(query["packageName"]);
                    return app == null ? new object[0] : ((JArray)app["recommend"] ?? new JArray()).Select(p => find((string)p)).Where(a => a != null).Select(item);
                case "/app/getUserRecommend.php":
                    return apps.Skip(int.Parse(query["start"] ?? "0")).Take(int.Parse(query["max"] ?? "30")).Select(item);
                case "/app/getUpdate.php":
                    // The client posts its JSON with the quotes turned into spaces.
                    string data = form["data"] ?? "";
                    int sys = data.IndexOf("sysApps");
                    List<object>[] lists = { new List<object>(), new List<object>() };
                    foreach (Match m in Regex.Matches(data, @"packageName\s*:\s*([^\s,]+)\s*,\s*versionCode\s*:\s*([^\s,]+)"))
                    {
                        JToken offered = find(m.Groups[1].Value);
                        int have;
                        if (offered != null && int.TryParse(m.Groups[2].Value, out have) && (int)offered["versionCode"] > have)
                            lists[sys >= 0 && m.Index > sys ? 1 : 0].Add(item(offered));
                    }
                    return new { userApps = lists[0], sysApps = lists[1] };
                case "/app/getRecovery.php":
                    return new { recoveryList = apps.Where(a => (bool?)a["recovery"] == true).Select(item) };
                case "/app/removeRecovery.php":
                    Record("market.log", new { removeRecovery = query["duid"] });
                    return new { code = 1 };
                case "/app/getSecurity.php":
                    JToken checkedApp = find(query["packageName"]);
                    return checkedApp == null ? new JArray() : checkedApp["security"] ?? new JArray();
                default:
                    return null;
            }
        }

        private static void Record(string file, object entry)
        {
            lock (mKeys)
            {
                File.AppendAllText(Path.Combine(Program.Root, file), JsonConvert.SerializeObject(entry) + "\n");
            }
        }

        private static JObject ReadJson(string file)
        {
            string path = Path.Combine(Program.Root, file);
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        /// <summary>
        /// The cloud API: the form's api names the call, param holds its JSON, key the session.
        /// Accounts come from accounts.json: {"name": {"password": "...", "lockedMs": 0}}.
        /// </summary>
        private static object Cloud(NameValueCollection form)
        {
            string api = form["api"];
            JObject param = JObject.Parse(string.IsNullOrEmpty(form["param"]) ? "{}" : form["param"]);
            Record("cloud.log", new { api, key = form["key"], param, agent = form["agent"] });
            switch (api)
            {
                case "auth.Login":
                    JToken account = ReadJson("accounts.json")[(string)param["login"] ?? ""];
                    if (account == null)
                        return new { code = 3002 };
                    if ((int?)account["lockedMs"] > 0)
                        return new { code = 3888, msg = account["lockedMs"].ToString() };
                    if ((string)account["password"] != (string)param["password"])
                        return new { code = 2100 };
                    string key = Guid.NewGuid().ToString("N");
                    lock (mKeys)
                        mKeys[key] = (string)param["login"];
                    return new { code = 2001, data = new { key } };
                case "auth.VerifyKey":
                case "auth.Logout":
                    lock (mKeys)
                    {
                        if (form["key"] == null || !mKeys.ContainsKey(form["key"]))
                            return new { code = 2000 };
                        if (api == "auth.Logout")
                            mKeys.Remove(form["key"]);
                    }
                    return new { code = 1 };
                case "auth.GetCaptcha":
                    string hash = Guid.NewGuid().ToString("N");
                    return new { code = 1, data = new { hash, url = "./captcha/" + hash + ".png" } };
                default:
                    return new { code = 1 };
            }
        }
    }
}
