/*
 * Process-wide login flag and login name, kept in one lazily created instance behind static
 * methods. ChangeLoginStatus stores the flag and raises LoginStatusChanged synchronously on the
 * calling thread; for CloudApi, that is its worker thread.
 */
using System;
using System.Runtime.CompilerServices;

namespace DALMEVIA.PCSuit.CloudCommunicate {
    public class LoginStatusEventArgs : EventArgs {
        public int code;
        public String message;
    }

    public class LoginStatus {

        private static LoginStatus mInstance;

        private Boolean mHasLogin;
        public event EventHandler<LoginStatusEventArgs> LoginStatusChanged;

        private String mLoginName;


        /** 获取管理对象 */
        private static LoginStatus GetInstance() {
            if (mInstance == null) {
                mInstance = new LoginStatus();
            }
            return mInstance;
        }

        /** 修改当前对象的登录状态 */
        private void ChangeMyLoginStatus(Boolean hasLogin) {
            mHasLogin = hasLogin;
            // The event fires on every call, even when the flag does not change; code is 1 for
            // logged in and 0 otherwise.
            if (LoginStatusChanged != null)
            {
                LoginStatusChanged(this, new LoginStatusEventArgs() { code = hasLogin ? 1 : 0, message = "Status changed" });
            } 
        }

        /** 获取 是否已经登录 */

        public static bool GetLoginStatus() {
            LoginStatus ls = GetInstance();
            return ls.mHasLogin;
        }

        /** 修改 是否已经登录 */

        public static void ChangeLoginStatus(bool hasLogin) {
            LoginStatus ls = GetInstance();
            ls.ChangeMyLoginStatus(hasLogin);
        }

        /** 增加一个监听者 */
        public static void AddLoginStatusListener(EventHandler<LoginStatusEventArgs> Listener) {
            // A listener stays registered until removed; removing one that was never added has no
            // effect.
            LoginStatus.GetInstance().LoginStatusChanged += Listener;
        }

        /** 删除一个监听者 */
        public static void RemoveLoginStatusListener(EventHandler<LoginStatusEventArgs> Listener) {
            LoginStatus.GetInstance().LoginStatusChanged -= Listener;
        }

        /** 设置登录用户名 */
        public static void SetLoginName(String LoginName) {
            // CloudApi sets this before a login attempt, so it names the last attempted account,
            // not necessarily a logged-in one.
            GetInstance().mLoginName = LoginName;
        }

        /** 获取登录用户名 */
        public static String GetLoginName() {
            return GetInstance().mLoginName;
        }

       
    }
}
