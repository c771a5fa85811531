/*
 * Signs and sends OAuth 1.0 requests to the microblog API. The consumer key and secret, the
 * current token, the token secret and the user id are kept as instance state that every call
 * shares. Login runs RequestTokenGet first. GetPin then posts the user's credentials to the
 * authorize page and scrapes the PIN from the reply, and AccessTokenGet exchanges that PIN for an
 * access token and user id; the caller must set Verifier to the PIN between those two steps. Text
 * posts go through oAuthWebRequest, which signs with GenerateSignature and moves the signed
 * parameters into the body, while picture posts build a multipart body and carry the signature in
 * an Authorization header. Both routes end in readResponse, which returns the reply body or
 * rethrows the WebException.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Net;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PCSuitLibary.Model.WeiBo
{
    /// <summary>
    /// GetInstance hands out one shared instance, so token state written by one caller is seen by
    /// every later request.
    /// </summary>
    public class OAuthSina : OAuthBase
    {
        /// <summary>
        /// HTTP 请求方法
        /// </summary>
        public enum Method
        {
            /// <summary>
            /// Names are sent verbatim as the HTTP verb through ToString, so members must match the
            /// verb spelling; oAuthWebRequest only ever sends GET and POST.
            /// </summary>
            GET = 0, POST = 1, PUT, DELETE
        }

        /// <summary>
        /// Consumer key; it is also appended as the source parameter to every signed request and
        /// written as a form field in picture uploads.
        /// </summary>
        private string _appKey = "YOUR_APP_KEY";

        public string appKey
        {
            get { return _appKey; }
            set { _appKey = value; }
        }

        private string _appSecret = "YOUR_APP_SECRET";

        public string appSecret
        {
            get { return _appSecret; }
            set { _appSecret = value; }
        }

        /// <summary>
        /// Empty until RequestTokenGet or AccessTokenGet fills it; it holds the request token
        /// during authorization and the access token afterwards.
        /// </summary>
        private string _token = "";

        public string token
        {
            get { return _token; }
            set { _token = value; }
        }

        private string _tokenSecret = "";

        public string tokenSecret
        {
            get { return _tokenSecret; }
            set { _tokenSecret = value; }
        }

        private string _userId = "";

        public string userId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        /// <summary>
        /// USERS_SHOW takes the user id through string.Format. The two status endpoints already end
        /// in '?', so oAuthWebRequest appends '&amp;' before the parameters, giving
        /// "...update.json?&amp;status=...".
        /// </summary>
        private const string REQUEST_TOKEN = "http://api.t.sina.com.cn/oauth/request_token";
        private const string AUTHORIZE = "https://api.t.sina.com.cn/oauth/authorize";
        private const string ACCESS_TOKEN = "http://api.t.sina.com.cn/oauth/access_token";
        private const string USERS_SHOW = "http://api.t.sina.com.cn/users/show.json?user_id={0}";
        private const string STATUSES_UPDATE = "http://api.t.sina.com.cn/statuses/update.json?";
        private const string STATUSES_UPLOAD = "http://api.t.sina.com.cn/statuses/upload.json?";

        private static OAuthSina instance;

        /// <summary>
        /// The instance is created on the first call, and later calls return the same object.
        /// </summary>
        public static OAuthSina GetInstance()
        {
             if (instance == null)
            {
                instance = new OAuthSina();
            }
             return instance;

        }
        /// <summary>
        /// HTTP GET、POST 请求
        /// </summary>
        /// <param name="method">请求方法</param>
        /// <param name="url">请求地址</param>
        /// <param name="postData">POST 时包体内容</param>
        /// <returns>HTTP响应内容</returns>
        private string webRequest(Method method, string url, string postData)
        {
            // Sends one unsigned request to a URL that already carries any query string and
            // returns the whole reply body as text; POST bodies are written as form data, and
            // other verbs send no body.
            HttpWebRequest request = null;
            StreamWriter writer = null;
            string result = "";

            // 1.初始化请求对象
            request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = method.ToString();
            // Turns off the Expect: 100-continue handshake so the POST body goes out with the
            // headers instead of waiting for an interim reply.
            request.ServicePoint.Expect100Continue = false;

            // 2.当本次为POST时，写入包体
            if (method == Method.POST)
            {
                request.ContentType = "application/x-www-form-urlencoded";

                // Closing the writer in finally flushes the body and releases the request stream
                // before readResponse asks for the reply; a write failure is rethrown unchanged.
                writer = new StreamWriter(request.GetRequestStream());
                try
                {
                    writer.Write(postData);
                }
                catch
                {
                    throw;
                }
                finally
                {
                    writer.Close();
                    writer = null;
                }
            }

            // 3.处理请求结果
            result = readResponse(request);

            // 4.释放请求对象
            request = null;

            return result;
        }

        /// <summary>
        /// Reads the full reply as text with StreamReader's default encoding. A non-success status
        /// surfaces from GetResponse as a WebException; its attached response is closed and the
        /// exception rethrown, so errors reach callers as exceptions rather than as a returned
        /// body.
        /// </summary>
        private string readResponse(HttpWebRequest request)
        {
            StreamReader reader = null;
            WebResponse response = null;
            string result = "";
            try
            {
                response = request.GetResponse();
                reader = new StreamReader(response.GetResponseStream());
                result = reader.ReadToEnd();
            }
            catch (WebException e)
            {
                // An error status still carries a response, which is closed here.
                if (e.Response != null)
                {
                    e.Response.Close();
                }
                throw;
            }
            finally
            {
                // The reader and the response are closed on every path; the reader is still null
                // when GetResponse itself threw.
                if (reader != null)
                {
                    reader.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
                reader = null;
            }

            return result;
        }

        /// <summary>
        /// 使用OAut协议进行HTTP GET、POST 请求
        /// </summary>
        /// <param name="method">请求方法</param>
        /// <param name="url">请求地址</param>
        /// <param name="postData">POST 时包体内容</param>
        /// <returns>HTTP响应内容</returns>
        public string oAuthWebRequest(Method method, string url, string postData)
        {
            // GenerateSignature fills urlPath and queryString through its out parameters, and
            // these two strings become the address and the parameters actually sent.
            string urlPath = "";
            string queryString = "";
            // This runs for every verb, so a GET with empty postData gets "&source=<key>". Because
            // webRequest writes a body only for POST, on GET this string goes nowhere.
            postData += "&source=" + appKey;
            if (method == Method.POST && postData.Length > 0)
            {
                // ParseQueryString decodes each value, so any escaping a caller applied (as
                // StatusesUpdate does) is undone here and then redone by the two encoding steps
                // below.
                NameValueCollection qscoll = HttpUtility.ParseQueryString(postData);
                postData = "";
                foreach (string v in qscoll.AllKeys)
                {
                    if (postData.Length > 0)
                    {
                        postData += "&";
                    }

                    // Each value is escaped twice in turn: EscapeDataString turns reserved and
                    // non-ASCII characters into %XX, and the base class UrlEncode is then applied
                    // to that result.
                    qscoll[v] = Uri.EscapeDataString(qscoll[v]);
                    qscoll[v] = UrlEncode(qscoll[v]);

                    postData += v + "=" + qscoll[v];
                }
                // The parameters are appended to the URL so GenerateSignature sees them as query
                // parameters and includes them in what it signs. A URL that already holds '?' gets
                // '&' instead.
                if (url.IndexOf("?") > 0)
                {
                    url += "&";
                }
                else
                {
                    url += "?";
                }
                url += postData;
            }
            Uri uri = new Uri(url);
            // A fresh nonce and timestamp are made for each call and signed together with the
            // current token pair.
            string nonce = GenerateNonce();
            string timeStamp = GenerateTimeStamp();
            string sig = GenerateSignature(uri, appKey, appSecret,
                token, tokenSecret, method.ToString(),
                timeStamp, nonce,
                out urlPath, out queryString);
            // A base64 signature can contain '+', '/' and '=', so it is URL-encoded before being
            // joined to the parameter string.
            queryString += "&oauth_signature=" + HttpUtility.UrlEncode(sig);

            // For POST, the whole signed parameter string, signature included, becomes the form
            // body and the URL shrinks to urlPath; for GET it stays as the query string.
            if (method == Method.POST)
            {
                postData = queryString;
                queryString = "";
            }

            if (queryString.Length > 0)
            {
                urlPath += "?";
            }

            string ret = "";
            // PUT and DELETE fall through without any request and return an empty string.
            if (method == Method.POST || method == Method.GET)
            {
                ret = webRequest(method, urlPath + queryString, postData);
            }

            return ret;
        }

        /// <summary>
        /// HTTP GET 获取 Request Token
        /// </summary>
        public void RequestTokenGet()
        {
            // The previous token pair is cleared first so the request-token call goes out with an
            // empty token and token secret, and Verifier is cleared so a stale PIN is not reused.
            token = "";
            tokenSecret = "";
            Verifier = "";

            string ret = oAuthWebRequest(Method.GET, REQUEST_TOKEN, string.Empty);

            // The reply is form-encoded. When it lacks the token key, both fields stay empty, and
            // AuthorizationGet then builds its URL with an empty token.
            if (ret.Length > 0)
            {
                NameValueCollection qscoll = HttpUtility.ParseQueryString(ret);
                if (qscoll[OAuthTokenKey] != null)
                {
                    token = qscoll[OAuthTokenKey];
                    tokenSecret = qscoll[OAuthTokenSecretKey];
                }
            }
        }

        /// <summary>
        /// 构造获取 PIN 的 Url
        /// </summary>
        /// <returns></returns>
        public string AuthorizationGet()
        {
            // Appends the current request token unescaped; call this after RequestTokenGet,
            // otherwise the token is empty.
            string prefix = null;
            prefix = AUTHORIZE + "?oauth_token=" + token;
            return prefix;
        }


        /// <summary>
        /// 模拟浏览器授权操作
        /// </summary>
        /// <param name="url">授权Url</param>
        /// <param name="userId">用户名</param>
        /// <param name="passwd">密码</param>
        /// <returns>包含授权结果的网页</returns>
        private string createAuthorPage(string url, string userId, string passwd)
        {
            // Returns null instead of posting when any input is empty; GetPin then passes that
            // null on, and returnPIN yields null.
            if (string.IsNullOrEmpty(url)
                || string.IsNullOrEmpty(userId)
                || string.IsNullOrEmpty(passwd))
            {
                return null;
            }

            // A new cookie container per call keeps any cookies the authorize page sets to this
            // one exchange.
            CookieContainer cc = new CookieContainer();
            HttpWebRequest req = null;
            HttpWebResponse rsp = null;
            Stream reqStream = null, rspStream = null;
            StreamReader sr = null;
            string str_result = null;

            //准备授权表单的内容
            string content = "userId=" + HttpUtility.UrlEncode(userId)
                + "&passwd=" + HttpUtility.UrlEncode(passwd)
                + "&oauth_callback=none&action=submit&from=null&oauth_token=" + token;
            // The form carries the URL-encoded user id and password, fixed callback and action
            // fields, and the request token as it is.
            byte[] postdatabytes = Encoding.UTF8.GetBytes(content);

            //创建web请求
            try
            {
                req = WebRequest.Create(url) as HttpWebRequest;
            }
            catch (Exception ex)
            {
                throw;
            }
            req.Method = "POST";
            req.KeepAlive = false;
            req.ContentType = "application/x-www-form-urlencoded";
            req.CookieContainer = cc;
            // ContentLength must equal the bytes written below, which is why the body is encoded
            // once up front.
            req.ContentLength = postdatabytes.Length;

            //将授权表单发送到服务器端
            try
            {
                // The request stream is closed in finally so the body is complete before
                // GetResponse; write failures are rethrown to GetPin's caller.
                reqStream = req.GetRequestStream();
                reqStream.Write(postdatabytes, 0, postdatabytes.Length);
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                if (reqStream != null)
                {
                    reqStream.Close();
                }
            }

            //从服务器读取应答
            try
            {
                // Reads the result page as UTF-8; an error status closes the attached response and
                // rethrows.
                rsp = req.GetResponse() as HttpWebResponse;
                rspStream = rsp.GetResponseStream();
                sr = new StreamReader(rspStream, Encoding.UTF8);
                str_result = sr.ReadToEnd();
            }
            catch (WebException ex)
            {
                // An error status still carries a response, which is closed here.
                if (ex.Response != null)
                {
                    ex.Response.Close();
                }
                throw;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
                if (rsp != null)
                {
                    rsp.Close();
                }
            }
            return str_result;
        }


        /// <summary>
        /// 解析授权返回页，从中得到PIN
        /// </summary>
        /// <param name="strResultPage">授权返回页内容</param>
        /// <returns>解析到的PIN</returns>
        private string returnPIN(string strResultPage)
        {
            // A missing page gives null, so createAuthorPage's null passes straight through
            // GetPin.
            if (string.IsNullOrEmpty(strResultPage))
            {
                return null;
            }

            // Captures the first run of digits after the label text, skipping any markup in
            // between, and requires a closing tag right after it. For example,
            // "授权码：</span><b>123456</b>" matches with group 1 = "123456".
            string regexPIN = "授权码：[^0-9]*([0-9]+)</";
            Regex re = new Regex(regexPIN);
            Match m = re.Match(strResultPage);
            string pin = null;
            // Without a match the method returns null, which the login flow treats as failure.
            if (m != null && m.Success)
            {
                pin = m.Groups[1].Value;
            }
            return pin;
        }

        /// <summary>
        /// 用户授权
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="userPass">密码</param>
        /// <returns>获取API权限凭证PIN</returns>
        public string GetPin(string userName, string userPass)
        {
            //1.组织认证用参数
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(userPass))
            {
                // Empty credentials end the flow before any network call, so the token state is
                // left untouched.
                return null;
            }

            //2.获取Request Token
            RequestTokenGet();

            //3.组织模拟授权需要的Url
            string authUrl = AuthorizationGet();

            //4.模拟浏览器操作
            string str_result = createAuthorPage(authUrl, userName, userPass);

            //5.在授权返回页中解析PIN号
            string pin = returnPIN(str_result);

            // Network failures in the steps above propagate as exceptions, while a page without a
            // PIN gives null.
            return pin;
        }

        /// <summary>
        /// 使用Oauth协议获取用户信息
        /// </summary>
        /// <returns>json格式的用户信息</returns>
        public string GetUserInfo()
        {
            // Without a user id, which AccessTokenGet sets, no request is made and null is
            // returned.
            if (string.IsNullOrEmpty(userId))
            {
                return null;
            }
            // The user id is formatted straight into the query; for example, "123" gives
            // "...users/show.json?user_id=123".
            string url = string.Format(USERS_SHOW, userId);
            string ret = null;
            // Any failure, including a WebException for an error status, is swallowed and reported
            // as null.
            try
            {
                ret = oAuthWebRequest(Method.GET, url, string.Empty);
            }
            catch
            {

            }

            return ret;
        }

        /// <summary>
        /// HTTP GET 获取 Access Token
        /// </summary>
        public void AccessTokenGet()
        {
            // Call this only after setting Verifier to the PIN. It is signed with the request
            // token pair from RequestTokenGet, and the reply replaces that pair with the access
            // token pair.
            string ret = oAuthWebRequest(Method.GET, ACCESS_TOKEN, string.Empty);

            // Each field is replaced only when its key is present, so a partial reply keeps
            // earlier values and an empty reply changes nothing. For example,
            // "oauth_token=a&oauth_token_secret=b&user_id=7" sets all three.
            if (ret.Length > 0)
            {
                NameValueCollection qscoll = HttpUtility.ParseQueryString(ret);
                if (qscoll[OAuthTokenKey] != null)
                {
                    token = qscoll[OAuthTokenKey];
                }
                if (qscoll[OAuthTokenSecretKey] != null)
                {
                    tokenSecret = qscoll[OAuthTokenSecretKey];
                }
                if (qscoll["user_id"] != null)
                {
                    userId = qscoll["user_id"];
                }
            }
        }

        /// <summary>
        /// 使用OAuth协议更新用户微博
        /// </summary>
        /// <param name="statuses">微博正文，需要经过UTF-8编码</param>
        /// <returns>响应内容</returns>
        public string StatusesUpdate(string statuses)
        {
            //微博正文内容需要先被URLEncode，然后再调用webRequest
            string encodstr = Uri.EscapeDataString(statuses);
            // statuses must not be null, since EscapeDataString throws on null.
            return oAuthWebRequest(Method.POST, STATUSES_UPDATE, "status=" + encodstr);
        }

        /// <summary>
        /// 使用OAuth协议上传图片并发布新微博
        /// </summary>
        /// <param name="statuses">内容不为空，需要经过UTF-8编码</param>
        /// <param name="picFileName">图片本地存储路径</param>
        /// <returns>响应内容</returns>
        public string StatusesUpLoad(string statuses, string picFileName)
        {
            //微博正文内容需要先被URLEncode，然后再调用oAuthWebRequestWithPic
            string encodstr = Uri.EscapeDataString(statuses);
            // The status is passed as "status=<escaped text>", the shape oAuthWebRequestWithPic
            // relies on when it splits on '='.
            return oAuthWebRequestWithPic(Method.POST, STATUSES_UPLOAD, "status=" + encodstr, picFileName);
        }

        /// <summary>
        /// HTTP POST 请求带图片（上传）
        /// </summary>
        /// <param name="method">请求方法</param>
        /// <param name="url">请求地址</param>
        /// <param name="postData">http报文体</param>
        /// <param name="filepath">文件路径</param>
        /// <returns>HTTP响应内容</returns>
        public string oAuthWebRequestWithPic(Method method, string url, string postData, string filepath)
        {
            // ISO-8859-1 maps every byte from 0 to 255 to one character and back, so the image
            // bytes survive the trip through a string and come out as the same bytes.
            const string ENCODING_UTF8 = "iso-8859-1";
            // The unmodified URL is kept for the actual request; url itself gets the parameters
            // appended only for signing.
            string requestUrl = url;
            // Takes the text after the first '=' of "status=<escaped>". Escaping has already
            // turned any '=' in the text into %3D, so this yields exactly the escaped status,
            // which goes into the multipart body still escaped.
            string statues = postData.Split('=').GetValue(1).ToString();
            postData += "&source=" + appKey;
            // This always holds once the source field has been appended.
            if (postData.Length > 0)
            {
                NameValueCollection qscoll = HttpUtility.ParseQueryString(postData);
                postData = "";
                foreach (string v in qscoll.AllKeys)
                {
                    if (postData.Length > 0)
                    {
                        postData += "&";
                    }

                    qscoll[v] = Uri.EscapeDataString(qscoll[v]);
                    qscoll[v] = UrlEncode(qscoll[v]);

                    postData += v + "=" + qscoll[v];
                }
                if (url.IndexOf("?") > 0)
                {
                    url += "&";
                }
                else
                {
                    url += "?";
                }
                url += postData;
            }

            // Header template for OAuth 1.0 HMAC-SHA1 credentials; the placeholders take the
            // consumer key, timestamp, nonce, token and signature, in that order.
            string oauthHeader = "OAuth oauth_consumer_key=\"{0}\", oauth_signature_method=\"HMAC-SHA1\"," +
                         "oauth_timestamp=\"{1}\", oauth_nonce=\"{2}\", oauth_version=\"1.0\", oauth_token=\"{3}\"," +
                         "oauth_signature=\"{4}\"";
            string timeStamp = GenerateTimeStamp();
            string nonce = GenerateNonce();
            string urlPath;
            string queryString;
            // The signature covers the status and source parameters appended to url above, even
            // though they travel in the multipart body rather than in the request address.
            string sig = GenerateSignature(new Uri(url), appKey, appSecret,
                                                 token, tokenSecret, method.ToString(),
                                                 timeStamp, nonce,
                                                 out urlPath, out queryString);
            // URL-encoding the signature protects its base64 '+', '/' and '=' inside the quoted
            // header value.
            sig = HttpUtility.UrlEncode(sig);
            // A new GUID per request serves as the multipart boundary, which must not occur inside
            // any part.
            Guid gid = Guid.NewGuid();
            var boundary = gid.ToString();
            var request =
                (HttpWebRequest)
                WebRequest.Create(requestUrl);

            request.PreAuthenticate = true;
            request.AllowWriteStreamBuffering = true;
            request.Method = method.ToString();
            request.UserAgent = @"Jakarta Commons-HttpClient/3.1";

            string authheader = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                      oauthHeader,
                                      appKey,
                                      timeStamp,
                                      nonce,
                                      token,
                                      sig);
            request.Headers.Add("Authorization", authheader);
            var boundaryLine = string.Format("--{0}", boundary);
            var endBoundaryLine = string.Format("--{0}--", boundary);
            var body = new StringBuilder();
            // The parts are status, then source, then the picture file; each starts with
            // "--boundary", and the body ends with "--boundary--".
            request.ContentType = string.Format("multipart/form-data; boundary={0}", boundary);
            body.AppendLine(boundaryLine);
            body.AppendLine(string.Format("Content-Disposition: form-data; name=\"{0}\"", "status"));
            body.AppendLine("Content-Type: text/plain; charset=US-ASCII");
            body.AppendLine("Content-Transfer-Encoding: 8bit");
            body.AppendLine();
            body.AppendLine(statues);

            body.AppendLine(boundaryLine);
            body.AppendLine(string.Format("Content-Disposition: form-data; name=\"{0}\"", "source"));
            body.AppendLine("Content-Type: text/plain; charset=US-ASCII");
            body.AppendLine("Content-Transfer-Encoding: 8bit");
            body.AppendLine();
            body.AppendLine(appKey);

            body.AppendLine(boundaryLine);
            // The file part's filename is the full local path as given.
            var fileDisposition = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"", "pic",
                                          filepath);
            // The whole file is read into memory and carried as Latin-1 text so it can be appended
            // to the StringBuilder along with the other parts.
            var fileContent =
                Encoding.GetEncoding(ENCODING_UTF8).GetString(File.ReadAllBytes(filepath));
            body.AppendLine(fileDisposition);
            body.AppendLine(@"Content-Type: application/octet-stream; charset=UTF-8");
            body.AppendLine(@"Content-Transfer-Encoding: binary");
            body.AppendLine();
            body.AppendLine(fileContent);
            body.AppendLine(endBoundaryLine);
            // Encoding the whole body with the same Latin-1 encoding gives back the file bytes
            // unchanged, and the escaped status is plain ASCII, which Latin-1 writes byte for
            // byte.
            var bodyBytes =
                Encoding.GetEncoding(ENCODING_UTF8).GetBytes(body.ToString());
            // ContentLength must equal the bytes written below.
            request.ContentLength = bodyBytes.Length;

            using (Stream requestStream =
                request.GetRequestStream())
            {
                try
                {
                    requestStream.Write(bodyBytes, 0, bodyBytes.Length);
                }
                catch
                {
                    throw;
                }
            }

            // The reply is read only after the using block has closed the request stream.
            return readResponse(request);
        }
    }
}
