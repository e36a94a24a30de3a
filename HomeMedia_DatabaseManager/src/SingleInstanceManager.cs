/*
 * Starts the Database Manager through the Visual Basic single-instance application base, so only
 * one process runs at a time. Main sets a handler for thread exceptions, then calls Run, which
 * calls OnStartup in the first process. OnStartup builds the application and blocks in App.Run
 * until it ends. A later launch calls OnStartupNextInstance in the first process, which brings the
 * existing window forward.
 */
using System;
using System.Threading;
using Microsoft.VisualBasic.ApplicationServices;
using System.Windows.Forms;

namespace HomeMedia_DatabaseManager
{
    // Show the Database Manager when another instance is initialized
    class SingleInstanceManager : WindowsFormsApplicationBase
    {
        public DatabaseManagerApplication App { get; private set; }

        public SingleInstanceManager()
        {
            // The flag must be set before Run for the base class to route later launches to this
            // process.
            IsSingleInstance = true;
        }

        [STAThread]
        public static void Main(String[] args)
        {
            var mParent = new SingleInstanceManager();
            // The handler is attached before Run so exceptions on the Windows Forms thread are
            // logged from the start.
            System.Windows.Forms.Application.ThreadException += new ThreadExceptionEventHandler(mParent.HandleUnhandledException);
            mParent.Run(args);
        }

        public void HandleUnhandledException(object sender, ThreadExceptionEventArgs e)
        {
            try
            {
                Exception ex = e.Exception;
                HomeMedia_Main.logging.ErrorLogger.Log("Unhandled exception (DatabaseManager)", ex);
                Thread.Sleep(100);
            }
            catch
            {
                // Absolutely Nothing!
            }
        }

        protected override bool OnStartup(StartupEventArgs e)
        {
            App = new DatabaseManagerApplication();

            try
            {
                App.Run();
            }
            catch (Exception ex)
            {
                HomeMedia_Main.logging.ErrorLogger.Log("On DatabaseManager Showing (DatabaseManagerApplication)", ex);
                Thread.Sleep(100);
            }

            // App.Run has already returned here, and returning false stops the base class from
            // starting its own message loop.
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            try
            {
                // Base handled (MSDN) - Show the Database Manager Application
                base.OnStartupNextInstance(eventArgs);
                // Depends on App having been set by OnStartup in this process.
                App.DbManager.Activate();
                App.ShowDbManagerWindow();
            }
            catch
            {
                // On any failure while showing the window, the process exits with code 1.
                Environment.Exit(1);
            }
        }
    }
}
