/*
 * Keeps one signed-in microblog session in static fields and drives the shared OAuthSina instance
 * for login, login checks and posting. Login runs the PIN-based OAuth flow, copies the resulting
 * token pair, PIN and user id out of the OAuthSina instance, and can save them encrypted through
 * Config. IsLogin restores them from Config and copies them back into the instance before asking
 * for user info. The posting methods check for a stored token, build the text as header word,
 * status, optional device name and footer word, and hand it to OAuthSina. The header and footer
 * words are fetched once by background downloads, and the posting thread waits a fixed time for
 * them.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using CoreUtils.Common;

namespace PCSuitLibary.Model.WeiBo
{
    /// <summary>
    /// All members are static, so the session is process-wide and every call works on the same
    /// OAuthSina singleton.
    /// </summary>
    internal class SinaOAuth
    {
        private const string mHeaderWordLink = "http://static.norvitec.com/files/event/weibo/headerword.txt";
        private const string mFooterWordLink = "http://static.norvitec.com/files/event/weibo/footerword.txt";

        /// <summary>
        /// mUserPass holds the OAuth token secret, not the account password, and mUserPin holds the
        /// verifier PIN from GetPin.
        /// </summary>
        private static string mUserToken, mUserPass, mUserPin, mUserId, mUserInfo;
        private static string mTag, mFrom;
        /// <summary>
        /// A null value means the word has not been fetched yet; the download callbacks set it to
        /// the downloaded text or to a fallback.
        /// </summary>
        private static string mHeaderWord, mFooterWord;

        /// <summary>
        /// 错误消息
        /// </summary>
        public static string ErrorMessage;

        /// <summary>
        /// Reads the tag and device-prefix texts from resources, takes the OAuthSina singleton, and
        /// sets the Config key names that the mem_ methods use.
        /// </summary>
        static SinaOAuth()
        {
            mTag = PCSuitLibary.Properties.ResourcesWeibo.WeiBo_Norvitec_Tag;
            mFrom = PCSuitLibary.Properties.ResourcesWeibo.WeiBo_Norvitec_Phone;

            oauth = OAuthSina.GetInstance();

            WB_USER = "wbtoken";
            WB_PASS = "wbpass";
            WB_LOGN = "wbpin";
            WB_UID = "wbuid";
        }
        private static OAuthSina oauth;
        private static string WB_USER, WB_PASS, WB_LOGN, WB_UID;

        #region 对外接口

        /// <summary>
        /// 检测是否已登录
        /// </summary>
        /// <returns>检测成功返回用户信息</returns>
        internal static string IsLogin()
        {
            // If any of the four values is missing, they are reloaded from Config; after the
            // reload all four must be present, or the user counts as logged out.
            if (string.IsNullOrEmpty(mUserToken) || string.IsNullOrEmpty(mUserPass)
                || string.IsNullOrEmpty(mUserPin) || string.IsNullOrEmpty(mUserId))
            {
                //从配置中获取记忆信息
                mem_read();
            }
            if (string.IsNullOrEmpty(mUserToken) || string.IsNullOrEmpty(mUserPass)
                || string.IsNullOrEmpty(mUserPin) || string.IsNullOrEmpty(mUserId))
            {
                return null;
            }
            // User info is fetched once and cached. The stored values are pushed into the
            // singleton first because GetUserInfo signs with whatever it holds. A failed fetch
            // leaves mUserInfo null, so the next call tries again.
            if (string.IsNullOrEmpty(mUserInfo))
            {
                oauth.token = mUserToken;
                oauth.tokenSecret = mUserPass;
                oauth.Verifier = mUserPin;
                oauth.userId = mUserId;
                mUserInfo = oauth.GetUserInfo();
            }
            return mUserInfo;
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="remember">记住密码</param>
        /// <returns>登录成功返回用户信息</returns>
        internal static string Login(string username, string password, bool remember)
        {
            // doLogin returns null on any failure, leaving the stored session unchanged;
            // autoAccept is passed as true so the login is attempted.
            string userInfo = doLogin(username, password, true);
            if (!string.IsNullOrEmpty(userInfo))
            {
                // These values are read from the singleton, which doLogin has just filled through
                // GetPin and AccessTokenGet.
                mUserToken = oauth.token;
                mUserPass = oauth.tokenSecret;
                mUserPin = oauth.Verifier;
                mUserId = oauth.userId;
                mUserInfo = userInfo;
                if (remember)
                {
                    //将登录信息保存到配置
                    mem_write();
                }
            }
            return userInfo;
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        internal static void Logout()
        {
            // Clears the in-memory session and blanks the saved Config entries, which mem_read
            // then treats as absent; the singleton's token fields are not changed here.
            mUserToken = null;
            mUserPass = null;
            mUserPin = null;
            mUserId = null;
            mUserInfo = null;

            mem_clear();
        }

        /// <summary>
        /// 更新微博
        /// </summary>
        /// <param name="status">发送内容</param>
        /// <param name="showFrom">是否显示设备</param>
        /// <returns>成功 or 失败</returns>
        internal static string StatusUpdate(string status, bool showFrom)
        {
            // Only the token pair is checked here, not the PIN or the user id.
            if (string.IsNullOrEmpty(mUserToken) || string.IsNullOrEmpty(mUserPass))
            {
                ErrorMessage = PCSuitLibary.Properties.ResourcesWeibo.WeiBo_Send_Null;
                return null;
            }
            string from = null;
            // The device name is added only when showFrom is set, an Android device with a
            // physical device and a non-empty display name is connected, and that name does not
            // contain "emulator". The name is then prefixed with the mFrom resource text.
            if (showFrom
                && DALMEVIA.PCSuit.Network.ConnectionService.ConnectionMgr.GetInstance().GetDeviceMonitor().ConnectedAndroidDevice != null
                && DALMEVIA.PCSuit.Network.ConnectionService.ConnectionMgr.GetInstance().GetDeviceMonitor().ConnectedAndroidDevice.physicalDevice != null
                && !string.IsNullOrEmpty(DALMEVIA.PCSuit.Network.ConnectionService.ConnectionMgr.GetInstance().GetDeviceMonitor().ConnectedAndroidDevice.physicalDevice.DisplayName)
                && DALMEVIA.PCSuit.Network.ConnectionService.ConnectionMgr.GetInstance().GetDeviceMonitor().ConnectedAndroidDevice.physicalDevice.DisplayName.IndexOf("emulator") == -1)
            {
                from = DALMEVIA.PCSuit.Network.ConnectionService.ConnectionMgr.GetInstance().GetDeviceMonitor().ConnectedAndroidDevice.physicalDevice.DisplayName;
                from = mFrom + from;
            }
            string headerWord, footerWord;
            get_word(out headerWord, out footerWord);
            // A null device name or footer formats as empty text. For example, header "H", status
            // "hi", from null and an empty footer give "H hi  ".
            string concat = string.Format("{0} {1} {2} {3}",
                                          headerWord, status, from, footerWord);
            // Returns the API's reply text; network errors propagate from OAuthSina.
            return StatusesUpdate(concat);
        }


        /// <summary>
        /// 带图片微博发送
        /// </summary>
        /// <param name="status">微博本身文字内容</param>
        /// <param name="picfilename">上传的图片路径(物理路径)</param>
        /// <param name="showFrom">是否显示来源</param>
        /// <returns></returns>
        internal static string StatusUpload(string status, string picfilename, bool showFrom)
        {
            // Same checks and text building as StatusUpdate, but the picture file is posted along
            // with the text.
            if (string.IsNullOrEmpty(mUserToken) || string.IsNullOrEmpty(mUserPass))
            {
                ErrorMessage = PCSuitLibary.Properties.ResourcesWeibo.WeiBo_Send_Null;
                return null;
            }
            string from = null;
            if (showFrom
                && DALMEVIA.PCSuit.Network.ConnectionService.ConnectionMgr.GetInstance().GetDeviceMonitor().ConnectedAndroidDevice != null
                && DALMEVIA.PCSuit.Network.ConnectionService.ConnectionMgr.GetInstance().GetDeviceMonitor().ConnectedAndroidDevice.physicalDevice != null
                && !string.IsNullOrEmpty(DALMEVIA.PCSuit.Network.ConnectionService.ConnectionMgr.GetInstance().GetDeviceMonitor().ConnectedAndroidDevice.physicalDevice.DisplayName)
                && DALMEVIA.PCSuit.Network.ConnectionService.ConnectionMgr.GetInstance().GetDeviceMonitor().ConnectedAndroidDevice.physicalDevice.DisplayName.IndexOf("emulator") == -1)
            {
                from = DALMEVIA.PCSuit.Network.ConnectionService.ConnectionMgr.GetInstance().GetDeviceMonitor().ConnectedAndroidDevice.physicalDevice.DisplayName;
                from = mFrom + from;
            }
            string headerWord, footerWord;
            get_word(out headerWord, out footerWord);
            string concat = string.Format("{0} {1} {2} {3}",
                                          headerWord, status, from, footerWord);
            // picfilename must be a readable local path, because oAuthWebRequestWithPic reads the
            // whole file.
            return StatusesUpLoad(concat, picfilename);
        }
        #endregion

        #region 执行函数
        //根据PIN获取账号信息
        private static string otherLogin(string pin)
        {
            // Exchanges the PIN for an access token and user id and returns the user info JSON. A
            // null from GetUserInfo is returned as it is, without setting ErrorMessage.
            if (string.IsNullOrEmpty(pin))
            {
                return null;
            }
            //调用认证响应接口
            oauth.Verifier = pin;
            try
            {
                //调用接口获得token和tokenSecret
                oauth.AccessTokenGet();
                return oauth.GetUserInfo();
            }
            catch (Exception ex)
            {
                ErrorMessage = PCSuitLibary.Properties.ResourcesWeibo.WeiBo_Login_Except;
                return null;
            }

        }

        //执行登录操作
        private static string doLogin(string username, string passwd, bool autoAccept)
        {
            //用户名和密码不为空
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(passwd) || !autoAccept)
            {
                // A false autoAccept ends the login just as empty credentials do.
                return null;
            }
            //模拟授权获取pin码
            try
            {
                // GetPin first asks for a fresh request token, so an earlier token in the
                // singleton is replaced even when this login fails.
                string pin = oauth.GetPin(username, passwd);
                if (string.IsNullOrEmpty(pin))
                {
                    ErrorMessage = PCSuitLibary.Properties.ResourcesWeibo.WeiBo_Login_Except;
                    return null;
                }
                return otherLogin(pin);
            }
            catch (Exception ex)
            {
                // Any exception in the PIN or token steps maps to the same login error text.
                ErrorMessage = PCSuitLibary.Properties.ResourcesWeibo.WeiBo_Login_Except;
                return null;
            }
        }

        //使用OAuth协议上传图片(带文件)并发布新微博
        private static string StatusesUpLoad(string status, string picfilename)
        {
            return oauth.StatusesUpLoad(status, picfilename);
        }

        //使用OAuth协议更新用户微博
        private static string StatusesUpdate(string status)
        {
            return oauth.StatusesUpdate(status);
        }
        #endregion

        #region 记忆操作

        /// <summary>
        /// Values are loaded only when both the token and the secret were saved; the PIN and user
        /// id are decrypted alongside them.
        /// </summary>
        private static void mem_read()
        {
            string userToken = Config.GetConfigValue(WB_USER),
                         userPass = Config.GetConfigValue(WB_PASS),
                         userPin = Config.GetConfigValue(WB_LOGN),
                         userId = Config.GetConfigValue(WB_UID);
            if (!string.IsNullOrEmpty(userToken) && !string.IsNullOrEmpty(userPass))
            {
                mUserToken = Config.Decrypt(userToken);
                mUserPass = Config.Decrypt(userPass);
                mUserPin = Config.Decrypt(userPin);
                mUserId = Config.Decrypt(userId);
            }
        }

        private static void mem_write()
        {
            // Nothing is saved unless both values exist and both encrypt to non-empty text.
            if (!string.IsNullOrEmpty(mUserToken) && !string.IsNullOrEmpty(mUserPass))
            {
                string userToken = Config.Encrypt(mUserToken),
                        userPass = Config.Encrypt(mUserPass),
                        userPin = Config.Encrypt(mUserPin),
                        userId = Config.Encrypt(mUserId);
                if (!string.IsNullOrEmpty(userToken) && !string.IsNullOrEmpty(userPass))
                {
                    Config.SetConfigValue(WB_USER, userToken);
                    Config.SetConfigValue(WB_PASS, userPass);
                    Config.SetConfigValue(WB_LOGN, userPin);
                    Config.SetConfigValue(WB_UID, userId);
                }
            }
        }

        private static void mem_clear()
        {
            // Writing empty strings instead of removing the keys is enough, because mem_read
            // ignores empty values.
            Config.SetConfigValue(WB_USER, "");
            Config.SetConfigValue(WB_PASS, "");
            Config.SetConfigValue(WB_LOGN, "");
            Config.SetConfigValue(WB_UID, "");
        }

        #endregion

        #region 服务器端话语

        private static void get_word(out string header, out string footer)
        {
            // A download starts only for a word that is not yet cached, and both downloads can run
            // at the same time.
            bool flagDownload = false;
            if (mHeaderWord == null)
            {
                // Each download writes to a new temporary file, which the callbacks read once it
                // finishes.
                string tempfile = Path.GetTempFileName();
                DALMEVIA.PCSuit.Downloading.Downloader dl = new DALMEVIA.PCSuit.Downloading.Downloader(mHeaderWordLink, tempfile);
                dl.StateListener += headerwordDownload;
                dl.Start();
                flagDownload = true;
            }
            if (mFooterWord == null)
            {
                string tempfile = Path.GetTempFileName();
                DALMEVIA.PCSuit.Downloading.Downloader dl = new DALMEVIA.PCSuit.Downloading.Downloader(mFooterWordLink, tempfile);
                dl.StateListener += footerwordDownload;
                dl.Start();
                flagDownload = true;
            }
            // When any download was started, the caller blocks for a fixed 50 × 100 ms = 5
            // seconds, whether or not the downloads have finished; any word still missing falls
            // back below.
            if (flagDownload)
            {
                for (int i = 0; i < 50; i++)
                {
                    Thread.Sleep(100);
                }
            }
            // The header falls back to the mTag resource when absent. The footer may still be null
            // here, which string.Format renders as empty.
            header = string.IsNullOrEmpty(mHeaderWord) ? mTag : mHeaderWord;
            footer = mFooterWord;
        }

        /// <summary>
        /// Runs on each Downloader state change. On FINISHED the file is read as UTF-8 into the
        /// cache; on ERROR the tag is cached instead, so later posts do not download again. Other
        /// states leave the field null, so the next post starts a new download.
        /// </summary>
        private static void headerwordDownload(object sender, EventArgs e)
        {
            DALMEVIA.PCSuit.Downloading.DownloadState state = ((DALMEVIA.PCSuit.Downloading.Downloader)sender).State;
            if (state == DALMEVIA.PCSuit.Downloading.DownloadState.FINISHED)
            {
                using (StreamReader sr = new StreamReader(((DALMEVIA.PCSuit.Downloading.Downloader)sender).LocalFile, Encoding.UTF8))
                    mHeaderWord = sr.ReadToEnd();
            }
            else if (state == DALMEVIA.PCSuit.Downloading.DownloadState.ERROR)
            {
                mHeaderWord = mTag;
            }
        }

        /// <summary>
        /// Works like headerwordDownload, except that an error caches an empty footer.
        /// </summary>
        private static void footerwordDownload(object sender, EventArgs e)
        {
            DALMEVIA.PCSuit.Downloading.DownloadState state = ((DALMEVIA.PCSuit.Downloading.Downloader)sender).State;
            if (state == DALMEVIA.PCSuit.Downloading.DownloadState.FINISHED)
            {
                using (StreamReader sr = new StreamReader(((DALMEVIA.PCSuit.Downloading.Downloader)sender).LocalFile, Encoding.UTF8))
                    mFooterWord = sr.ReadToEnd();
            }
            else if (state == DALMEVIA.PCSuit.Downloading.DownloadState.ERROR)
            {
                mFooterWord = "";
            }
        }
        #endregion
    }
}
