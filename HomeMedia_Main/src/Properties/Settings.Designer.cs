namespace HomeMedia_Main.Properties {
    
    
    /// <summary>
    /// The user settings of the shared library; public, because the programs read and write them.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int DEFAULT_LANGUAGE_ID {
            get {
                return ((int)(this["DEFAULT_LANGUAGE_ID"]));
            }
            set {
                this["DEFAULT_LANGUAGE_ID"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double SD_MINIMUM {
            get {
                return ((double)(this["SD_MINIMUM"]));
            }
            set {
                this["SD_MINIMUM"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public double SD_MAXIMUM {
            get {
                return ((double)(this["SD_MAXIMUM"]));
            }
            set {
                this["SD_MAXIMUM"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ALBUM_ARTIST_IS_ARTIST {
            get {
                return ((bool)(this["ALBUM_ARTIST_IS_ARTIST"]));
            }
            set {
                this["ALBUM_ARTIST_IS_ARTIST"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FOLDER_IS_MOVIETITLE {
            get {
                return ((bool)(this["FOLDER_IS_MOVIETITLE"]));
            }
            set {
                this["FOLDER_IS_MOVIETITLE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n" +
            "<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n" +
            "  <string>&lt;series&gt;.s&lt;season&gt;e&lt;episode&gt;.&lt;title&gt;.&lt;extension&gt;</string>\r\n" +
            "  <string>&lt;series&gt;.s&lt;season&gt;e&lt;episode&gt;.&lt;extension&gt;</string>\r\n" +
            "  <string>&lt;series&gt;.&lt;season&gt;x&lt;episode&gt;.&lt;title&gt;.&lt;extension&gt;</string>\r\n" +
            "  <string>&lt;series&gt;.&lt;season&gt;x&lt;episode&gt;.&lt;extension&gt;</string>\r\n" +
            "</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection EPISODE_REGEX {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["EPISODE_REGEX"]));
            }
            set {
                this["EPISODE_REGEX"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool BUILT_IN_REGEX {
            get {
                return ((bool)(this["BUILT_IN_REGEX"]));
            }
            set {
                this["BUILT_IN_REGEX"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en")]
        public string LANGUAGE {
            get {
                return ((string)(this["LANGUAGE"]));
            }
            set {
                this["LANGUAGE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.media-server.example/android/version.php?p=hm")]
        public string VERSION_URL {
            get {
                return ((string)(this["VERSION_URL"]));
            }
            set {
                this["VERSION_URL"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.youtube.com/")]
        public string YOUTUBE_URL {
            get {
                return ((string)(this["YOUTUBE_URL"]));
            }
            set {
                this["YOUTUBE_URL"] = value;
            }
        }
    }
}
