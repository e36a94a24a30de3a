/*
 * Runs the HomeMedia service behind a WPF window. The constructor builds the window and tray icon,
 * then starts the service: it creates the media databases and the ServiceHost, registers the REST
 * services, and starts the host and database connections on a background worker. The host calls
 * AllowClient for each client; it checks the on-screen device list, then the stored device
 * settings, and otherwise asks the user once per IP. Closing the window only hides it to the tray.
 * The window really closes only when an exit button sets the exit flag, and OnClosed then stops
 * everything and ends the process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using HMS.Main.Properties;
using System.Threading;
using System.IO;
using HomeMedia_Main.language;
using RESTService;
using HomeMedia_Main.logging;
using System.Windows.Forms;
using System.Net;
using HMS.Main.Settings;
using System.IO.IsolatedStorage;
using System.Windows.Threading;
using HomeMedia_Main;
using HomeMedia_Main.wpf;
using HMS.Main.Service;

namespace HMS.GUI
{
    public class HMSWindow : System.Windows.Window
    {
        private ServiceHost host;
        private HandshakeService handShaker;
        /// <summary>
        /// Set in the constructor, so it holds the most recently built window; AskForPermission
        /// uses it as the owner of the permission dialog.
        /// </summary>
        public static HMSWindow ActiveWindow;

        private System.Windows.Forms.NotifyIcon trayIcon;
        private bool exit;
        /// <summary>
        /// IP addresses whose permission prompt is still open. It is locked on itself because
        /// AllowClient runs for concurrent requests outside the UI thread.
        /// </summary>
        private List<string> dvcAsking4Perm;

        public HMSWindow(string regKeyName)
        {
            ActiveWindow = this;

            // init win
            try
            {
                // A null or empty key name falls back to the default service name.
                if (string.IsNullOrEmpty(regKeyName))
                    regKeyName = "HomeMedia Service";



                HMSWindowContent.RegKeyName = regKeyName;
                // The rest of the class casts Content to HMSWindowContent, so putting another type
                // here would break those casts.
                this.Content = new HMSWindowContent();

                ((HMSWindowContent)Content).exitServiceButton.Click += new RoutedEventHandler(ExitService_Click);
                ((HMSWindowContent)Content).exitMenuItem.Click += new RoutedEventHandler(ExitService_Click);

                this.Title = "HomeMedia Service";
                MemoryStream iconStream = new MemoryStream();
                // The resource icon is copied into memory so that WPF can decode it as the window
                // icon.
                HMS.Main.Properties.Resources.hms.Save(iconStream);
                // The decoder reads from the stream's position, which the save left at the end.
                iconStream.Position = 0;
                this.Icon = BitmapFrame.Create(iconStream);

                this.Width = this.MinWidth = 550;
                this.MaxWidth = 900;
                this.MinHeight = 430;
                this.Height = 500;
                this.MaxHeight = 900;
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                dvcAsking4Perm = new List<string>();

                // OnClosing hides the window instead of closing it, so the tray icon is the only
                // way to show it again or exit.
                CreateTrayIcon();
            }
            catch (Exception exc)
            {
                // A failure in window setup is only logged; the separate block below still tries
                // to start the service.
                ErrorLogger.Log("On initializing window", exc);
            }

            // init and start service logic
            try
            {
                StartService();
            }
            catch (Exception exc)
            {
                ServiceLogger.Log(Internationalization.Error_Service_notstarted);
                ErrorLogger.Log("HMSWindow(); An error occurred while trying to start the Service", exc);
            }

            // Runs whether or not either block above failed.
            GlobalSettings.ClearLogFolder();
        }

        #region service logic

        protected void RegisterService(IRESTService service)
        {
            // Protected so that a derived window can add its own services to the static handler.
            ServiceHandler.RegisterService(service);
        }

        private void StartService()
        {
            ServiceLogger.Start(HMS.Main.Properties.Settings.Default.PORT);
            MovieService.MovieDatabase = new HomeMedia_Main.Movie_Files.MovieDatabase();
            MusicService.MusicDatabase = new HomeMedia_Main.Music_Files.MusicDatabase();
            SeriesService.SeriesDatabase = new HomeMedia_Main.Series_Files.SeriesDatabase();

            // The port is read once here; RestartService and ToogleWiFiService read the setting
            // again before they restart or start the host.
            host = new ServiceHost(HMS.Main.Properties.Settings.Default.PORT);
            host.StartMessage = Internationalization.Started_Service;
            host.StopMessage = Internationalization.Stopped_Service;
            host.ErrorPortInUseMessage = Internationalization.Error_Port_inuse;
            host.ErrorServiceNotStartedMessage = Internationalization.Error_Service_notstarted;
            host.EnableSecurity = HMS.Main.Properties.Settings.Default.ENABLE_SECURITY;
            host.AllowClient += new ServiceHost.ClientChecker(AllowClient);
            host.ErrorLog += new ServiceHost.ErrorLogger(ErrorLogger.Log);
            host.ServiceLog += new ServiceHost.Logger(ServiceLogger.Log);
            // Dispatcher.Invoke moves the info-screen call onto the window's UI thread, whatever
            // thread raises the event.
            host.ServiceStopped += (sender, e) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MovieService.MakeInfoScreenInvisible();
                }));
            };
            host.StatusChanged += new StatusChangedEventHandler(((HMSWindowContent)Content).Service_StatusChanged);

            #region register the service

            // The services are registered before the worker below starts the host.
            RegisterService(new ComputerService());
            RegisterService(new MacService());
            RegisterService(new StartPlayerService());
            RegisterService(new FileService());
            RegisterService(new MovieService());
            RegisterService(new MusicService());
            RegisterService(new SeriesService());
            RegisterService(new XSLTService());

            host.FallbackService = new DefaultService();

            #endregion

            #region really start the service

            // The host start and the database connects run off the UI thread. The host starts only
            // when ENABLE_WIFI is set, but the databases connect either way.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                if (HMS.Main.Properties.Settings.Default.ENABLE_WIFI) host.Start();

                // Connect to database
                MovieService.MovieDatabase.Connect();
                MusicService.MusicDatabase.Connect();
                SeriesService.SeriesDatabase.Connect();
            };
            worker.RunWorkerAsync();

            // The handshake service is created even when Wi-Fi is off, so ToogleWiFiService can
            // start it later; it is started here on the calling thread.
            handShaker = new HandshakeService();
            if (HMS.Main.Properties.Settings.Default.ENABLE_WIFI) handShaker.Start();

            #endregion
        }

        /// <summary>
        /// Each part is null-checked because StartService may have failed before creating it. The
        /// port is re-read so that a changed PORT setting takes effect on restart.
        /// </summary>
        public void RestartService()
        {
            if (host != null)
            {
                ServiceLogger.LogNoIndent(Internationalization.Restart_Service);
                host.Port = HMS.Main.Properties.Settings.Default.PORT;
                host.Restart();
            }

            if (handShaker != null) handShaker.Restart();
        }

        /// <summary>
        /// Follows the current ENABLE_WIFI setting, so the caller changes the setting first. The
        /// host is started or stopped on a worker, and the handshake service on the calling thread.
        /// </summary>
        public void ToogleWiFiService()
        {
            if (host != null)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    if (HMS.Main.Properties.Settings.Default.ENABLE_WIFI)
                    {
                        host.Port = HMS.Main.Properties.Settings.Default.PORT;
                        host.Start();
                    }
                    else
                    {
                        host.Stop();
                    }
                };
                worker.RunWorkerAsync();
            }

            if (handShaker != null)
            {
                if (HMS.Main.Properties.Settings.Default.ENABLE_WIFI)
                {
                    handShaker.Start();
                }
                else
                {
                    handShaker.Stop();
                }
            }
        }

        /// <summary>
        /// Does nothing if StartService never created the host.
        /// </summary>
        public void SetWiFiSecurity(bool value)
        {
            if (host == null)
                return;

            host.EnableSecurity = value;
        }

        /// <summary>
        /// check if a request from this ip address is allowed
        /// </summary>
        /// <param name="ipAddress">ip address to check</param>
        /// <returns></returns>
        private bool AllowClient(string ipAddress)
        {
            // Looks the IP up in order: the UI device list, then the stored settings, then a
            // prompt. Any exception denies the request.
            try
            {
                RemoteDeviceSetting chkDevice = null;

                int index = -1;
                // The content belongs to the UI thread, so the lookup runs there. Invoke blocks
                // until it finishes, so index and chkDevice are set when it returns.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if ((index = ((HMSWindowContent)this.Content).GetIndexOf(ipAddress)) != -1)
                    {
                        chkDevice = ((HMSWindowContent)this.Content).GetDeviceAt(index);
                    }
                }));

                if (chkDevice != null)
                {
                    // Short-date strings don't sort by date (12/31 after 1/1): any other day is
                    // an earlier one.
                    if (chkDevice.LastAccess != DateTime.Now.ToShortDateString())
                        RemoteDeviceSetting.ChangeLastAccessDate(chkDevice);

                    // A known device returns its stored flag, which may be false for a device
                    // denied earlier.
                    return chkDevice.IsAllowed;
                }

                // The device is not in the on-screen list, so the stored settings are checked
                // next.
                chkDevice = RemoteDeviceSetting.GetDeviceFor(ipAddress);
                if (chkDevice == null)
                    chkDevice = AskForPermission(ipAddress);

                // Null means another request from this IP is already waiting on a prompt, so this
                // one is denied instead of waiting.
                if (chkDevice == null)
                    return false;

                return chkDevice.IsAllowed;
            }
            catch (Exception exc)
            {
                ErrorLogger.Log("HMSWindow.AllowClient()", exc);
            }

            // Reached only after an exception was logged.
            return false;
        }

        private RemoteDeviceSetting AskForPermission(string ipAddress)
        {
            // Check and add happen under one lock, so two simultaneous requests from one IP cannot
            // both open a prompt.
            lock (dvcAsking4Perm)
            {
                if (dvcAsking4Perm.Contains(ipAddress))
                    return null;

                dvcAsking4Perm.Add(ipAddress); // one shot don't ask the same process each time for allow to
            }

            // Kept as the name when the reverse DNS lookup throws, because the empty catch ignores
            // the failure.
            string hostName = "Unknown";

            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(ipAddress);
                hostName = hostEntry.HostName.ToString();
            }
            catch
            { }

            RemoteDeviceSetting device = new RemoteDeviceSetting(hostName, ipAddress);

            // With AUTO_CONFIRM_CLIENTS set, no dialog is shown and AUTO_ALLOW_CLIENTS decides the
            // outcome.
            if (HMS.Main.Properties.Settings.Default.AUTO_CONFIRM_CLIENTS)
            {
                device.IsAllowed = HMS.Main.Properties.Settings.Default.AUTO_ALLOW_CLIENTS;
            }
            else
            {
                // Invoke blocks the requesting thread until the user answers the dialog.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    string allowConnMsg = string.Empty;
                    try
                    {
                        // A translated text with bad placeholders, such as "{2}" when only two
                        // arguments are passed, throws FormatException, and the English fallback
                        // below is used.
                        allowConnMsg = string.Format(Internationalization.Allow_Connection_Msg, device.Name, device.IP_Address);
                    }
                    catch (FormatException fexc)
                    {
                        ErrorLogger.Log("Internationalization.Allow_Connection_Msg; Not in correct format, see [language].xml file:", fexc);
                        allowConnMsg = string.Format("Do you want to allow connection for {0} (IP: {1})", device.Name, device.IP_Address);
                    }


                    MessageBoxResult result = WPFMessageBox.Show(HMSWindow.ActiveWindow, allowConnMsg, Internationalization.Allow_Connection, MessageBoxButton.YesNo, MessageBoxImage.Information);
                    // With YesNo buttons, any result other than Yes counts as a denial.
                    if (result == MessageBoxResult.Yes)
                    {
                        device.IsAllowed = true;
                    }
                    else
                    {
                        device.IsAllowed = false;
                    }
                }));
            }

            // The device is saved whether it was allowed or denied, and then the visible list is
            // refreshed on the UI thread.
            RemoteDeviceSetting.AppendDevice(device);

            this.Dispatcher.Invoke(new Action(() =>
            {
                ((HMSWindowContent)this.Content).RefreshDeviceList();
            }));

            // Removing the IP lets a later request from it prompt again if it still isn't found.
            lock (dvcAsking4Perm) dvcAsking4Perm.Remove(ipAddress); // reset state flag

            return device;
        }

        #endregion

        #region HMSWindow GUI logic

        /// <summary>
        /// Unless ExitService_Click set the exit flag, the close is cancelled and the window is
        /// hidden to the tray. A 1500 ms balloon tells the user when ENABLE_BALLOON is set.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (exit)
                return;

            e.Cancel = true;
            this.Visibility = Visibility.Collapsed;

            if (trayIcon != null && HMS.Main.Properties.Settings.Default.ENABLE_BALLOON)
                trayIcon.ShowBalloonTip(1500);
        }

        /// <summary>
        /// Reached only after OnClosing allowed the close. The tray icon is removed first, then the
        /// host, handshake service and logger are stopped. Database disconnect errors are ignored.
        /// Any other exception is logged, and Environment.Exit is then skipped.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            try
            {
                trayIcon.Visible = false;
                trayIcon.Dispose();
                trayIcon = null;

                host.Stop();
                handShaker.Stop();
                ServiceLogger.Stop();

                try
                {
                    MovieService.MovieDatabase.Disconnect();
                    MusicService.MusicDatabase.Disconnect();
                    SeriesService.SeriesDatabase.Disconnect();
                }
                catch
                { }
                
                MovieService.CloseInfoScreen();

                // fix for hanging network thread
                System.Threading.Thread.Sleep(100);


                // Ends the whole process, including worker and network threads that would
                // otherwise keep it alive.
                Environment.Exit(0);
            }
            catch (Exception exc)
            {
                ErrorLogger.Log("HMSWindow.Window_Closed:", exc);
            }
        }

        /// <summary>
        /// Clicking the icon or the balloon, or choosing the first menu item, all call
        /// TrayIcon_Click; the second item exits through ExitService_Click.
        /// </summary>
        private void CreateTrayIcon()
        {
            trayIcon = new System.Windows.Forms.NotifyIcon();
            trayIcon.BalloonTipText = Internationalization.Service_Balloon;
            trayIcon.BalloonTipTitle = "HomeMedia Service";
            trayIcon.Icon = HMS.Main.Properties.Resources.hms;
            trayIcon.BalloonTipClicked += new EventHandler(TrayIcon_Click);
            trayIcon.BalloonTipIcon = ToolTipIcon.Info;
            trayIcon.Click += new EventHandler(TrayIcon_Click);
            trayIcon.ContextMenu = new System.Windows.Forms.ContextMenu();
            trayIcon.ContextMenu.MenuItems.Add(Internationalization.Service_Balloon_Show, new EventHandler(TrayIcon_Click));
            trayIcon.ContextMenu.MenuItems.Add(Internationalization.Service_Balloon_Exit, new EventHandler(ExitService_Click));
            trayIcon.Visible = true;
        }

        /// <summary>
        /// Only sets the window visible again after OnClosing collapsed it.
        /// </summary>
        private void TrayIcon_Click(object sender, EventArgs e)
        {
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The flag has to be set before Close, so that OnClosing lets the close go ahead and
        /// OnClosed shuts everything down.
        /// </summary>
        private void ExitService_Click(object sender, EventArgs e)
        {
            exit = true;
            this.Close();
        }

        #endregion
    }
}
