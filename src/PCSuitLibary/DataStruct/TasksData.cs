/*
 * Holds one task's display state: its type, status, progress text, which action icons to show, the
 * content it works on, and any security verdicts from AppMarketUpgrade. TaskContent can be
 * duplicated with Clone.
 */
using System.Collections.Generic;
using PCSuitLibary.Model;

namespace PCSuitLibary.DataStruct
{
    public class TasksData
    {

        /// <summary>
        /// 主类型
        /// </summary>
        public TaskTypeID.TasksType type = TaskTypeID.TasksType.Invalid;

        /// <summary>
        /// A new task starts as Processing, not New.
        /// </summary>
        public TaskTypeID.TasksStatus status = TaskTypeID.TasksStatus.Processing;

        public string state;
        public string title; //标题
        public string action;

        public string id;

        public string message;
        public string percentage;
        public string speed;

        //是否显示取消图标
        public bool isShowCancelIcon;
        //是否显示重试图标
        public bool isShowRetryIcon;
        //是否显示启动图标
        public bool isShowStartIcon;

        /// <summary>
        /// May be null; no content is created here.
        /// </summary>
        public TaskContent dataContent;

        public List<AppMarketUpgrade.SecurityInfo> secInfo;
    }

    public class TaskContent : System.ICloneable
    {
        public enum Type
        {
            Local,
            Network,
            NotSet
        }

        public string title;
        public string path;
        public long size;
        public bool isSuccessFinished;
        public TaskContent.Type type = Type.NotSet;

        /// <summary>
        /// This is a shallow copy: the value fields are copied, and the title and path strings
        /// refer to the same objects as in the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone() as object;
        }
    }
}
