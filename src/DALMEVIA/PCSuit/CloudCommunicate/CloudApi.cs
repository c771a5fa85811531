/*
 * Client for the cloud HTTP API. Every call goes through CallCloudAPI, which picks a server by the
 * API name's prefix and POSTs a form with the API name, optional stored key, JSON parameters and
 * agent. It parses the JSON reply into CloudReturnData and returns null on any transport or parse
 * error. The Do* methods run it on a new thread per call, each pairing a constructor that sets one
 * callback with the thread method that reads it, and they invoke that callback on the worker
 * thread. Login results update CommunicateSettings and the LoginStatus singleton.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using DALMEVIA.PCSuit.Properties;

namespace DALMEVIA.PCSuit.CloudCommunicate {
    public class CloudApi {
        /// <summary>
        /// Sent as the agent form field on every request.
        /// </summary>
        public const string API_AGENT = "pcclient";

        /** Auth API地址 */
        public const string API_AUTH = "auth.";
        public const string SERVER_AUTH_API_URL = "http://203.0.113.10/auth/api";

        public const string API_AUTH_LOGIN = "auth.Login";
        public const string API_AUTH_LOGOUT = "auth.Logout";
        public const string API_AUTH_REGISTER = "auth.Register";
        public const string API_AUTH_VERIFYACCOUNT = "auth.VerifyAccount";
        public const string API_AUTH_REQUESTREGISTRATIONKEY = "auth.RequestRegistrationKey";
        public const string API_AUTH_GETCAPTCHA = "auth.GetCaptcha";
        public const string API_AUTH_REQUESTRECOVERYKEY = "auth.RequestRecoveryKey";
        public const string API_AUTH_GETQUESTION = "auth.GetQuestion";
        public const string API_AUTH_RECOVERPASSWORD = "auth.RecoverPassword";
        public const string API_AUTH_CHANGEPASSWORD = "auth.ChangePassword";
        public const string API_AUTH_CHANGEQA = "auth.ChangeQA";
        public const string API_AUTH_CHANGEPQA = "auth.ChangePQA";
        public const string API_AUTH_VERIFYKEY = "auth.VerifyKey";

        /** SNS API地址 */
        public const string API_SNS = "sns.";
        public const string SERVER_SNS_API_URL = "http://192.168.2.83:9080/sns/api";

        public const string API_SNS_ADDACCOUNT = "sns.AddAccount";
        public const string API_SNS_EDITACCOUNT = "sns.EditAccount";
        public const string API_SNS_REMOVEACCOUNT = "sns.RemoveAccount";
        public const string API_SNS_GETACCOUNTS = "sns.GetAccounts";
        public const string API_SNS_GETFRIENDS = "sns.GetFriends";
        public const string API_SNS_GETBINDINGS = "sns.GetBindings";
        public const string API_SNS_UPLOADCONTACTS = "sns.UploadContacts";
        public const string API_SNS_UPLOADBINDINGS = "sns.UploadBindings";
        public const string API_SNS_AUTOBIND = "sns.AutoBind";

        /** Video API地址 */
        public const string API_VIDEO = "video.";
        public const string SERVER_VIDEO_API_URL = "http://203.0.113.10/video/api";
        public const string API_VIDEO_DLL_URL = "http://203.0.113.10/video/GetVideoDllDownloadPath";

        /** Video API地址 */
        public const string API_VIDEO_ADDRESS = "video.videoServerApi";

        /** Market API地址 */
        public const string API_MARKET = "market.";
        /// <summary>
        /// These are static fields rather than constants, so they can be reassigned at run time;
        /// CreatRequest reads the current market URL on each call.
        /// </summary>
        public static string API_MARKET_PCMARKET = "market.PCMarket";
        public static string SERVER_MARKET_API_URL = "http://client.yingyonghui.com/market/api";

        public const string SERVER_HTTP_URL = "http://203.0.113.10";

        /** API接口名称和参数是分开的 */
        private String Api;
        /// <summary>
        /// These fields hold one call's request data; a constructor fills them and the worker
        /// thread reads them later.
        /// </summary>
        private Boolean UseKey;

        private String Param;

        /** 返回的回调 */
        private ApiCallback Callback;
        /// <summary>
        /// Only the callback matching the chosen constructor is set and the others stay null, so
        /// each instance must run the thread method that uses its own callback.
        /// </summary>
        private LoginCallback LoginCB;
        private GetCaptchaCallback GetCaptchaCB;
        private CheckCloudKeyCallback CheckCloudKeyCB; 

        public delegate void ApiCallback(CloudReturnData crd);
        public delegate void LoginCallback(Boolean success, int code, String errMsg);
        public delegate void GetCaptchaCallback(CaptchaInfo ci);
        public delegate void CheckCloudKeyCallback(Boolean ok);

        /** 通用API函数 */
        public CloudApi(String Api, Boolean UseKey, String Param, ApiCallback Callback) {
            this.Api = Api;
            this.UseKey = UseKey;
            this.Param = Param;
            this.Callback = Callback;
        }

        /** 登录API的专用函数 */
        public CloudApi(String Api, Boolean UseKey, String Param, LoginCallback LoginCB) {
            this.Api = Api;
            this.UseKey = UseKey;
            this.Param = Param;
            this.LoginCB = LoginCB;
        }

        /** 获取验证码API的专用函数 */
        public CloudApi(String Api, Boolean UseKey, String Param, GetCaptchaCallback GetCaptchaCB) {
            this.Api = Api;
            this.UseKey = UseKey;
            this.Param = Param;
            this.GetCaptchaCB = GetCaptchaCB;
        }

        /** 重新验证Key接口专用函数 */
        public CloudApi(String Api, Boolean UseKey, String Param, CheckCloudKeyCallback CheckCloudKeyCB) {
            this.Api = Api;
            this.UseKey = UseKey;
            this.Param = Param;
            this.CheckCloudKeyCB = CheckCloudKeyCB;
        }

        /** 异步调用接口 通用 */
        public static void DoCallApi(String Api, Boolean UseKey, String Param, ApiCallback Callback) {
            // The callback gets null when the request or reply parsing fails. new Thread creates a
            // foreground thread, so the process stays alive until the call finishes.
            CloudApi api = new CloudApi(Api, UseKey, Param, Callback);
            var t = new Thread(api.ThreadMain);
            t.Start();
        }

        /** 异步调用登录接口 */
        public static void DoCloudLogin(String account, String password, LoginCallback Callback) {
            // The name is recorded before the server answers, so it holds the attempted account
            // even when login fails.
            LoginStatus.SetLoginName(account);
            // A null account or password becomes an empty string, so the JSON always carries both
            // fields.
            CloudApi api = new CloudApi(API_AUTH_LOGIN, false, Newtonsoft.Json.JsonConvert.SerializeObject(new { login = account ?? "", password = password ?? "" }), Callback);
            var t = new Thread(api.LoginThreadMain);
            t.Start();
        }

        /** 异步调用登录接口 */
        public static void DoCloudLogin(String account, String password,String captcha,String hash, LoginCallback Callback)
        {
            LoginStatus.SetLoginName(account);
            // Same as the two-field login, adding captcha and hash fields, each defaulting to an
            // empty string.
            CloudApi api = new CloudApi(API_AUTH_LOGIN, false, Newtonsoft.Json.JsonConvert.SerializeObject(new { login = account ?? "", password = password ?? "", captcha = captcha ?? "", hash = hash ?? "" }), Callback);
            var t = new Thread(api.LoginThreadMain);
            t.Start();
        }

        /** 异步调用获取验证码接口 */
        public static void DoGetCaptcha(GetCaptchaCallback Callback) {
            // The captcha call takes no parameters and no key, so an empty JSON object is sent.
            CloudApi api = new CloudApi(API_AUTH_GETCAPTCHA, false, "{}", Callback);
            var t = new Thread(api.GetCaptchaThreadMain);
            t.Start();
        }

        /** 异步调用重新验证Key接口 */
        public static void DoCheckCloudKey(CheckCloudKeyCallback Callback) {
            // UseKey true sends the stored CloudKey for the server to check.
            CloudApi api = new CloudApi(API_AUTH_VERIFYKEY, true, "{}", Callback);
            var t = new Thread(api.CheckCloudKeyThreadMain);
            t.Start();
        }

        private void ThreadMain() {
            var crd = CallCloudAPI(Api, UseKey, Param);
            Callback(crd);
        }

        private void LoginThreadMain() {
            var crd = CallCloudAPI(Api, UseKey, Param);
            if (crd == null) {
                // A null reply means no usable response; -1 marks this client-side failure and
                // differs from every server code.
                LoginCB(false, -1, "网络连接出错");
                return;
            }
            if (crd.code == CloudAPICode.LOGIN_SUCCESS) {
                // data arrives as a parsed JSON object, so it is turned back into text and read
                // again as the login payload holding the key. The key is saved before the callback
                // runs, so the callback can rely on it.
                var data = Newtonsoft.Json.JsonConvert.DeserializeObject<CloudReturnLoginData>(crd.data.ToString());
                CommunicateSettings.Default.CloudKey = data.key;
                CommunicateSettings.Default.Save();
                LoginCB(true, 0, "登录成功");
            } else if (crd.code == CloudAPICode.ACCOUNT_LOCKED) {
                // For a locked account, msg must hold an integer count of milliseconds; int.Parse
                // throws on anything else.
                String message = CloudAPICodeMsg.GetAPICodeDescription(crd.code) + ",请在" + GetTimeDescription(int.Parse(crd.msg)) + "后登陆!";
                LoginCB(false, crd.code, message);
            } else {
                LoginCB(false, crd.code, CloudAPICodeMsg.GetAPICodeDescription(crd.code));
            }
        }

        /// <summary>
        /// Uses integer division to step down through seconds, minutes and hours, and stops at the
        /// first unit below its limit. For 5400000: 5400 seconds, then 90 minutes, then 1, giving
        /// "1小时".
        /// </summary>
        private String GetTimeDescription(int ms) {
            if (ms < 1000) return ms + "毫秒";
            ms = ms/1000;
            if (ms < 60) return ms + "秒钟";
            ms = ms/60;
            if (ms < 60) return ms + "分钟";
            ms = ms/60;
            if (ms < 24) return ms + "小时";
            ms = ms/24;
            return ms + "天";
        }

        private  void GetCaptchaThreadMain() {
            CloudReturnData crd = CallCloudAPI(Api, UseKey, Param);
            // Every failure, including a null reply, reaches the callback as null, so callers must
            // check for it.
            if (crd != null && crd.code == CloudAPICode.SUCCESS) {
                CaptchaInfo ci = Newtonsoft.Json.JsonConvert.DeserializeObject<CaptchaInfo>(crd.data.ToString());
                GetCaptchaCB(ci);
            } else {
                GetCaptchaCB(null);
            }
        }

        private void CheckCloudKeyThreadMain() {
            var crd = CallCloudAPI(Api, UseKey, Param);
            // A missing reply and any code other than SUCCESS both report false.
            if (crd == null) {
                CheckCloudKeyCB(false);
                return;
            }
            if (crd.code == CloudAPICode.SUCCESS) {
                CheckCloudKeyCB(true);
            } else {
                CheckCloudKeyCB(false);
            }
        }

        /** 验证是否已经登录 */
        public static Boolean CheckCloudKey() {
            // Synchronous: blocks on a network round trip, except when no key is stored, in which
            // case it returns false without calling the server.
            String Key = CommunicateSettings.Default.CloudKey;
            if (String.IsNullOrEmpty(Key)) return false;
            var crd = CallCloudAPI(API_AUTH_VERIFYKEY, true, "{}");
            if (crd == null) return false;
            if (crd.code != CloudAPICode.SUCCESS) return false;
            return true;
        }

        /** 获取已保存的Cloud Key */
        public static String GetCloudKey() {
            // Validates the key with the server first, so each call costs a request and returns
            // null when the key is absent or rejected.
            if (!CheckCloudKey()) return null;
            return CommunicateSettings.Default.CloudKey;
        }

        /** 获取已保存的Cloud Account */
        public static CloudAccount GetCloudAccount() {
            CloudAccount res = new CloudAccount();
            res.account = CommunicateSettings.Default.CloudAccount;
            // The stored password is DPAPI-protected; it reads back as an empty string when it
            // cannot be decrypted.
            res.password = UnprotectPassword(CommunicateSettings.Default.CloudPassword);
            return res;
        }

        /** 保存数据 */
        public static void SetCloudSettings(String account, String password, String cloudKey) {
            // A null argument leaves that setting unchanged; Save runs in every case.
            if (account != null)
                CommunicateSettings.Default.CloudAccount = account;
            if (password != null)
                CommunicateSettings.Default.CloudPassword = ProtectPassword(password);
            if (cloudKey != null)
                CommunicateSettings.Default.CloudKey = cloudKey;
            CommunicateSettings.Default.Save();
        }

        /** 密码只以当前用户的DPAPI加密形式保存 */
        private static String ProtectPassword(String password) {
            // Null or empty passwords are stored unchanged, and UnprotectPassword passes them
            // straight back. Otherwise the UTF-8 bytes are encrypted for the current Windows user
            // and Base64-encoded to fit a string setting.
            if (String.IsNullOrEmpty(password)) return password;
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        /** 解密已保存的密码,无法解密时返回空串 */
        private static String UnprotectPassword(String saved) {
            if (String.IsNullOrEmpty(saved)) return saved;
            try {
                // Malformed Base64, or data protected under another user, makes this throw, so an
                // empty string is returned.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(saved), null, DataProtectionScope.CurrentUser));
            } catch (Exception) {
                return "";
            }
        }

        /** 创建一个HttpWebRequest */
        private static HttpWebRequest CreatRequest(String Api) {
            HttpWebRequest req = null;
            // IndexOf returning 0 means the name starts with that prefix; "auth.Login", for
            // example, goes to the auth server.
            if (Api.IndexOf(API_AUTH) == 0) {
                req = (HttpWebRequest) WebRequest.Create(SERVER_AUTH_API_URL);
            } else if (Api.IndexOf(API_SNS) == 0) {
                req = (HttpWebRequest) WebRequest.Create(SERVER_SNS_API_URL);
            } else if (Api.IndexOf(API_VIDEO) == 0) {
                req = (HttpWebRequest) WebRequest.Create(SERVER_VIDEO_API_URL);
            } else if (Api.IndexOf(API_MARKET) == 0) {
                req = (HttpWebRequest) WebRequest.Create(SERVER_MARKET_API_URL);
            } else {
                // CreatRequest runs before the try in CallCloudAPI, so this exception reaches the
                // caller instead of becoming a null result.
                throw new NotSupportedException();
            }
            return req;
        }

        /**
         * 调用Cloud的接口
         * 参数
         *  Api     : API的名称(如:Test.Hello)
         *  UseKey  : 是否使用Key
         *  Param   : Json格式的接口参数
         * 返回值
         *  云平台返回的对象
        **/
        public static CloudReturnData CallCloudAPI(String Api, Boolean UseKey, String Param) {
            HttpWebRequest req = CreatRequest(Api);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.UserAgent = "Pririlor PC-Client v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Every value is URL-encoded for the form body, so the JSON param may contain & or =.
            String postdata = "api=" + HttpUtility.UrlEncode(Api);
            // Without UseKey the key field is still sent, but empty.
            postdata = postdata + "&key=" + (UseKey ? HttpUtility.UrlEncode(CommunicateSettings.Default.CloudKey) : "");
            postdata = postdata + "&param=" + HttpUtility.UrlEncode(Param);
            postdata = postdata + "&agent=" + HttpUtility.UrlEncode(API_AGENT);
            byte[] bytes = Encoding.UTF8.GetBytes(postdata);
            try {
                req.ContentLength = bytes.Length;
                using (Stream reqstream = req.GetRequestStream()) {
                    reqstream.Write(bytes, 0, bytes.Length);
                    using (var resp = (HttpWebResponse) req.GetResponse()) {
                        using (Stream respStream = resp.GetResponseStream()) {
                            using (var respReader = new StreamReader(respStream)) {
                                String respHtml = respReader.ReadToEnd();
                                // Json.NET fills code, data and msg from the reply. A literal null
                                // reply yields null here, which TryChangeLogin treats as logged
                                // out.
                                CloudReturnData crd = Newtonsoft.Json.JsonConvert.DeserializeObject<CloudReturnData>(respHtml);
                                //尝试修改状态
                                TryChangeLogin(Api, crd);
                                return crd;
                            }
                        }
                    }
                }
            } catch (Exception e) {
                // Network errors, HTTP error statuses and JSON errors all end here. The login
                // state is left as it was, because TryChangeLogin is skipped.
                LogEx.TRACE("[Cloud]", "An error during call cloud:" + e.Message);
                return null;
            }
        }

        /** 通过API调用和返回数据尝试改变登录状态 */

        private static void TryChangeLogin(String Api, CloudReturnData crd) {
            if (crd == null) {
                LoginStatus.ChangeLoginStatus(false);
                return;
            }
            // Any API answering LOGIN_REQUIRED marks the client logged out, not only auth calls.
            if (crd.code == CloudAPICode.LOGIN_REQUIRED) {
                LoginStatus.ChangeLoginStatus(false);
            }
            // LOGIN_SUCCESS counts only for the login API and SUCCESS only for logout; any other
            // code leaves the status as it is.
            if (crd.code == CloudAPICode.LOGIN_SUCCESS && Api == API_AUTH_LOGIN) {
                LoginStatus.ChangeLoginStatus(true);
            }
            if (crd.code == CloudAPICode.SUCCESS && Api == API_AUTH_LOGOUT) {
                LoginStatus.ChangeLoginStatus(false);
            }
        }

        /// <summary>
        /// Only the general SUCCESS code counts, so a login reply's LOGIN_SUCCESS returns false
        /// here.
        /// </summary>
        public static Boolean ApiSuccess(CloudReturnData rtnData) {
            if (rtnData == null) return false;
            if (rtnData.code != CloudAPICode.SUCCESS) return false;
            return true;
        }

        /** 自动登录 失败返回false，成功返回true */

        public static bool CloudLogin(string account, string password) {
            // Synchronous counterpart of DoCloudLogin. The try also catches a missing data field
            // or a bad payload, so every failure becomes false. Unlike the threaded login, it does
            // not record the login name.
            try {
                CloudReturnData crd = CallCloudAPI(API_AUTH_LOGIN, false, Newtonsoft.Json.JsonConvert.SerializeObject(new { login = account ?? "", password = password ?? "" }));
                if (crd == null) return false;
                if (crd.code != CloudAPICode.LOGIN_SUCCESS) return false;
                var crdl = Newtonsoft.Json.JsonConvert.DeserializeObject<CloudReturnLoginData>(crd.data.ToString());
                CommunicateSettings.Default.CloudKey = crdl.key;
                CommunicateSettings.Default.Save();
                return true;
            } catch (Exception) {
                return false;
            }
        }

        /** 记住账号,密码,并开启自动登录功能 */
        public static void CloudRemember(String account, String password) {
            // The password is stored protected, and AutoLogin is switched on in the same save.
            CommunicateSettings.Default.AutoLogin = true;
            CommunicateSettings.Default.CloudAccount = account;
            CommunicateSettings.Default.CloudPassword = ProtectPassword(password);
            CommunicateSettings.Default.Save();
        }

        /** 取消记住账号密码,并关闭自动登录功能 */
        public static void CloudNotRemember() {
            CommunicateSettings.Default.AutoLogin = false;
            // Empty strings are stored, and GetCloudAccount and DoAutoLogin read them back as
            // empty.
            CommunicateSettings.Default.CloudAccount = "";
            CommunicateSettings.Default.CloudPassword = "";
            CommunicateSettings.Default.Save();
        }

        /** 进行自动登录 */

        public static void DoAutoLogin(LoginCallback callback) {
            String account = CommunicateSettings.Default.CloudAccount;
            // Reads the remembered account, decrypts the password and reuses the threaded login,
            // so callback runs on the worker thread.
            String password = UnprotectPassword(CommunicateSettings.Default.CloudPassword);
            DoCloudLogin(account, password, callback);
        }
    }
}
