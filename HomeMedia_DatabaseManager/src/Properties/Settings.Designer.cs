namespace HomeMedia_DatabaseManager.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public bool SCAN_LOCAL_COVERS {
            get {
                return ((bool)(this["SCAN_LOCAL_COVERS"]));
            }
            set {
                this["SCAN_LOCAL_COVERS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        [global::System.Configuration.DefaultSettingValueAttribute("en_TMDb")]
        public string GRABBER {
            get {
                return ((string)(this["GRABBER"]));
            }
            set {
                this["GRABBER"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.o" +
            "rg/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <s" +
            "tring>*.avi</string>\r\n  <string>*.divx</string>\r\n  <string>*.mkv</string>\r\n  <" +
            "string>*.mpeg</string>\r\n  <string>*.mpg</string>\r\n  <string>*.ts</string>\r\n  <s" +
            "tring>*.wmv</string>\r\n</ArrayOfString>")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public global::System.Collections.Specialized.StringCollection VIDEO_EXTENSIONS {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["VIDEO_EXTENSIONS"]));
            }
            set {
                this["VIDEO_EXTENSIONS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public string LAST_IMPORT_MP_DB {
            get {
                return ((string)(this["LAST_IMPORT_MP_DB"]));
            }
            set {
                this["LAST_IMPORT_MP_DB"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public string LAST_IMPORT_THUMBS {
            get {
                return ((string)(this["LAST_IMPORT_THUMBS"]));
            }
            set {
                this["LAST_IMPORT_THUMBS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public string LAST_IMPORT_TV_DB {
            get {
                return ((string)(this["LAST_IMPORT_TV_DB"]));
            }
            set {
                this["LAST_IMPORT_TV_DB"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public string SERIES_LANGUAGE {
            get {
                return ((string)(this["SERIES_LANGUAGE"]));
            }
            set {
                this["SERIES_LANGUAGE"] = value;
            }
        }
        
        /// <summary>
        /// The address of TheTVDB's site (its API and mirror list), used by TheTVDB.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.thetvdb.com")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public string THETVDB_URL {
            get {
                return ((string)(this["THETVDB_URL"]));
            }
            set {
                this["THETVDB_URL"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public bool LOAD_EPISODE_IMG {
            get {
                return ((bool)(this["LOAD_EPISODE_IMG"]));
            }
            set {
                this["LOAD_EPISODE_IMG"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public bool TAKE_FIRST_MATCH {
            get {
                return ((bool)(this["TAKE_FIRST_MATCH"]));
            }
            set {
                this["TAKE_FIRST_MATCH"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public int MANUAL_IMPORT_DOUBLE_CLICK {
            get {
                return ((int)(this["MANUAL_IMPORT_DOUBLE_CLICK"]));
            }
            set {
                this["MANUAL_IMPORT_DOUBLE_CLICK"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public bool MOVIE_AUTOSAVE {
            get {
                return ((bool)(this["MOVIE_AUTOSAVE"]));
            }
            set {
                this["MOVIE_AUTOSAVE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.o" +
            "rg/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <s" +
            "tring>*.aac</string>\r\n  <string>*.ac3</string>\r\n  <string>*.mp3</string>\r\n  <s" +
            "tring>*.ogg</string>\r\n  <string>*.ra</string>\r\n  <string>*.wav</string>\r\n  <str" +
            "ing>*.wma</string>\r\n</ArrayOfString>")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public global::System.Collections.Specialized.StringCollection AUDIO_EXTENSIONS {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["AUDIO_EXTENSIONS"]));
            }
            set {
                this["AUDIO_EXTENSIONS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public bool GRAB_TAGS {
            get {
                return ((bool)(this["GRAB_TAGS"]));
            }
            set {
                this["GRAB_TAGS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public bool SWITCH_MOVIE_TAB {
            get {
                return ((bool)(this["SWITCH_MOVIE_TAB"]));
            }
            set {
                this["SWITCH_MOVIE_TAB"] = value;
            }
        }
        
        /// <summary>
        /// The address of the Discogs API, used by Discogsv2.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://api.discogs.com")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public string DISCOGS_URL {
            get {
                return ((string)(this["DISCOGS_URL"]));
            }
            set {
                this["DISCOGS_URL"] = value;
            }
        }
        
        /// <summary>
        /// The address of the backdrop site, used by Htbackdrops.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://htbackdrops.org")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public string HTBACKDROPS_URL {
            get {
                return ((string)(this["HTBACKDROPS_URL"]));
            }
            set {
                this["HTBACKDROPS_URL"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_HTBACKDROPS_API_KEY")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public string HTBACKDROPS_API_KEY {
            get {
                return ((string)(this["HTBACKDROPS_API_KEY"]));
            }
            set {
                this["HTBACKDROPS_API_KEY"] = value;
            }
        }
        
        /// <summary>
        /// The address of The Movie Database's API (version 3), used by TMDBGrabber.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api.themoviedb.org/3/")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public string TMDB_URL {
            get {
                return ((string)(this["TMDB_URL"]));
            }
            set {
                this["TMDB_URL"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_TMDB_API_KEY")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(PortableSettingsProvider))]
        public string TMDB_API_KEY {
            get {
                return ((string)(this["TMDB_API_KEY"]));
            }
            set {
                this["TMDB_API_KEY"] = value;
            }
        }
    }
}
