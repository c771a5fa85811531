/*
 * Tests the microblog login and posting flow of SinaOAuth against the HTTP stub. The static
 * constructor registers a request creator for the authorize host, so its https urls are sent as
 * plain http through the proxy. WeiboStub seeds weibo.json with one account and serves the header
 * and footer words that wrap each post. Posts reads the submissions the stub logs in weibo.log.
 * Login keeps its token encrypted in config under wbtoken. Logout runs in finally so later tests
 * start signed out, and IsLogin is null afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using DALMEVIA.PCSuit;
using Newtonsoft.Json.Linq;
using PCSuitLibary.Model.WeiBo;
using Xunit;

namespace PCSuit.Tests
{
    public class WeiboTests
    {
        /// <summary>
        /// The authorize page is on https, which an HTTP proxy would tunnel: here it is asked over
        /// http from the stand-in.
        /// </summary>
        private class PlainHttp : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                // Port 80 is set because UriBuilder keeps the https port 443 when only the scheme
                // changes.
                return WebRequest.CreateHttp(new UriBuilder(uri) { Scheme = "http", Port = 80 }.Uri);
            }
        }

        static WeiboTests()
        {
            // Registered once per process, so WebRequest.Create uses PlainHttp for every url under
            // this prefix.
            WebRequest.RegisterPrefix("https://api.t.sina.com.cn/", new PlainHttp());
        }

        private static HttpStub WeiboStub()
        {
            HttpStub http = new HttpStub();
            File.WriteAllText(Path.Combine(http.Root, "weibo.json"), "{\"ann\": {\"password\": \"pw\", \"id\": \"1001\"}}");
            http.Serve("static.norvitec.com", "files/event/weibo/headerword.txt", Encoding.UTF8.GetBytes("#head#"));
            http.Serve("static.norvitec.com", "files/event/weibo/footerword.txt", Encoding.UTF8.GetBytes("-foot"));
            return http;
        }

        private static JObject[] Posts(HttpStub http)
        {
            string log = Path.Combine(http.Root, "weibo.log");
            return File.Exists(log) ? File.ReadAllLines(log).Select(JObject.Parse).ToArray() : new JObject[0];
        }

        [Fact]
        public void LoginKeepsTheTokenAndPostsReachTheService()
        {
            using (HttpStub http = WeiboStub())
            {
                string user = SinaOAuth.Login("ann", "pw", true);
                try
                {
                    Assert.Equal("1001", (string)JObject.Parse(user)["id"]);
                    Assert.Equal(user, SinaOAuth.IsLogin());
                    Assert.Equal(OAuthSina.GetInstance().token, Config.Decrypt(Config.GetConfigValue("wbtoken")));

                    Assert.NotNull(SinaOAuth.StatusUpdate("hello weibo", false));
                    string picture = Path.Combine(TestPaths.NewDir("weibo"), "p.jpg");
                    // A 300-byte file whose bytes cycle through 65 to 71. The logged picture size
                    // is checked as 300 below.
                    File.WriteAllBytes(picture, Enumerable.Range(0, 300).Select(i => (byte)(i % 7 + 65)).ToArray());
                    Assert.NotNull(SinaOAuth.StatusUpload("with picture", picture, false));

                    JObject[] posts = Posts(http);
                    // The status is encoded twice. Once decoded, it reads: header word, space,
                    // text, two spaces, footer word.
                    Assert.Equal("#head# hello weibo  -foot", Uri.UnescapeDataString(Uri.UnescapeDataString((string)posts[0]["status"])));
                    Assert.Contains("with picture", Uri.UnescapeDataString((string)posts[1]["status"]));
                    Assert.Equal(300, (int)posts[1]["picture"]);
                }
                finally
                {
                    SinaOAuth.Logout();
                }
                Assert.Null(SinaOAuth.IsLogin());
            }
        }

        [Fact]
        public void WrongPasswordGivesItsMessage()
        {
            using (HttpStub http = WeiboStub())
            {
                // ErrorMessage is static, so it is cleared first to show that this login sets it.
                SinaOAuth.ErrorMessage = null;
                Assert.Null(SinaOAuth.Login("ann", "wrong", true));
                Assert.Equal(PCSuitLibary.Properties.ResourcesWeibo.WeiBo_Login_Except, SinaOAuth.ErrorMessage);
                // Posting without a signed-in user returns null and sets the send-null message.
                Assert.Null(SinaOAuth.StatusUpdate("not signed in", false));
                Assert.Equal(PCSuitLibary.Properties.ResourcesWeibo.WeiBo_Send_Null, SinaOAuth.ErrorMessage);
            }
        }
    }
}
