using System;
using System.Windows;
using System.Windows.Threading;
using HomeMedia_Main.logging;

namespace HomeMedia_Watcher
{
    class WatcherApplication : Application
    {
        public Watcher Watcher { get; private set; }

        public WatcherApplication()
        {

        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            try
            {
                // If building or showing the window throws, the error is logged and the
                // application shuts down, as no window will ever close it.
                this.Watcher = new Watcher();
                this.Watcher.Show();
            }
            catch (Exception exc)
            {
                ErrorLogger.Log("On Watcher Showing (WatcherApplication)", exc);
                this.Shutdown(1);
            }
        }

        public void ShowWatcherWindow()
        {
            // This only restores a minimized window; it neither creates a missing window nor
            // activates it.
            if (this.Watcher != null && this.Watcher.WindowState == WindowState.Minimized)
            {
                this.Watcher.WindowState = WindowState.Normal;
            }
        }
    }
}
