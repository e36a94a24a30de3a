/*
 * Keeps one copy of the watcher running by using the Visual Basic single-instance application
 * framework. Main hooks UI-thread exception logging and starts the framework; the first launch
 * builds a WatcherApplication and runs it inside OnStartup, while later launches are redirected to
 * the running process, which brings its watcher window forward.
 */
using System;
using Microsoft.VisualBasic.ApplicationServices;

namespace HomeMedia_Watcher {

    class SingleInstanceManager : WindowsFormsApplicationBase {

        #region Construction

        public WatcherApplication App { get; private set; }

        public SingleInstanceManager() {
            IsSingleInstance = true;
        }

        #endregion

        #region Member Functions

        [STAThread]
        public static void Main(string[] args) {
            var manager = new SingleInstanceManager();
            // Subscribed before Run so exceptions on the UI thread are logged from the start.
            System.Windows.Forms.Application.ThreadException += manager.HandleUnhandledException;
            manager.Run(args);
        }

        public void HandleUnhandledException(object sender, System.Threading.ThreadExceptionEventArgs e) {
            try {
                Exception ex = e.Exception;
                HomeMedia_Main.logging.ErrorLogger.Log("Unhandled exception (Watcher)", ex);
                System.Threading.Thread.Sleep(100);
            }
            catch { }
        }

        protected override bool OnStartup(StartupEventArgs e) {
            App = new WatcherApplication();
            
            try {
                App.Run();
            }
            catch (Exception ex) {
                HomeMedia_Main.logging.ErrorLogger.Log("On Watcher Showing (WatcherApplication)", ex);
                System.Threading.Thread.Sleep(100);
            }
            
            // By now App.Run has returned, and false stops the framework from starting its own
            // startup, so the process ends.
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs) {
            try {
                base.OnStartupNextInstance(eventArgs);
                // App is assigned in OnStartup, and any failure here exits with code 1.
                App.Watcher.Activate();
                App.ShowWatcherWindow();
            }
            catch {
                Environment.Exit(1);
            }
        }

        #endregion

    }

}
