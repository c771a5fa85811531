using System;

namespace DALMEVIA.PCSuit.CloudCommunicate {
    /**
     * 
     * 云平台返回的数据
     * 
     **/
    public class CloudReturnData {
        public int code;
        public Object data;
        public string msg;
    }

    /**
     * 
     * 云平台返回的数据中，data域的登录数据。关于登录的接口，只返回该内容
     * 
     **/
    public class CloudReturnLoginData {
        public string key;
    }

    /**
     * 
     * 云平台登录时用来保存账户和密码的结构体
     * 
     **/
    public class CloudAccount {
        public string account, password;
    }

    /**
     * 
     * 云平台返回的验证码信息
     * 
     **/
    public class CaptchaInfo {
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
            switch (ApiCode) {
                case -1: return "";
                case 0: return "API执行失败";
                case 1: return "API执行成功";
                case 8: return "服务器内部SQL错误";
                case 9: return "服务器内部JSON解析错误";
                case 110: return "API调用的参数不完整";
                case 1000: return "API执行出错";
                case 2000: return "需要登录后才可继续操作";
                case 2001: return "登录成功";
                case 2100: return "密码不正确";
                case 2101: return "账号未激活";
                case 2102: return "账号问题不存在，请先激活帐户";
                case 3000: return "账号已经存在";
                case 3001: return "无效的安全问题或安全答案";
                case 3002: return "账号不存在";
                case 3003: return "验证码无效";
                case 3004: return "账号不能重复验证";
                case 3005: return "账号不存在";
                case 3006: return "注册的账号或密码无效";
                case 3010: return "无效的校验码";
                case 3020: return "验证码无效";
                case 3030: return "安全答案输入错误";
                case 3888: return "账号被冻结";
                case 9000: return "服务器社交网络连接出错";
                case 9999: return "服务器社交网络连接初始化出错";
                case 10000: return "没有拥有该社交网络账号";
                case 10001: return "无效的社交网络类型";
                case 10002: return "社交网络登录失败";
                case 10003: return "已经拥有该SNS账号";
            }
            return "未知的API Code";
        }
    }
}
