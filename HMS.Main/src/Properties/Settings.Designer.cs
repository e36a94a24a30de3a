namespace HMS.Main.Properties {
    
    
    /// <summary>
    /// The user settings of the service; public, because the service window and the service
    /// program read and write them.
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
        [global::System.Configuration.DefaultSettingValueAttribute("8080")]
        public int PORT {
            get {
                return ((int)(this["PORT"]));
            }
            set {
                this["PORT"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ENABLE_WIFI {
            get {
                return ((bool)(this["ENABLE_WIFI"]));
            }
            set {
                this["ENABLE_WIFI"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ENABLE_SECURITY {
            get {
                return ((bool)(this["ENABLE_SECURITY"]));
            }
            set {
                this["ENABLE_SECURITY"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AUTO_CONFIRM_CLIENTS {
            get {
                return ((bool)(this["AUTO_CONFIRM_CLIENTS"]));
            }
            set {
                this["AUTO_CONFIRM_CLIENTS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AUTO_ALLOW_CLIENTS {
            get {
                return ((bool)(this["AUTO_ALLOW_CLIENTS"]));
            }
            set {
                this["AUTO_ALLOW_CLIENTS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ENABLE_BALLOON {
            get {
                return ((bool)(this["ENABLE_BALLOON"]));
            }
            set {
                this["ENABLE_BALLOON"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ENABLE_WEB_INTERFACE {
            get {
                return ((bool)(this["ENABLE_WEB_INTERFACE"]));
            }
            set {
                this["ENABLE_WEB_INTERFACE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("default")]
        public string TEMPLATE {
            get {
                return ((string)(this["TEMPLATE"]));
            }
            set {
                this["TEMPLATE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PROGRAM_STARTED_ONCE {
            get {
                return ((bool)(this["PROGRAM_STARTED_ONCE"]));
            }
            set {
                this["PROGRAM_STARTED_ONCE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool START_SERVICE_MINIMIZED {
            get {
                return ((bool)(this["START_SERVICE_MINIMIZED"]));
            }
            set {
                this["START_SERVICE_MINIMIZED"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ENABLE_DEBUG_MODE {
            get {
                return ((bool)(this["ENABLE_DEBUG_MODE"]));
            }
            set {
                this["ENABLE_DEBUG_MODE"] = value;
            }
        }
    }
}
