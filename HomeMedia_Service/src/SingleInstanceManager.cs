using System;
using System.Threading;
using Microsoft.VisualBasic.ApplicationServices;

namespace HomeMedia_Service
{
    // Show the Service window when another instance is initialized
    class SingleInstanceManager : WindowsFormsApplicationBase
    {
        public ServiceApplication App { get; private set; }

        public SingleInstanceManager()
        {
            // A second launch is routed to OnStartupNextInstance in the running process instead of
            // starting another service.
            IsSingleInstance = true;
        }

        [STAThread]
        public static void Main(String[] args)
        {
            var mParent = new SingleInstanceManager();
            // Registered before Run so errors in the Forms message loop are logged.
            System.Windows.Forms.Application.ThreadException += new ThreadExceptionEventHandler(mParent.HandleUnhandledException);
            mParent.Run(args);
        }

        public void HandleUnhandledException(object sender, ThreadExceptionEventArgs e)
        {
            try
            {
                Exception ex = e.Exception;
                HomeMedia_Main.logging.ErrorLogger.Log("Unhandled exception (Service)", ex);
                Thread.Sleep(100);
            }
            catch
            {
            }
        }

        protected override bool OnStartup(StartupEventArgs e)
        {
            App = new ServiceApplication();

            try
            {
                // Blocks until the WPF application ends.
                App.Run();
            }
            catch (Exception ex)
            {
                HomeMedia_Main.logging.ErrorLogger.Log("On Service Showing (ServiceApplication)", ex);
                Thread.Sleep(100);
            }

            // False stops the base startup, so no Forms main form or message loop follows the
            // finished App.Run.
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            try
            {
                // Base handled (MSDN) - Show the Service window, which may be hidden in the tray;
                // it is made visible before it is activated.
                base.OnStartupNextInstance(eventArgs);
                App.ShowServiceWindow();
                App.Service.Activate();
            }
            catch
            {
                // This runs in the first instance, so a failure here ends the running service
                // with code 1.
                Environment.Exit(1);
            }
        }
    }
}
