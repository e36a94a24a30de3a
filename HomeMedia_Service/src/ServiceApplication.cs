/*
 * On startup, creates and shows the MainWindow, then closes it at once when the
 * START_SERVICE_MINIMIZED setting is on. Any failure during this is logged instead of escaping
 * startup. The window is kept in Service so that ShowServiceWindow can make it visible later.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using HMS.Main.Service;
using RESTService;
using WMPRemote;
using WMPRemote.Delegates;
using WMPRemote.Service;
using HomeMedia_Service.Service;
using HomeMedia_Main.logging;
using HMS.GUI;

namespace HomeMedia_Service
{
    internal class ServiceApplication : System.Windows.Application
    {
        #region Properties (1) 

        public MainWindow Service
        { get; private set; }

        #endregion Properties 

        #region Constructors (1) 

        public ServiceApplication()
        {
        }

        #endregion Constructors 

        #region Methods (2) 

        // Protected Methods (1) 

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            try
            {
                // Service stays null if the MainWindow constructor throws.
                Service = new MainWindow();

                Service.Show();

                if (HMS.Main.Properties.Settings.Default.START_SERVICE_MINIMIZED)
                    Service.Close();
            }
            catch (Exception exc)
            {
                ErrorLogger.Log("On Service Showing (ServiceApplication)", exc);
            }
        }

        // Public Methods (1) 

        public void ShowServiceWindow()
        {
            // Does nothing when startup failed before a window was assigned.
            if (Service != null)
                Service.Visibility = System.Windows.Visibility.Visible;
        }

        #endregion Methods 
    }
}
