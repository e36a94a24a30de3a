/*
 * Hosts an optional Windows Media Player remote control inside the service's main window. When
 * both WMP assemblies are present, the constructor adds a hidden tab holding a WindowsFormsHost,
 * attaches the close handler and registers the WMP browse and remote services. When either
 * assembly is missing, or setup fails, the window renames itself as the WMP-less version and
 * clears StartPlayerService.StartWMP. Install and uninstall notifications from WMPService build or
 * tear down the hosted control on the UI thread, and keep WMPService.WmpRemote pointing at the
 * current control or null.
 */
using System;
using System.IO;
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

namespace HomeMedia_Service
{
    using HomeMedia_Main.logging;
    using HMS.GUI;
    using HomeMedia_Service.Service;

    internal class MainWindow : HMSWindow
    {
        /// <summary>
        /// Relative paths resolve against the process's current working directory, so the assembly
        /// counts as present there or in its lib subfolder.
        /// </summary>
        private Boolean _wmpRemoteAssemblyExists
        {
            get
            {
                return File.Exists("WMPRemote.dll") || File.Exists("lib/WMPRemote.dll");
            }
        }

        private Boolean _wmpInteropAssemblyExists
        {
            get
            {
                return File.Exists("Interop.WMPLib.dll") || File.Exists("lib/Interop.WMPLib.dll");
            }
        }

        TabItem wmpTab;
        WindowsFormsHost winFormHost;

        public MainWindow()
            : base("HomeMedia Service")
        {
            // Both assemblies are required; if either is missing, the tab and the WMP services are
            // never set up.
            if (_wmpRemoteAssemblyExists && _wmpInteropAssemblyExists)
            {
                try
                {
                    InitializeComponents();

                    Closed += new EventHandler(Window_Closed);

                    RegisterWMPService();
                }
                catch (Exception exc)
                {
                    // Any failure during setup is logged, and the window falls back to the same
                    // WMP-less mode used when the assemblies are absent.
                    ErrorLogger.Log("MainWindow(); An error occurred while trying to initialize HomeMedia Service including WMP Remote", exc);
                    this.Title = "HomeMedia Service (WMP-less version)";
                    StartPlayerService.StartWMP = false;
                }
            }
            else
            {
                this.Title = "HomeMedia Service (WMP-less version)";
                StartPlayerService.StartWMP = false;
            }
        }

        #region Methods (5)

        private void InitializeComponents()
        {
            wmpTab = new TabItem();
            wmpTab.Header = "WMP-Remote";
            // The tab starts collapsed, so it does not appear in the tab strip.
            wmpTab.Visibility = System.Windows.Visibility.Collapsed;

            winFormHost = new WindowsFormsHost();
            wmpTab.Content = winFormHost;

            ((HMSWindowContent)Content).InsertTab(0, wmpTab);
        }

        private void RegisterWMPService()
        {
            StartPlayerService.StartWMP = true;

            // WMPService raises these notifications to have the window create or remove its hosted
            // remote control.
            WMPService.InstallWMPRemote += new RemoteNotifier(CreateWMPRemote);
            WMPService.UninstallWMPRemote += new RemoteNotifier(DeleteWMPRemote);

            RegisterService(new WMPBrowseService());
            RegisterService(new WMPService());
        }

        // Event Handling (1) 

        private void Window_Closed(object sender, EventArgs e)
        {
            // Acts only when a remote is currently published, and sets its Cancel flag before
            // DeleteWMPRemote disposes it and clears the host.
            if (WMPService.WmpRemote != null)
            {
                WMPService.WmpRemote.Cancel = true;
                DeleteWMPRemote();
            }
        }


        // Private Methods (2) 

        private void CreateWMPRemote()
        {
            try
            {
                // Dispatcher.Invoke runs the delegate synchronously on the window's UI thread,
                // whichever thread raised the notification, since the host and the WinForms
                // control belong to that thread. An exception inside the delegate is rethrown here
                // and logged below.
                Dispatcher.Invoke((Action)delegate()
                {
                    // Any existing remote is torn down first (log handlers detached, disposed,
                    // host and WmpRemote cleared), so at most one remote is hosted at a time.
                    WindowsMediaPlayerRemote wmpRemote = winFormHost.Child as WindowsMediaPlayerRemote;

                    if (wmpRemote != null)
                    {
                        wmpRemote.ServiceLog -= ServiceLogger.Log;
                        wmpRemote.ErrorLog -= ErrorLogger.Log;

                        wmpRemote.Dispose();

                        wmpRemote = null;

                        winFormHost.Child = null;

                        WMPService.WmpRemote = null;
                    }

                    wmpRemote = new WindowsMediaPlayerRemote();

                    wmpRemote.Dock = DockStyle.Fill;

                    wmpRemote.ServiceLog += ServiceLogger.Log;
                    wmpRemote.ErrorLog += ErrorLogger.Log;

                    wmpRemote.Error_WMP_Remote = "*** An ERROR occurred trying to remote to Windows Media Player\n" +
                                             "See 'error.log' file in log directory for further information.";

                    winFormHost.Child = wmpRemote;

                    // The new control is published only after it is docked, wired to the loggers
                    // and placed in the host.
                    WMPService.WmpRemote = wmpRemote;
                });
            }
            catch (Exception exc)
            {
                ErrorLogger.Log("CreateWMPRemote(); An error occurred while trying to create WMP Remote", exc);
            }
        }

        private void DeleteWMPRemote()
        {
            try
            {
                Dispatcher.Invoke((Action)delegate()
                {
                    // Unlike creation, the host child and WmpRemote are cleared even when the
                    // child is not a WindowsMediaPlayerRemote.
                    WindowsMediaPlayerRemote wmpRemote = winFormHost.Child as WindowsMediaPlayerRemote;

                    if (wmpRemote != null)
                    {
                        wmpRemote.ServiceLog -= ServiceLogger.Log;
                        wmpRemote.ErrorLog -= ErrorLogger.Log;

                        wmpRemote.Dispose();

                        wmpRemote = null;
                    }

                    winFormHost.Child = null;

                    WMPService.WmpRemote = null;
                });
            }
            catch (Exception exc)
            {
                ErrorLogger.Log("DeleteWMPRemote(); An error occurred while trying to delete WMP Remote", exc);
            }
        }

        #endregion Methods
    }
}
