/*
 * Drives cloud login, key checks, remembered accounts, captcha fetching and proxy settings against
 * an HttpStub whose accounts file defines the users. Most calls answer through callbacks, which
 * the tests wait on with TestPaths.WaitFor. Login state lives in the static LoginStatus and the
 * settings in CommunicateSettings.Default, so each test asserts only on state produced by its own
 * calls. The proxy and image tests change WebRequest.DefaultWebProxy and restore it in finally.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using DALMEVIA.PCSuit.CloudCommunicate;
using DALMEVIA.PCSuit.Network.ConnectionService;
using DALMEVIA.PCSuit.Properties;
using DALMEVIA.PCSuit.Protocols;
using Xunit;

namespace PCSuit.Tests
{
    public class CloudTests
    {
        private static HttpStub CloudStub()
        {
            HttpStub http = new HttpStub();
            // alice and bob share password "pw", but bob has lockedMs 300000, which is five
            // minutes, so his login is refused with code 3888.
            File.WriteAllText(Path.Combine(http.Root, "accounts.json"),
                "{\"alice\": {\"password\": \"pw\"}, \"bob\": {\"password\": \"pw\", \"lockedMs\": 300000}}");
            return http;
        }

        /// <summary>
        /// Turns a callback-style login into a blocking call: it waits until the callback has
        /// stored success, code and message, then returns them as a tuple.
        /// </summary>
        private static Tuple<bool, int, string> Login(Action<CloudApi.LoginCallback> call)
        {
            Tuple<bool, int, string> result = null;
            call((success, code, message) => result = Tuple.Create(success, code, message));
            TestPaths.WaitFor(() => result != null);
            return result;
        }

        [Fact]
        public void LoginStoresTheKeyAndChangesTheStatus()
        {
            using (HttpStub http = CloudStub())
            {
                LoginStatusEventArgs changed = null;
                EventHandler<LoginStatusEventArgs> listener = (s, e) => changed = e;
                LoginStatus.AddLoginStatusListener(listener);
                try
                {
                    Assert.True(Login(cb => CloudApi.DoCloudLogin("alice", "pw", cb)).Item1);
                }
                finally
                {
                    // The listener is removed in finally so later logins do not write into this
                    // test's variable.
                    LoginStatus.RemoveLoginStatusListener(listener);
                }

                // A successful login raises the status event with code 1.
                Assert.Equal(1, changed.code);
                Assert.True(LoginStatus.GetLoginStatus());
                Assert.Equal("alice", LoginStatus.GetLoginName());
                // After login the key is stored in settings, and GetCloudKey returns that same
                // stored value.
                string key = CommunicateSettings.Default.CloudKey;
                Assert.False(string.IsNullOrEmpty(key));
                Assert.Equal(key, CloudApi.GetCloudKey());
                bool? checkedKey = null;
                CloudApi.DoCheckCloudKey(ok => checkedKey = ok);
                TestPaths.WaitFor(() => checkedKey != null);
                Assert.True(checkedKey.Value);

                // Storing the key "stale" makes CheckCloudKey fail, and the login status drops to
                // false.
                CloudApi.SetCloudSettings(null, null, "stale");
                Assert.False(CloudApi.CheckCloudKey());
                Assert.False(LoginStatus.GetLoginStatus());
            }
        }

        [Fact]
        public void FailedLoginsGiveTheirCodeAndMessage()
        {
            using (HttpStub http = CloudStub())
            {
                Tuple<bool, int, string> wrong = Login(cb => CloudApi.DoCloudLogin("alice", "nope", cb));
                // A wrong password gives code 2100 with its message string.
                Assert.Equal(Tuple.Create(false, 2100, "密码不正确"), wrong);
                // This overload also passes a captcha code and hash. bob is locked, so the reply
                // is 3888.
                Tuple<bool, int, string> locked = Login(cb => CloudApi.DoCloudLogin("bob", "pw", "1234", "hash", cb));
                Assert.Equal(Tuple.Create(false, 3888, "账号被冻结,请在5分钟后登陆!"), locked);
                Assert.False(CloudApi.CloudLogin("alice", "nope"));
                // An API name the stub does not know makes CallCloudAPI throw
                // NotSupportedException.
                Assert.Throws<NotSupportedException>(() => CloudApi.CallCloudAPI("none.Call", false, "{}"));
            }
            // Once the stub is disposed, nothing answers, and the callback reports code -1 with
            // the network error message.
            Assert.Equal(Tuple.Create(false, -1, "网络连接出错"), Login(cb => CloudApi.DoCloudLogin("alice", "pw", cb)));
        }

        [Fact]
        public void RememberedAccountLogsInAgain()
        {
            using (HttpStub http = CloudStub())
            {
                CloudApi.CloudRemember("alice", "pw");
                // Reload makes the reads below see the persisted values rather than cached ones.
                CommunicateSettings.Default.Reload();

                Assert.True(CommunicateSettings.Default.AutoLogin);
                Assert.Equal("alice", CloudApi.GetCloudAccount().account);
                // The stored password differs from the plain one, yet GetCloudAccount returns
                // "pw", so it is turned back on read.
                Assert.NotEqual("pw", CommunicateSettings.Default.CloudPassword);
                Assert.Equal("pw", CloudApi.GetCloudAccount().password);
                Assert.True(Login(CloudApi.DoAutoLogin).Item1);

                // Forgetting the account clears it to an empty string, after which auto-login
                // fails.
                CloudApi.CloudNotRemember();
                Assert.Equal("", CloudApi.GetCloudAccount().account);
                Assert.False(Login(CloudApi.DoAutoLogin).Item1);
            }
        }

        [Fact]
        public void CaptchaImageIsFetchedFromItsPath()
        {
            using (HttpStub http = CloudStub())
            {
                CaptchaInfo captcha = null;
                CloudApi.DoGetCaptcha(ci => captcha = ci);
                TestPaths.WaitFor(() => captcha != null);
                byte[] image = Encoding.ASCII.GetBytes("captcha image");
                // GetPath makes a full http URL under auth/captcha/, named by the captcha hash
                // with ".png". The stub is then set to serve the test bytes at that path.
                string path = WebImageDownload.GetPath(captcha.url);
                Assert.Equal("http://203.0.113.10/auth/captcha/" + captcha.hash + ".png", path);
                http.Serve("203.0.113.10", "auth/captcha/" + captcha.hash + ".png", image);

                byte[] fetched = null;
                WebImageDownload.GetImage(path, data => fetched = data);
                TestPaths.WaitFor(() => fetched != null);
                Assert.Equal(image, fetched);
            }

            // A reply with no Content-Length (chunked) is read to its end.
            string chunkedUrl = "http://127.0.0.1:" + TestPaths.FreePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(chunkedUrl);
            listener.Start();
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // The default proxy is removed so the request goes straight to the loopback listener.
            // It is put back in finally.
            WebRequest.DefaultWebProxy = null;
            try
            {
                listener.BeginGetContext(ar =>
                {
                    HttpListenerResponse response = listener.EndGetContext(ar).Response;
                    // With a chunked reply no Content-Length is sent, so the reader must read to
                    // the end of the stream.
                    response.SendChunked = true;
                    response.OutputStream.Write(new byte[] { 1, 2, 3 }, 0, 3);
                    response.Close();
                }, null);
                byte[] chunked = null;
                WebImageDownload.GetImage(chunkedUrl, data => chunked = data);
                TestPaths.WaitFor(() => chunked != null);
                Assert.Equal(new byte[] { 1, 2, 3 }, chunked);
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                listener.Close();
            }
        }

        [Fact]
        public void UserProxyIsSavedAndRequestsGoThroughIt()
        {
            using (HttpStub http = new HttpStub())
            {
                string url = http.Serve("files.example", "a.txt", Encoding.ASCII.GetBytes("through the proxy"));
                // The default proxy points at a free port where nothing listens, so success shows
                // the request went through the user proxy set by ProxyMgr.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + TestPaths.FreePort() + "/");
                ProxyMgr.SetProxyType(ProxyMgr.ProxyType.USER_PROXY);
                ProxyMgr.SetProxy(new ProxyMgr.Proxy { Ip = "127.0.0.1", Port = http.Port.ToString() });
                try
                {
                    Assert.Equal(ProxyMgr.ProxyType.USER_PROXY, ProxyMgr.GetProxyType());
                    // A proxy's ToString is "ip:port".
                    Assert.Equal("127.0.0.1:" + http.Port, ProxyMgr.GetProxy().ToString());
                    Assert.Equal("through the proxy", HttpService.GetHttpResponseContent(url));
                    using (StreamReader stream = new StreamReader(HttpService.CreateStream(url, 0, 0)))
                        Assert.Equal("through the proxy", stream.ReadToEnd());
                }
                finally
                {
                    // Resets the proxy type to NONE and leaves the default proxy pointing at the
                    // stub's port.
                    ProxyMgr.SetProxyType(ProxyMgr.ProxyType.NONE);
                    WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + http.Port + "/");
                }
            }
        }
    }
}
