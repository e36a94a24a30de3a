namespace HMS.Main.External
{
    /// <summary>
    /// The settings the web interface works with while the service runs. They start from the
    /// saved settings; the service window sets them when the user changes them.
    /// </summary>
    public static class HomeMediaSettings
    {
        public static bool ENABLE_WEB_INTERFACE { get; set; } = Properties.Settings.Default.ENABLE_WEB_INTERFACE;

        /// <summary>
        /// The name of the folder in ./template whose style sheets make the pages.
        /// </summary>
        public static string TEMPLATE { get; set; } = Properties.Settings.Default.TEMPLATE;
    }
}
