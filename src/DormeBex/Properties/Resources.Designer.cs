namespace DormeBex.Properties {
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("DormeBex.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   SL-D1000 Paper Definition Tool に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_AppTitle {
            get {
                return ResourceManager.GetString("Str_AppTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Paper definition (*.paper)|*.paper に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Com_CMFileFilter {
            get {
                return ResourceManager.GetString("Str_Com_CMFileFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   create に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Com_Create {
            get {
                return ResourceManager.GetString("Str_Com_Create", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Export... に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Media_Export {
            get {
                return ResourceManager.GetString("Str_Media_Export", resourceCulture);
            }
        }
        
        /// <summary>
        ///   the paper definition file に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Media_File {
            get {
                return ResourceManager.GetString("Str_Media_File", resourceCulture);
            }
        }
        
        /// <summary>
        ///   No more media can be added (at most {0}). に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_ErrorAddMedia {
            get {
                return ResourceManager.GetString("Str_Msg_ErrorAddMedia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   At most {0} media can be enabled for the printer. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_ErrorCustomMedia {
            get {
                return ResourceManager.GetString("Str_Msg_ErrorCustomMedia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The paper definition file could not be loaded. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_ErrorLoadCustomMedia {
            get {
                return ResourceManager.GetString("Str_Msg_ErrorLoadCustomMedia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Could not {1} {0}. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_ErrorMainte {
            get {
                return ResourceManager.GetString("Str_Msg_ErrorMainte", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sending the paper definitions to the printer failed. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_ErrorProcess {
            get {
                return ResourceManager.GetString("Str_Msg_ErrorProcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Send the media settings to the printer? に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_QCustomMedia2 {
            get {
                return ResourceManager.GetString("Str_Msg_QCustomMedia2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Add a new medium with these settings? に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_QOverWrite {
            get {
                return ResourceManager.GetString("Str_Msg_QOverWrite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The file was imported. At most {0} media can be enabled. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_ResultLoadCustomMedia {
            get {
                return ResourceManager.GetString("Str_Msg_ResultLoadCustomMedia", resourceCulture);
            }
        }
    }
}
