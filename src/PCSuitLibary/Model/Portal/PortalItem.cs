using System.Collections.Generic;


namespace PCSuitLibary.Model.Portal
{
    /// <summary>
    /// 资讯数据属性基类
    /// </summary>
    public class PortalItem
    {
        /// <summary>
        /// ID
        /// </summary>
        public long id;

        /// <summary>
        /// 连续ID
        /// </summary>
        public long rootid;

        /// <summary>
        /// 资讯名称
        /// </summary>
        public string name;

        /// <summary>
        /// 视频标题，当下载量改变时，标题和下载数分开存贮
        /// </summary>
        public string Title;

        /// <summary>
        /// 资讯URL
        /// </summary>
        public string url;

        /// <summary>
        /// 资讯分类
        /// </summary>
        public bool isroot;

        /// <summary>
        /// 是否最新
        /// </summary>
        public bool isnew;

        /// <summary>
        /// 是否热门
        /// </summary>
        public bool ishot;

        /// <summary>
        /// 是否是默认显示
        /// </summary>
        public bool isdefault;

        /// <summary>
        /// 是否可编辑
        /// </summary>
        public bool editable;

        /// <summary>
        /// 上一次本地下载量
        /// </summary>
        public int AmountLocal;

        /// <summary>
        /// Item count reported by the remote video service; -1 when it is unknown.
        /// </summary>
        public int AmountRemote;

        public PortalItem Clone()
        {
            return (PortalItem)MemberwiseClone();
        }
    }

    /// <summary>
    /// 分类数据结构
    /// </summary>
    public class PortalCategory : PortalItem
    {
        /// <summary>
        /// 该分类下的子数据
        /// </summary>
        public List<PortalItem> subDatas;

        /// <summary>
        /// 是否有子项
        /// </summary>
        public bool hasSubdata;

        /// <summary>
        /// 是否展开
        /// </summary>
        public bool isExpand;

        /// <summary>
        /// 是否禁用
        /// </summary>
        public bool disabled;

        /// <summary>
        /// 构造
        /// </summary>
        public PortalCategory()
        {
            // Categories start out expanded.
            isExpand = true;
        }
    }

    /// <summary>
    /// These values are also used as element names in the portal XML file.
    /// </summary>
    class PortalType
    {
        /// <summary>
        /// 音乐资讯
        /// </summary>
        internal const string MUSIC = "music";

        /// <summary>
        /// 视频资讯
        /// </summary>
        internal const string VIDEO = "video";

        /// <summary>
        /// 短信资讯
        /// </summary>
        internal const string SMS = "sms";

        /// <summary>
        /// 铃声
        /// </summary>
        internal const string RING = "ring";

        /// <summary>
        /// 应用
        /// </summary>
        internal const string APP = "appman";

        /// <summary>
        /// 电子书资讯
        /// </summary>
        internal const string EBOOK = "ebook";

        /// <summary>
        /// 欢迎页资讯
        /// </summary>
        internal const string WELCOME = "welcome";
    }
}
