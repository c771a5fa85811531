using System;

namespace PCSuitLibary.DataStruct
{
    /// <summary>
    /// One message record. Type and ReadState start as NotSet (-1) until they are filled in.
    /// </summary>
    public class SMS : IDAttribute
    {
        /// <summary>
        /// Values are not continuous: 4 is not used, and Undelivered is 5.
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// 未设置
            /// </summary>
            NotSet = -1,
            /// <summary>
            /// 收件箱
            /// </summary>
            Received = 1,

            /// <summary>
            /// 已发送
            /// </summary>
            Sent = 2,
            /// <summary>
            /// 草稿箱
            /// </summary>
            Draft = 3,
            /// <summary>
            /// 发送失败
            /// </summary>
            Undelivered = 5,
            /// <summary>
            /// 待发送
            /// </summary>
            SendPending = 6,
        }

        public enum ReadState
        {
            /// <summary>
            /// 未设置
            /// </summary>
            NotSet = -1,
            /// <summary>
            /// 未读
            /// </summary>
            UnRead = 0,

            /// <summary>
            /// 已读
            /// </summary>
            Read = 1,
        }

        /// <summary>
        /// 号码
        /// </summary>
        public string address;

        /// <summary>
        /// 联系人
        /// </summary>
        public string person;

        /// <summary>
        /// 时间
        /// </summary>
        public DateTime date;

        /// <summary>
        /// 是否阅读
        /// </summary>
        public ReadState read;

        /// <summary>
        /// 送达状态
        /// </summary>
        public string status;

        /// <summary>
        /// 短信类型(是否发送)
        /// </summary>
        public Type type;

        /// <summary>
        /// 标题
        /// </summary>
        public string subject;

        /// <summary>
        /// 内容
        /// </summary>
        public string body;

        /// <summary>
        /// 信箱
        /// </summary>
        public string thread_id;

        /// <summary>
        /// Marks a multimedia message carried in the same record.
        /// </summary>
        public bool isMMS;

        /// <summary>
        /// 当前会话的条数
        /// </summary>
        public int count;

        public SMS()
        {
            this.read = ReadState.NotSet;
            this.type = Type.NotSet;
        }
    }
}
