namespace PCSuitLibary.Properties {
    /// <summary>
    ///   一个强类型的资源类，用于查找本地化的字符串等。
    /// </summary>
    // 此类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
    // 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
    // (以 /str 作为命令选项)，或重新生成 VS 项目。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ResourceLibary {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ResourceLibary() {
        }

        /// <summary>
        ///   返回此类使用的缓存的 ResourceManager 实例。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PCSuitLibary.Properties.ResourceLibary", typeof(ResourceLibary).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   使用此强类型资源类，为所有资源查找
        ///   重写当前线程的 CurrentUICulture 属性。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   查找本地化字符串。
        /// </summary>
        internal static string Album {
            get {
                return ResourceManager.GetString("Album", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 所有用户 的本地化字符串。
        /// </summary>
        internal static string All_Account_Name {
            get {
                return ResourceManager.GetString("All_Account_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找软件推荐条目地址的本地化字符串。
        /// </summary>
        internal static string App_Recommend_Item_Url {
            get {
                return ResourceManager.GetString("App_Recommend_Item_Url", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找软件推荐用户地址的本地化字符串。
        /// </summary>
        internal static string App_Recommend_User_Url {
            get {
                return ResourceManager.GetString("App_Recommend_User_Url", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 软件信息获取失败！ 的本地化字符串。
        /// </summary>
        internal static string App_Retrieve_Failed {
            get {
                return ResourceManager.GetString("App_Retrieve_Failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 软件信息获取失败，是否重试？ 的本地化字符串。
        /// </summary>
        internal static string App_Retrieve_Failed_Retry {
            get {
                return ResourceManager.GetString("App_Retrieve_Failed_Retry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找软件评分地址的本地化字符串。
        /// </summary>
        internal static string App_Score_Url {
            get {
                return ResourceManager.GetString("App_Score_Url", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找本地化字符串。
        /// </summary>
        internal static string Camera {
            get {
                return ResourceManager.GetString("Camera", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找企业版自动登录检查地址的本地化字符串。
        /// </summary>
        internal static string CheckAutoUpdateEntServerAddress {
            get {
                return ResourceManager.GetString("CheckAutoUpdateEntServerAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找自动登录检查地址的本地化字符串。
        /// </summary>
        internal static string CheckAutoUpdateServerAddress {
            get {
                return ResourceManager.GetString("CheckAutoUpdateServerAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 文件读取失败，请确保文件存在或联系生产商。 的本地化字符串。
        /// </summary>
        internal static string Contact_Import_Read_Failed {
            get {
                return ResourceManager.GetString("Contact_Import_Read_Failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 正在读取联系人文件。 的本地化字符串。
        /// </summary>
        internal static string Contact_Import_Reading {
            get {
                return ResourceManager.GetString("Contact_Import_Reading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 导入联系人失败 的本地化字符串。
        /// </summary>
        internal static string Contact_Importing_Error {
            get {
                return ResourceManager.GetString("Contact_Importing_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 导入联系人 的本地化字符串。
        /// </summary>
        internal static string Contact_Importing_Title {
            get {
                return ResourceManager.GetString("Contact_Importing_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 同事 的本地化字符串。
        /// </summary>
        internal static string Coworkers_Group_Text {
            get {
                return ResourceManager.GetString("Coworkers_Group_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找数据上传地址的本地化字符串。
        /// </summary>
        internal static string DataUploadAddress {
            get {
                return ResourceManager.GetString("DataUploadAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 betel 的本地化字符串。
        /// </summary>
        internal static string DEVICE_IDENTIFY_STORAGE {
            get {
                return ResourceManager.GetString("DEVICE_IDENTIFY_STORAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 网络异常 的本地化字符串。
        /// </summary>
        internal static string Error_Network {
            get {
                return ResourceManager.GetString("Error_Network", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 家人 的本地化字符串。
        /// </summary>
        internal static string Family_Group_Text {
            get {
                return ResourceManager.GetString("Family_Group_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 朋友 的本地化字符串。
        /// </summary>
        internal static string Friends_Group_Text {
            get {
                return ResourceManager.GetString("Friends_Group_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 删除图片失败！ 的本地化字符串。
        /// </summary>
        internal static string Image_Delete_Failed {
            get {
                return ResourceManager.GetString("Image_Delete_Failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 修改图片属性失败！ 的本地化字符串。
        /// </summary>
        internal static string Image_Edit_Failed {
            get {
                return ResourceManager.GetString("Image_Edit_Failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 查询图片失败！ 的本地化字符串。
        /// </summary>
        internal static string Image_Query_Failed {
            get {
                return ResourceManager.GetString("Image_Query_Failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 设置壁纸失败！ 的本地化字符串。
        /// </summary>
        internal static string Image_Set_Wallpaper_Failed {
            get {
                return ResourceManager.GetString("Image_Set_Wallpaper_Failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找日志上传地址的本地化字符串。
        /// </summary>
        internal static string LogUploadAddress {
            get {
                return ResourceManager.GetString("LogUploadAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 我的联系人 的本地化字符串。
        /// </summary>
        internal static string My_Contacts_Group_Text {
            get {
                return ResourceManager.GetString("My_Contacts_Group_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 读取 dataset 失败 的本地化字符串。
        /// </summary>
        internal static string Received_DataTable_Null {
            get {
                return ResourceManager.GetString("Received_DataTable_Null", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找本地化字符串。
        /// </summary>
        internal static string SDCard {
            get {
                return ResourceManager.GetString("SDCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 操作失败！ 的本地化字符串。
        /// </summary>
        internal static string Unsuccess_Operation {
            get {
                return ResourceManager.GetString("Unsuccess_Operation", resourceCulture);
            }
        }
    }
}
