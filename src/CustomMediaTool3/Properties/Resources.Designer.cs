namespace CustomMediaTool3.Properties {
    
    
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
                    resourceMan = new global::System.Resources.ResourceManager("CustomMediaTool3.Properties.Resources", typeof(Resources).Assembly);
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
        ///   DX400 Custom Media Tool に類似しているローカライズされた文字列を検索します。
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
        ///   ICC profile (*.icc;*.icm)|*.icc;*.icm に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Com_IccFileFilter {
            get {
                return ResourceManager.GetString("Str_Com_IccFileFilter", resourceCulture);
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
        ///   No more media can be added (at most {0}). に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_ErrorAddMedia {
            get {
                return ResourceManager.GetString("Str_Msg_ErrorAddMedia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A base medium cannot be removed. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_ErrorCannotDelete {
            get {
                return ResourceManager.GetString("Str_Msg_ErrorCannotDelete", resourceCulture);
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
        ///   Two or more media have the same ID. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_ErrorDuplicate {
            get {
                return ResourceManager.GetString("Str_Msg_ErrorDuplicate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The last medium cannot be removed. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_ErrorEmpty {
            get {
                return ResourceManager.GetString("Str_Msg_ErrorEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The media ID must be a number. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_ErrorInput {
            get {
                return ResourceManager.GetString("Str_Msg_ErrorInput", resourceCulture);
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
        ///   Sending the paper definitions to the printer failed. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_ErrorProcess {
            get {
                return ResourceManager.GetString("Str_Msg_ErrorProcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The file could not be saved. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_ErrorSave {
            get {
                return ResourceManager.GetString("Str_Msg_ErrorSave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The medium was not updated. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_ErrorUpdate {
            get {
                return ResourceManager.GetString("Str_Msg_ErrorUpdate", resourceCulture);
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
        ///   Remove the selected medium? に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_QDelete {
            get {
                return ResourceManager.GetString("Str_Msg_QDelete", resourceCulture);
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
        ///   The file was saved. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_Save {
            get {
                return ResourceManager.GetString("Str_Msg_Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The medium was updated. に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Msg_Update {
            get {
                return ResourceManager.GetString("Str_Msg_Update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pattern 3.5 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Print_Pattern1 {
            get {
                return ResourceManager.GetString("Str_Print_Pattern1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Pattern 8 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string Str_Print_Pattern2 {
            get {
                return ResourceManager.GetString("Str_Print_Pattern2", resourceCulture);
            }
        }
    }
}
