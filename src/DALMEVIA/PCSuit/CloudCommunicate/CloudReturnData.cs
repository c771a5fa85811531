/*
 * Data shapes for the cloud API's JSON replies and the remembered account, plus the mapping from
 * status codes to user-facing text. Json.NET fills the public fields by name. The untyped data
 * field is read again as text into CloudReturnLoginData or CaptchaInfo, depending on the call.
 */
using System;

namespace DALMEVIA.PCSuit.CloudCommunicate {
    /**
     * 
     * 云平台返回的数据
     * 
     **/
    public class CloudReturnData {
        /// <summary>
        /// Missing fields keep their defaults, so code is 0, which CloudAPICode names FAIL, and
        /// data is null.
        /// </summary>
        public int code;
        /// <summary>
        /// Json.NET stores whatever JSON sits under data as its own token object, whose ToString
        /// gives back JSON text for a second deserialization.
        /// </summary>
        public Object data;
        public string msg;
    }

    /**
     * 
     * 云平台返回的数据中，data域的登录数据。关于登录的接口，只返回该内容
     * 
     **/
    public class CloudReturnLoginData {
        /// <summary>
        /// The session key that the login call returns; CloudApi saves it as CloudKey and sends it
        /// on keyed calls.
        /// </summary>
        public string key;
    }

    /**
     * 
     * 云平台登录时用来保存账户和密码的结构体
     * 
     **/
    public class CloudAccount {
        /// <summary>
        /// CloudApi.GetCloudAccount fills password with the decrypted value, not the stored
        /// protected form.
        /// </summary>
        public string account, password;
    }

    /**
     * 
     * 云平台返回的验证码信息
     * 
     **/
    public class CaptchaInfo {
        /// <summary>
        /// Filled from the data of a SUCCESS reply to the captcha call; CloudApi passes null
        /// instead when that call fails.
        /// </summary>
        public string hash;
        public string url;
    }

    /** 
     * 
     * 云平台返回的控制码所对应的信息
     * 
     **/
    public class CloudAPICodeMsg {
        /**
         * 
         * 获取指定的控制代码对应的信息
         * 
         **/
        public static string GetAPICodeDescription(int ApiCode) {
            // Codes without a case fall through to the fixed fallback text, and UNDEFINED alone
            // maps to an empty string. Two pairs of codes share one text each:
            // REG_ACCOUNT_NOTEXISTS with ACCOUNT_NOT_EXIST, and REG_ACCOUNT_INVALID_KEY with
            // INVALID_VERIFICATION.
            switch (ApiCode) {
                case CloudAPICode.UNDEFINED: return "";
                case CloudAPICode.FAIL: return "API执行失败";
                case CloudAPICode.SUCCESS: return "API执行成功";
                case CloudAPICode.INTERNAL_SQL_ERROR: return "服务器内部SQL错误";
                case CloudAPICode.INTERNAL_JSON_ERROR: return "服务器内部JSON解析错误";
                case CloudAPICode.INFOMATION_INCOMPLETE: return "API调用的参数不完整";
                case CloudAPICode.API_PROCESS_ERROR: return "API执行出错";
                case CloudAPICode.LOGIN_REQUIRED: return "需要登录后才可继续操作";
                case CloudAPICode.LOGIN_SUCCESS: return "登录成功";
                case CloudAPICode.INCORRECT_PASSWORD: return "密码不正确";
                case CloudAPICode.ACCOUNT_NOT_VERIFIED: return "账号未激活";
                case CloudAPICode.ACCOUNT_QUESTION_NOT_EXIST: return "账号问题不存在，请先激活帐户";
                case CloudAPICode.REG_ACCOUNT_EXISTS: return "账号已经存在";
                case CloudAPICode.REG_INVALID_QA: return "无效的安全问题或安全答案";
                case CloudAPICode.REG_ACCOUNT_NOTEXISTS: return "账号不存在";
                case CloudAPICode.REG_ACCOUNT_INVALID_KEY: return "验证码无效";
                case CloudAPICode.REG_ACCOUNT_VERIFIED: return "账号不能重复验证";
                case CloudAPICode.ACCOUNT_NOT_EXIST: return "账号不存在";
                case CloudAPICode.REG_INVALID_LOGIN_OR_PASSWORD: return "注册的账号或密码无效";
                case CloudAPICode.INVALID_CAPTCHA: return "无效的校验码";
                case CloudAPICode.INVALID_VERIFICATION: return "验证码无效";
                case CloudAPICode.INVALID_ANSWER: return "安全答案输入错误";
                case CloudAPICode.ACCOUNT_LOCKED: return "账号被冻结";
                case CloudAPICode.SNS_CONNECT_ERROR: return "服务器社交网络连接出错";
                case CloudAPICode.SNS_CONNECT_INIT_ERROR: return "服务器社交网络连接初始化出错";
                case CloudAPICode.SNS_OWNERSHIP_ERROR: return "没有拥有该社交网络账号";
                case CloudAPICode.SNS_INVALID_TYPE: return "无效的社交网络类型";
                case CloudAPICode.SNS_LOGIN_ERROR: return "社交网络登录失败";
                case CloudAPICode.SNS_ALREADY_HAS: return "已经拥有该SNS账号";
            }
            return "未知的API Code";
        }
    }
}
