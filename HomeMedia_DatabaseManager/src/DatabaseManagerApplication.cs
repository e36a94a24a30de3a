/*
 * Starts the WPF application by creating and showing the DatabaseManager window during startup,
 * logging the failure instead of rethrowing it, and can restore that window when it is minimized.
 */
using System;
using System.Windows;

using HomeMedia_Main.logging;

namespace HomeMedia_DatabaseManager
{
    class DatabaseManagerApplication : Application
    {
        public DatabaseManager DbManager { get; private set; }

        public DatabaseManagerApplication()
        {
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            try {
                DbManager = new DatabaseManager();
                DbManager.Show();
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("On DatabaseManager Showing (DatabaseManagerApplication)", ex);
            }
        }

        /// <summary>
        /// Restores the Database Manager Window if it is minimized.
        /// </summary>
        public void ShowDbManagerWindow() {
            // Does nothing if startup failed and DbManager stayed null, or if the window is
            // already normal or maximized.
            if (DbManager != null && DbManager.WindowState == WindowState.Minimized) {
                DbManager.WindowState = WindowState.Normal;
            }
        }
    }
}
