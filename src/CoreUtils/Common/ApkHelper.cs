/*
 * Maps Android permission names to descriptions for an app list. A fixed dictionary holds the
 * known permissions. GetPermissionsDescription walks the given list in order and pairs each name
 * with its table entry, or with the name itself when the table has none.
 */
using System.Collections.Generic;

namespace CoreUtils.Common
{
    /// <summary>
    /// What an app's Android permissions mean, for the app list.
    /// </summary>
    public static class ApkHelper
    {
        /// <summary>
        /// One permission name paired with its description, as GetPermissionsDescription returns
        /// it.
        /// </summary>
        public class PermissionDescription
        {
            public string permission;
            public string description;
        }

        /// <summary>
        /// Keys are matched exactly and case-sensitively by the dictionary's default string
        /// comparer, so a name that differs only in case is described by its own name.
        /// </summary>
        private static readonly Dictionary<string, string> mDescriptions = new Dictionary<string, string>
        {
            { "android.permission.INTERNET", "访问网络" },
            { "android.permission.READ_CONTACTS", "读取联系人" },
            { "android.permission.WRITE_CONTACTS", "修改联系人" },
            { "android.permission.READ_SMS", "读取短信" },
            { "android.permission.SEND_SMS", "发送短信" },
            { "android.permission.CALL_PHONE", "拨打电话" },
            { "android.permission.READ_PHONE_STATE", "读取手机状态" },
            { "android.permission.ACCESS_FINE_LOCATION", "精确定位" },
            { "android.permission.CAMERA", "拍照" },
            { "android.permission.WRITE_EXTERNAL_STORAGE", "修改SD卡内容" },
        };

        /// <summary>
        /// One description a permission; a permission not in the table is described by its own name.
        /// </summary>
        public static List<PermissionDescription> GetPermissionsDescription(List<string> permissions)
        {
            List<PermissionDescription> list = new List<PermissionDescription>();
            // A null list gives an empty list, never null. A name that appears twice in the input
            // gets two entries, in input order.
            if (permissions == null)
                return list;
            foreach (string permission in permissions)
            {
                string description;
                if (!mDescriptions.TryGetValue(permission, out description))
                    description = permission;
                list.Add(new PermissionDescription { permission = permission, description = description });
            }
            return list;
        }
    }
}
