using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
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
