namespace HMS.Main.Properties {
    
    
    /// <summary>
    ///   The resources of the service. The icon is embedded as the file hms.ico beside this class
    ///   (a blank placeholder).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        internal Resources() {
        }
        
        /// <summary>
        ///   The icon of the service window and its tray icon; a new instance on each call.
        /// </summary>
        public static global::System.Drawing.Icon hms {
            get {
                using (global::System.IO.Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("HMS.Main.Properties.hms.ico")) {
                    return new global::System.Drawing.Icon(stream);
                }
            }
        }
    }
}
