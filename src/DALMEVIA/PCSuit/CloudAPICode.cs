/*
 * Status codes that the cloud service returns in the code field of a reply. CloudApi compares them
 * to decide results and login state, and CloudAPICodeMsg maps each one to user-facing text.
 * SUCCESS is the general success code, while the login call reports LOGIN_SUCCESS instead, so each
 * success check must pick the right one.
 */
namespace DALMEVIA.PCSuit {
    /// <summary>
    /// The values are const so they can serve as switch labels in GetAPICodeDescription. A reply
    /// without a code field deserializes to 0, which is FAIL. With ACCOUNT_LOCKED, msg holds a wait
    /// time in milliseconds, which the login path turns into text. LOGIN_REQUIRED from any API
    /// marks the client logged out. UNDEFINED maps to an empty description, and unlisted codes map
    /// to a fixed fallback string.
    /// </summary>
    public class CloudAPICode {

        ///////API返回的状态码///////
        /// <summary>
        /// 未定义
        /// </summary>
        public const int UNDEFINED = -1;
        /// <summary>
        /// API执行失败
        /// </summary>
        public const int FAIL = 0;
        /// <summary>
        /// API执行成功
        /// </summary>
        public const int SUCCESS = 1;
        /// <summary>
        /// 服务器内部SQL错误
        /// </summary>
        public const int INTERNAL_SQL_ERROR = 8;
        /// <summary>
        /// 服务器内部JSON解析错误
        /// </summary>
        public const int INTERNAL_JSON_ERROR = 9;
        /// <summary>
        /// API调用的参数不完整
        /// </summary>
        public const int INFOMATION_INCOMPLETE = 110;
        /// <summary>
        /// API执行出错
        /// </summary>
        public const int API_PROCESS_ERROR = 1000;
        /// <summary>
        /// 需要登录后才可继续操作
        /// </summary>
        public const int LOGIN_REQUIRED = 2000;
        /// <summary>
        /// 登录成功
        /// </summary>
        public const int LOGIN_SUCCESS = 2001;
        /// <summary>
        /// 密码不正确
        /// </summary>
        public const int INCORRECT_PASSWORD = 2100;
        /// <summary>
        /// 账号未激活
        /// </summary>
        public const int ACCOUNT_NOT_VERIFIED = 2101;
        /// <summary>
        /// 账号问题不存在，请先激活帐户
        /// </summary>
        public const int ACCOUNT_QUESTION_NOT_EXIST = 2102;
        /// <summary>
        /// 账号已经存在
        /// </summary>
        public const int REG_ACCOUNT_EXISTS = 3000;
        /// <summary>
        /// 无效的安全问题或安全答案
        /// </summary>
        public const int REG_INVALID_QA = 3001;
        /// <summary>
        /// 账号不存在
        /// </summary>
        public const int REG_ACCOUNT_NOTEXISTS = 3002;
        /// <summary>
        /// 验证码无效
        /// </summary>
        public const int REG_ACCOUNT_INVALID_KEY = 3003;
        /// <summary>
        /// 账号不能重复验证
        /// </summary>
        public const int REG_ACCOUNT_VERIFIED = 3004;
        /// <summary>
        /// 账号不存在
        /// </summary>
        public const int ACCOUNT_NOT_EXIST = 3005;
        /// <summary>
        /// 注册的账号或密码无效
        /// </summary>
        public const int REG_INVALID_LOGIN_OR_PASSWORD = 3006;
        /// <summary>
        /// 无效的校验码
        /// </summary>
        public const int INVALID_CAPTCHA = 3010;
        /// <summary>
        /// 验证码无效
        /// </summary>
        public const int INVALID_VERIFICATION = 3020;
        /// <summary>
        /// 安全答案输入错误
        /// </summary>
        public const int INVALID_ANSWER = 3030;

        /// <summary>
        /// 账户被冻结
        /// </summary>
        public const int ACCOUNT_LOCKED = 3888;
        /// <summary>
        /// 服务器社交网络连接出错
        /// </summary>
        public const int SNS_CONNECT_ERROR = 9000;
        /// <summary>
        /// 服务器社交网络连接初始化出错
        /// </summary>
        public const int SNS_CONNECT_INIT_ERROR = 9999;
        /// <summary>
        /// 没有拥有该社交网络账号
        /// </summary>
        public const int SNS_OWNERSHIP_ERROR = 10000;
        /// <summary>
        /// 无效的社交网络类型
        /// </summary>
        public const int SNS_INVALID_TYPE = 10001;
        /// <summary>
        /// 社交网络登录失败
        /// </summary>
        public const int SNS_LOGIN_ERROR = 10002;
        /// <summary>
        /// 已经拥有该SNS账号
        /// </summary>
        public const int SNS_ALREADY_HAS = 10003;
    }
}
