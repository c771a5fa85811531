namespace DALMEVIA.PCSuit.Properties {
    /// <summary>
    ///   The device and adb messages (ResourceCommunication.resx); each INSTALL_* code that adb prints
    ///   is the name of its message.
    /// </summary>
    internal class ResourceCommunication {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("DALMEVIA.PCSuit.Properties.ResourceCommunication", typeof(ResourceCommunication).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static string DEVICE_IDENTIFY_STORAGE {
            get {
                return ResourceManager.GetString("DEVICE_IDENTIFY_STORAGE", resourceCulture);
            }
        }
        
        internal static string INSTALL_FAILED_UNKOWNED_ERROR {
            get {
                return ResourceManager.GetString("INSTALL_FAILED_UNKOWNED_ERROR", resourceCulture);
            }
        }
    }
}
