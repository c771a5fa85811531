namespace PCSuitLibary.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class ResourcesWeibo {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal ResourcesWeibo() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PCSuitLibary.Properties.ResourcesWeibo", typeof(ResourcesWeibo).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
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
        
        internal static string WeiBo_Login_Except {
            get {
                return ResourceManager.GetString("WeiBo_Login_Except", resourceCulture);
            }
        }
        
        internal static string WeiBo_Login_NoNetwork {
            get {
                return ResourceManager.GetString("WeiBo_Login_NoNetwork", resourceCulture);
            }
        }
        
        internal static string WeiBo_Login_Null {
            get {
                return ResourceManager.GetString("WeiBo_Login_Null", resourceCulture);
            }
        }
        
        internal static string WeiBo_Login_Unknown {
            get {
                return ResourceManager.GetString("WeiBo_Login_Unknown", resourceCulture);
            }
        }
        
        internal static string WeiBo_Login_Wrong {
            get {
                return ResourceManager.GetString("WeiBo_Login_Wrong", resourceCulture);
            }
        }
        
        internal static string WeiBo_Send_Except {
            get {
                return ResourceManager.GetString("WeiBo_Send_Except", resourceCulture);
            }
        }
        
        internal static string WeiBo_Send_NoLogin {
            get {
                return ResourceManager.GetString("WeiBo_Send_NoLogin", resourceCulture);
            }
        }
        
        internal static string WeiBo_Send_NoNetwork {
            get {
                return ResourceManager.GetString("WeiBo_Send_NoNetwork", resourceCulture);
            }
        }
        
        internal static string WeiBo_Send_Null {
            get {
                return ResourceManager.GetString("WeiBo_Send_Null", resourceCulture);
            }
        }
        
        internal static string WeiBo_Send_Unknown {
            get {
                return ResourceManager.GetString("WeiBo_Send_Unknown", resourceCulture);
            }
        }
        
        internal static string WeiBo_Send_Wrong {
            get {
                return ResourceManager.GetString("WeiBo_Send_Wrong", resourceCulture);
            }
        }
        
        internal static string WeiBo_Norvitec_Phone {
            get {
                return ResourceManager.GetString("WeiBo_Norvitec_Phone", resourceCulture);
            }
        }
        
        internal static string WeiBo_Norvitec_Tag {
            get {
                return ResourceManager.GetString("WeiBo_Norvitec_Tag", resourceCulture);
            }
        }
    }
}
