/*
 * Defines numeric codes for contact operations, task kinds and task states, which TasksData uses.
 * Every value is set explicitly, so the order in the source does not follow numeric order.
 */
namespace PCSuitLibary.DataStruct
{
    public class TaskTypeID
    {

        /// <summary>
        /// 联系人
        /// </summary>
        public enum ContackTypeTaskID
        {
            /// <summary>
            /// 查询联系人
            /// </summary>
            Query = 1,

            /// <summary>
            /// 更新
            /// </summary>
            Update = 2,

            /// <summary>
            /// 删除
            /// </summary>
            Delete = 3,

            /// <summary>
            /// Values 4 and 5 are not defined here; the group membership operations take 6 and 7.
            /// </summary>
            RemoveGroupMember = 6,
            AddGroupMember = 7,
            Invalid = -1
        }

        public enum TasksType
        {
            /// <summary>
            /// 联系人
            /// </summary>
            Contact = 1,

            /// <summary>
            /// 短信
            /// </summary>
            Sms = 2,

            /// <summary>
            /// 本地应用
            /// </summary>
            Local_App = 3,

            /// <summary>
            /// 应用市场应用
            /// </summary>
            Market_App = 4,
            /// <summary>
            /// Unknow_App is 13, one past Photo_Internet (12), even though it is listed among the
            /// app kinds.
            /// </summary>
            Unknow_App = 13,

            /// <summary>
            /// 本地音乐
            /// </summary>
            Music_Local = 5,

            /// <summary>
            /// 网络音乐
            /// </summary>
            Music_Internet = 6,

            /// <summary>
            /// 视频
            /// </summary>
            Video = 7,

            /// <summary>
            /// 导入联系人
            /// </summary>
            ContactImport = 8,

            /// <summary>
            /// 本地电子书
            /// </summary>
            EBook_Local = 9,

            /// <summary>
            /// 在线电子书
            /// </summary>
            EBook_Internet = 10,

            /// <summary>
            /// 本地图片
            /// </summary>
            Photo_Local = 11,

            /// <summary>
            /// 在线图片
            /// </summary>
            Photo_Internet = 12,

            /// <summary>
            /// Invalid is -1 here, as in the other two enums; TasksData uses it as the starting
            /// type.
            /// </summary>
            Invalid = -1
        }

        public enum TasksStatus
        {
            /// <summary>
            /// New is 0, so it is what an uninitialised TasksStatus field holds; TasksData starts
            /// its status at Processing instead.
            /// </summary>
            New = 0,
            Failed = 1,
            Success = 2,
            Paused = 3,
            Processing = 4,
            Invalid = -1
        }
    }
}
