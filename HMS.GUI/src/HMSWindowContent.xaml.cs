/*
 * A WPF settings panel for the media server that uses itself as its own binding source. It reads
 * saved application settings into its controls and writes each change straight back with an
 * immediate Save, and copies some values into the runtime HomeMediaSettings as well. It also keeps
 * the current user's Windows autostart entry in step with a checkbox. It shows service log
 * messages that arrive from any thread, fills player, template and remote-device lists, and checks
 * for a newer release on a background worker when loaded. The constructor must load the language
 * first, then build the controls, restore state into them, and only then set DataContext so
 * bindings see the restored values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

using Microsoft.Win32;

using HMS.Main;
using HMS.Main.Dialog;
using HMS.Main.Settings;

using HomeMedia_Main.language;
using HomeMedia_Main.logging;

namespace HMS.GUI
{
	/// <summary>
	/// Main content of the HomeMedia Server. Used for settings and configurations.
	/// </summary>
	public partial class HMSWindowContent : UserControl, INotifyPropertyChanged
	{	
		public static string RegKeyName { get; set; }
        
		/// <summary>
		/// Gets a list of all the selectable languages.
		/// </summary>
		public SortedDictionary<string, string>.ValueCollection Languages
		{
			// _languages maps short language codes (keys such as "en") to display names (values).
			// It is filled by SettingsTab_IsVisibleChanged, and this property exposes only the
			// display names.
			get { return _languages.Values; }
		}

		/// <summary>
		/// Gets or sets the selected language by its display name.
		/// </summary>
		public string CurrentLanguage
		{
			get
			{
				// The current short code is turned into its display name. A missing key leaves
				// language null, and any exception is logged. Both end in the "English" fallback
				// below.
				string language = string.Empty;
				try { _languages.TryGetValue(Internationalization.GetLanguage(), out language);}
				catch (Exception ex) { ErrorLogger.Log("Settings_Tab.CurrentLanguage; An error occurred while trying to get the selected language of HomeMedia", ex);}
				if (string.IsNullOrEmpty(language))return "English";
				return language;
			}

			set
			{
				try
				{
					string shortName;
					if (Languages.Count > 0)
						shortName = (from k in _languages where string.Compare(k.Value, value, true) == 0 select k.Key).FirstOrDefault();
					else shortName = "en";
					Internationalization.ChangeLanguageTo(shortName);
					// Raised after the switch so bindings read the getter again and get the new
					// display name.
					OnChanged("CurrentLanguage");
				}
				catch (Exception ex) { ErrorLogger.Log("Settings_Tab.CurrentLanguage; An error occurred while trying to set the selected language of HomeMedia", ex); }
			}
		}

		/// <summary>
		/// The equality check skips a needless save and notification. A real change is saved to
		/// disk and mirrored into the runtime HomeMediaSettings.
		/// </summary>
		public bool EnableWebInterface
		{
			get { return Main.Properties.Settings.Default.ENABLE_WEB_INTERFACE; }
			set
			{
				if (Main.Properties.Settings.Default.ENABLE_WEB_INTERFACE == value)
					return;

				Main.Properties.Settings.Default.ENABLE_WEB_INTERFACE = value;
				Main.Properties.Settings.Default.Save();
				Main.External.HomeMediaSettings.ENABLE_WEB_INTERFACE = value;
				OnChanged("EnableWebInterface");
			}
		}


		/// <summary>
		/// Flag if an exception occurred. Must not process execution of some commands.
		/// </summary>
		private bool fromException;
        /// <summary>
        /// Cached HKCU Run key. It is opened with CreateSubKey, which also creates it if absent, by
        /// whichever of RestoreSettings or StartWithWindowsCheck_Checked runs first.
        /// </summary>
        private RegistryKey rk;
		private SortedDictionary<string, string> _languages;

		#region Custom Preferences

		/// <summary>
		/// Names of the top-level subfolders of the "template" folder, resolved against the working
		/// directory. The collection is replaced on each AddTemplates call.
		/// </summary>
		public StringCollection Templates { get; private set; }
		string _currentTemplate;
		/// <summary>
		/// Same save-and-mirror pattern as EnableWebInterface. Because the field starts null, the
		/// first assignment from AddTemplates saves and mirrors the stored value unless that value
		/// is null.
		/// </summary>
		public string CurrentTemplate
		{
			get { return _currentTemplate; }
			set
			{
				if (_currentTemplate == value)
					return;

				_currentTemplate = value;
				Main.Properties.Settings.Default.TEMPLATE = value;
				Main.Properties.Settings.Default.Save();
				Main.External.HomeMediaSettings.TEMPLATE = value;

				OnChanged("CurrentTemplate");
			}
		}

		#endregion

		#region PropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnChanged(string propertyName)
		{
			// There are no subscribers until bindings attach after DataContext is set, so the null
			// check is needed.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion


		/// <summary>
		/// Initializes a new instance of the <see cref="HMSWindowContent"/> class.
		/// </summary>
		public HMSWindowContent()
		{
			try
			{
				Internationalization.LoadLanguage();
				// XAML-named controls exist only after InitializeComponent, and RestoreSettings
				// and RestoreDevices write into them.
				InitializeComponent();
				// The static logger event may fire from any thread. UpdateLogBox moves the work to
				// the UI thread itself.
				ServiceLogger.UpdateLogBox += UpdateLogBox;

				RestoreSettings();
				RestoreDevices();
                
				// Set last so the first binding read sees restored values and the filled Templates
				// list. Any earlier exception is logged and leaves DataContext unset.
				DataContext = this;
			}
			catch (Exception ex) { ErrorLogger.Log("On initializing window content", ex); }
		}

		#region Event Handlers

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// The online version is fetched off the UI thread. The worker is created on the UI
			// thread, so RunWorkerCompleted runs back there and may touch versionBlock.
			BackgroundWorker bgw = new BackgroundWorker();
			bgw.DoWork += new DoWorkEventHandler(
				(object sender2, DoWorkEventArgs e2) =>
				{
					e2.Result = HomeMedia_Main.HtmlUtil.GetOnlineVersion();
				});

			bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
				(object sender2, RunWorkerCompletedEventArgs e2) =>
				{
					// Versions are compared part by part as numbers, so "1.10" is newer than "1.9".
					// A null or unreadable result, from a failed fetch or an exception in DoWork,
					// adds no link.
					Version online;
					if (e2.Result != null && Version.TryParse(e2.Result.ToString(), out online) && online > new Version(HomeMedia_Main.GlobalSettings.VERSION))
					{
						var hlink = new Hyperlink(new Run(Internationalization.Info_New_Version));
						hlink.NavigateUri = new Uri("http://www.media-server.example");
						hlink.Click += new RoutedEventHandler((object sender3, RoutedEventArgs e3) =>
						{
							// Process.Start with a URL string opens it with the shell's default
							// handler, normally the browser.
							System.Diagnostics.Process.Start(hlink.NavigateUri.ToString());
						});
						versionBlock.Inlines.Add(hlink);
					}
				});

			bgw.RunWorkerAsync();
			// The main tab is selected on every Loaded event, whatever tab was open before.
			mainTab.IsSelected = true;
		}

		private void Forum_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.media-server.example/?page_id=333");
		}

		private void FAQ_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.media-server.example/?page_id=121");
		}

		private void Donate_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID");
		}

		private void CheckForUpdate_Click(object sender, RoutedEventArgs e)
		{
			// The local version goes into the ver query parameter of the opened page.
			System.Diagnostics.Process.Start(string.Format("http://www.media-server.example/android/checkversion.php?ver={0}&p=hm", HomeMedia_Main.GlobalSettings.VERSION));
		}

		private void About_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.media-server.example/android/wiki/index.php?title=HomeMedia");
		}

		private void SettingsTab_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				// The list is reloaded on every visibility change, both showing and hiding the
				// tab.
				_languages = Internationalization.GetLanguageList();
				// Languages is raised before CurrentLanguage so the new item list is in place when
				// the selected name is read back.
				OnChanged("Languages");
				OnChanged("CurrentLanguage");
			}
			catch (Exception ex) { ErrorLogger.Log("HMSWindowContent.SettingsTab_IsVisibleChanged(s,e)", ex); }
		}
		#endregion

		#region Service and Port Settings

		private void RestoreSettings()
		{
			portTextBox.Text = Main.Properties.Settings.Default.PORT.ToString();

			// On first run the autostart box is checked once and the flag is saved, so this
			// happens only one time.
			if (!Main.Properties.Settings.Default.PROGRAM_STARTED_ONCE)
			{
				startWithWindows.IsChecked = true;
				Main.Properties.Settings.Default.PROGRAM_STARTED_ONCE = true;
				Main.Properties.Settings.Default.Save();
			}

            try
            {
                if (rk == null) rk = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
                // The registry then decides the box state: checked exactly when the Run value
                // exists. A registry error is ignored and leaves the state set above.
                startWithWindows.IsChecked = (rk.GetValue("HomeMedia Service") != null);
            }
            catch { }
            
            startMinimizedCheck.IsChecked = Main.Properties.Settings.Default.START_SERVICE_MINIMIZED;
            debugModeCheck.IsChecked = Main.Properties.Settings.Default.ENABLE_DEBUG_MODE;
            enableWiFiBox.IsChecked = Main.Properties.Settings.Default.ENABLE_WIFI;
            enableSecurityBox.IsChecked = Main.Properties.Settings.Default.ENABLE_SECURITY;
            autoConfirmBox.IsChecked = Main.Properties.Settings.Default.AUTO_CONFIRM_CLIENTS;
            // A box left unchecked raises no event, so the radios are set here as its handler does.
            allowConnRadio.IsEnabled = blockConnRadio.IsEnabled = Main.Properties.Settings.Default.AUTO_CONFIRM_CLIENTS;
            // The block radio is the inverse of AUTO_ALLOW_CLIENTS, and the allow radio is its
            // complement. For example, AUTO_ALLOW_CLIENTS true gives block unchecked and allow
            // checked.
            blockConnRadio.IsChecked = !Main.Properties.Settings.Default.AUTO_ALLOW_CLIENTS;
            allowConnRadio.IsChecked = !blockConnRadio.IsChecked;
			AddPlayerPaths();
			AddTemplates();
		}

		private void AddPlayerPaths()
		{
			// Each player from PlayerRetriever becomes one grid row, in the order returned.
			var players = PlayerRetriever.GetPlayers();
			foreach (var player in players)
			{
				AppendPlayer(player);
			}
		}

		private void AddTemplates()
		{
			try
			{
				// No change notification is raised for Templates. It works because this runs
				// inside the constructor before DataContext is set, so bindings read the filled
				// list.
				Templates = new StringCollection();
				var dir = new DirectoryInfo("template");
				// A missing template folder leaves the list empty without an error.
				if (dir.Exists)
				{
					var dirs = dir.GetDirectories("*", SearchOption.TopDirectoryOnly);
					foreach (var d in dirs)
					{
						Templates.Add(d.Name);
					}
				}
			}
			catch (Exception ex) { ErrorLogger.Log("HMSWindowContent.AddTemplates(); An error occured while trying to fill template list", ex); }
			// This runs even after a logged exception, so CurrentTemplate is always taken from
			// settings.
			CurrentTemplate = Main.Properties.Settings.Default.TEMPLATE;
		}

		private void StartWithWindowsCheck_Checked(object sender, RoutedEventArgs e)
		{
			// Set while the box is flipped back after a failure, so the re-raised event returns
			// here without touching the registry again.
			if (fromException)
				return;

			try
			{
				if (rk == null)
					rk = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");

				// IsChecked is read rather than the event type, so one handler serves both check
				// and uncheck.
				if (startWithWindows.IsChecked == true)
				{
					rk.SetValue("HomeMedia Service", System.Windows.Forms.Application.ExecutablePath);
				}
				else
				{
					// The false argument makes deleting an absent value a no-op rather than an
					// error.
					rk.DeleteValue("HomeMedia Service", false);
				}
			}
			catch (Exception ex)
			{
				fromException = true;
				// On failure the box is reverted to match the registry, and the message goes to
				// the log box.
				startWithWindows.IsChecked = !startWithWindows.IsChecked;
				fromException = false;
				UpdateLogBox(ex.Message);
			}
		}

		private void StartMinimizedCheck_Checked(object sender, RoutedEventArgs e)
		{
			// The setting is saved at once. The value takes effect wherever
			// START_SERVICE_MINIMIZED is read.
			Main.Properties.Settings.Default.START_SERVICE_MINIMIZED = (bool)startMinimizedCheck.IsChecked;
			Main.Properties.Settings.Default.Save();
		}

		private void DebugModeCheck_Checked(object sender, RoutedEventArgs e)
		{
			Main.Properties.Settings.Default.ENABLE_DEBUG_MODE = (bool)debugModeCheck.IsChecked;
			Main.Properties.Settings.Default.Save();
		}

		private void UpdateLogBox(string log)
		{
			try
			{
				// Invoke runs synchronously on the UI thread, so the logging caller waits until
				// the text is appended.
				Dispatcher.Invoke((Action)delegate()
				{
					// Measured before appending so the box only follows new text when the last
					// line was in view. With 10 lines and last visible index 9 it scrolls to the
					// end; with last visible index 4 the reader's position is kept.
					bool isAtBottom = logBox.GetLastVisibleLineIndex() == logBox.LineCount - 1;
					logBox.AppendText(log + Environment.NewLine);

					if (isAtBottom)
						logBox.ScrollToEnd();
				});
			}
			catch { }
		}

		private void clearLogButton_Click(object sender, RoutedEventArgs e)
		{
			try { logBox.Clear(); }
			catch { }
		}

		private void logButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string log = HomeMedia_Main.GlobalSettings.LOG_FOLDER;
				// The log folder is created if missing, then opened through the shell. All errors
				// are swallowed.
				if (!Directory.Exists(log))
					Directory.CreateDirectory(log);

				if (Directory.Exists(log))
					System.Diagnostics.Process.Start(log);
			}
			catch { }
		}

		private void EnableWiFiBox_Checked(object sender, RoutedEventArgs e)
		{
			bool enable = (bool)enableWiFiBox.IsChecked;
			Main.Properties.Settings.Default.ENABLE_WIFI = enable;
			Main.Properties.Settings.Default.Save();
			// The setting is saved even when no window is active. Only the live toggle is skipped
			// then.
			if (HMSWindow.ActiveWindow != null)
				HMSWindow.ActiveWindow.ToogleWiFiService();
		}

		private void ShowNetworkInterfacesButton_Click(object sender, RoutedEventArgs e)
		{
			var nwDialog = new NetworkInformationDialog();
			// Owned by the active window so the dialog stays above it while modal.
			nwDialog.Owner = HMSWindow.ActiveWindow;
			nwDialog.ShowDialog();
		}

		public void Service_StatusChanged(object sender, RESTService.StatusChangedEventArgs e)
		{
			// The status may arrive off the UI thread, so the header update is marshalled with
			// Invoke.
			Dispatcher.Invoke(new Action(() =>
			{
				// Any status other than active or inactive keeps the Disabled text. The header
				// reads as "<Port_Service>: <state>".
				string state = Internationalization.Disabled;
				switch (e.Argument)
				{
					case RESTService.StatusChangedEventArgs.Status.ACTIVE_STATE:
						state = Internationalization.Running;
						break;
					case RESTService.StatusChangedEventArgs.Status.INACTIVE_STATE:
						state = Internationalization.Stopped;
						break;
				}
				portGroup.Header = string.Format("{0}: {1}", Internationalization.Port_Service, state);
			}));
		}

		private void PortTextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			// While the port box has focus, Enter presses the port button, and the default is
			// dropped again on LostFocus.
			portButton.IsDefault = true;
		}

		private void PortTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			portButton.IsDefault = false;
		}

		private void PortBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			e.Handled = false;
			// The input is rejected if any typed character is not a digit. For example, "8a" is
			// blocked as a whole.
			foreach (char c in e.Text.ToCharArray())
				e.Handled |= !char.IsDigit(c);
		}

		private void PortButton_Click(object sender, RoutedEventArgs e)
		{
			int port = -1;
			// Empty or over-long input fails to parse. A warning is shown and the saved port is
			// put back.
			try { port = int.Parse(portTextBox.Text); }
			catch (Exception) 
			{
				HomeMedia_Main.wpf.WPFMessageBox.Show(HMSWindow.ActiveWindow, Internationalization.Error_Port_numerical, Internationalization.Error_Port, MessageBoxButton.OK, MessageBoxImage.Warning);
				portTextBox.Text = Main.Properties.Settings.Default.PORT.ToString();
				return;
			}

			// An unchanged port is accepted silently, with no save or prompt.
			if (port == Main.Properties.Settings.Default.PORT)
				return;

			// Valid range is 0 to 65535 inclusive. For example, 70000 is rejected and the text
			// reverts.
			if (port < 0 || port > 65535)
			{
				HomeMedia_Main.wpf.WPFMessageBox.Show(HMSWindow.ActiveWindow, Internationalization.Error_Port_range, Internationalization.Error_Port, MessageBoxButton.OK, MessageBoxImage.Warning);
				portTextBox.Text = Main.Properties.Settings.Default.PORT.ToString();
				return;
			}

			var restartAnswer = HomeMedia_Main.wpf.WPFMessageBox.Show(HMSWindow.ActiveWindow, Internationalization.Restart_HomeMedia_Service_Msg,
				Internationalization.Restart_HomeMedia_Service, MessageBoxButton.YesNoCancel, MessageBoxImage.Information);
			// Yes saves and restarts the service, No saves without restarting, and Cancel discards
			// the entry by restoring the saved port.
			switch (restartAnswer)
			{
				case MessageBoxResult.Yes:
					Main.Properties.Settings.Default.PORT = port;
					Main.Properties.Settings.Default.Save();
					HMSWindow.ActiveWindow.RestartService();
					break;
				case MessageBoxResult.No:
					Main.Properties.Settings.Default.PORT = port;
					Main.Properties.Settings.Default.Save();
					break;
				case MessageBoxResult.Cancel:
					portTextBox.Text = Main.Properties.Settings.Default.PORT.ToString();
					break;
			}
		}

		private void RestartServiceButton_Click(object sender, RoutedEventArgs e)
		{
			HMSWindow.ActiveWindow.RestartService();
		}

		private void EnableSecurityBox_Checked(object sender, RoutedEventArgs e)
		{
			Main.Properties.Settings.Default.ENABLE_SECURITY = (bool)enableSecurityBox.IsChecked;
			Main.Properties.Settings.Default.Save();
			// The new security flag is saved, then passed to the active window if one exists.
			if (HMSWindow.ActiveWindow != null)
				HMSWindow.ActiveWindow.SetWiFiSecurity(Main.Properties.Settings.Default.ENABLE_SECURITY);
		}

		private void AutoConfirmBox_Checked(object sender, RoutedEventArgs e)
		{
            // The radios can be changed only while auto-confirm is on. Their stored choice is kept
            // either way.
            Main.Properties.Settings.Default.AUTO_CONFIRM_CLIENTS = (((CheckBox)sender).IsChecked == true);
            Main.Properties.Settings.Default.Save();
            allowConnRadio.IsEnabled =
                blockConnRadio.IsEnabled = Main.Properties.Settings.Default.AUTO_CONFIRM_CLIENTS;
		}

		private void AllowConnRadio_Checked(object sender, RoutedEventArgs e)
		{
			// Only the allow state is stored. The block radio is shown as its complement in
			// RestoreSettings.
			Main.Properties.Settings.Default.AUTO_ALLOW_CLIENTS = (allowConnRadio.IsChecked == true);
			Main.Properties.Settings.Default.Save();
		}

        #endregion
         
        #region Remote Device Settings
        
        private void RestoreDevices()
        {
            try
            {
	            List<RemoteDeviceSetting> list;
	            // The device list is bound directly as ItemsSource. Errors are swallowed, which
	            // after a refresh leaves the list empty.
	            RemoteDeviceSetting.GetDeviceList(out list);
	            remoteDvcList.ItemsSource = list;
            }
            catch { }
        }

        private void RemoteDvcBox_Checked(object sender, RoutedEventArgs e)
        {
            // Acts as a select-all box: its state is applied to every listed device.
            var chkBox = sender as CheckBox;
            if (chkBox == null)
                return;

            bool isChecked = (bool)chkBox.IsChecked;
            foreach (RemoteDeviceSetting item in remoteDvcList.Items)
            {
                // The setter saves IsAllowed of a stored device.
                item.IsAllowed = isChecked;
            }

            // Refresh re-reads every item so all rows show the new IsAllowed value.
            remoteDvcList.Items.Refresh();
        }

        private void RemoteDvcList_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes only the single SelectedItem, even when several rows are selected.
            if (e.Key == Key.Delete)
                removeDvcButton_Click(sender, e);
        }

        private void RemoteDvcList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            editDvcButton_Click(sender, e);
        }

        private void addDvcButton_Click(object sender, RoutedEventArgs e)
        {
            AddEditDeviceDialog addDvcDialog = new AddEditDeviceDialog();
            addDvcDialog.Owner = HMSWindow.ActiveWindow;
            bool? result = addDvcDialog.ShowDialog();
            // ShowDialog returns true, false or null. Only an explicit false skips the refresh, so
            // null still refreshes.
            if (result == false)
                return;

            refreshDvcListButton_Click(sender, e);
        }

        private void editDvcButton_Click(object sender, RoutedEventArgs e)
        {
            if (remoteDvcList.SelectedItems.Count == 0)
                return;

            // The first selected device is passed to the dialog for editing.
            var devItem = (RemoteDeviceSetting)remoteDvcList.SelectedItem;
            var editDvcDialog = new AddEditDeviceDialog(devItem);
            editDvcDialog.Owner = HMSWindow.ActiveWindow;
            bool? result = editDvcDialog.ShowDialog();
            if (result == false)
                return;

            refreshDvcListButton_Click(sender, e);
        }

        private void removeDvcButton_Click(object sender, RoutedEventArgs e)
        {
            if (remoteDvcList.SelectedItems.Count == 0)
                return;
            var item = (RemoteDeviceSetting)remoteDvcList.SelectedItem;
            // The selected device is removed without any confirmation, then the list is reloaded.
            RemoteDeviceSetting.Remove(item);

            refreshDvcListButton_Click(sender, e);
        }

        private void refreshDvcListButton_Click(object sender, RoutedEventArgs e)
        {
            // ItemsSource is cleared first so the control drops its old items even if the same
            // list instance comes back.
            remoteDvcList.ItemsSource = null;
            RestoreDevices();
        }
        
        public int GetIndexOf(string ipAddress)
        {
            // The list holds RemoteDeviceSetting items, so the device is found by its IP address.
            return remoteDvcList.Items.Cast<RemoteDeviceSetting>().ToList().FindIndex(d => d.IP_Address == ipAddress);
        }

        public RemoteDeviceSetting GetDeviceAt(int index)
        {
            // An out-of-range index returns null instead of throwing.
            if (index < 0 || index >= remoteDvcList.Items.Count)
                return null;

            return (RemoteDeviceSetting)remoteDvcList.Items[index];
        }

        public void RefreshDeviceList()
        {
            // The refresh handler ignores its arguments, so null event args are fine here.
            refreshDvcListButton_Click(this, null);
        }
        #endregion
         
        #region Settings specific methods

        public void AppendTab(TabItem tab)
        {
            // Lets other code extend the tab control. InsertTab places a tab at a given position
            // instead of the end.
            tabControl.Items.Add(tab);
        }

        public void InsertTab(int index, TabItem tab)
        {
            tabControl.Items.Insert(index, tab);
        }

        public void AppendPlayer(Player player)
        {
            RowDefinition row = new RowDefinition();
            row.Height = GridLength.Auto;
            playerGrid.RowDefinitions.Add(row);
            // The row is added first, so its index is the count minus one. For example, the third
            // player lands in row 2.
            int rowNum = playerGrid.RowDefinitions.Count - 1;

            Label playerLabel = new Label();
            playerLabel.Content = string.Format("{0}:", player.Name);
            playerLabel.Margin = new Thickness(0, 3, 3, 3);
            playerLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            Grid.SetRow(playerLabel, rowNum);
            Grid.SetColumn(playerLabel, 0);

            TextBox playerTextBox = new TextBox();
            playerTextBox.Text = player.Path;
            playerTextBox.Margin = new Thickness(0, 3, 0, 3);
            playerTextBox.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            // The path can be changed only through the Browse button, which also saves it.
            playerTextBox.IsReadOnly = true;
            playerTextBox.Height = 24;
            Grid.SetRow(playerTextBox, rowNum);
            Grid.SetColumn(playerTextBox, 1);

            Button playerButton = new Button();
            playerButton.Content = Internationalization.Browse;
            playerButton.Click += new RoutedEventHandler(
                (object sender, RoutedEventArgs e) =>
                {
                    OpenFileDialog ofd = new OpenFileDialog();
                    // A localized filter in the wrong format makes Filter throw ArgumentException,
                    // and the fixed English filter is used instead.
                    try { ofd.Filter = string.Format("{0} (*.exe)|*.exe", Internationalization.Exe_File_Filter); }
                    catch (ArgumentException ex) {
						ErrorLogger.Log("Internationalization.Exe_File_Filter; Not in correct format, see [language].xml file", ex);
						ofd.Filter = "Exe Files (*.exe)|*.exe";
                    }

                    bool? result = ofd.ShowDialog();
                    // Only a confirmed selection changes the row. The lambda captures this row's
                    // player and text box, so each button edits and saves its own player.
                    if (result == true)
                    {
						playerTextBox.Text = ofd.FileName;
						player.Path = ofd.FileName;
						PlayerRetriever.SavePlayer(player);
                    }
                });
            playerButton.Margin = new Thickness(3, 3, 0, 3);
            playerButton.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            playerButton.Height = 24;
            playerButton.Width = 108;
            Grid.SetRow(playerButton, rowNum);
            Grid.SetColumn(playerButton, 2);

            playerGrid.Children.Add(playerLabel);
            playerGrid.Children.Add(playerTextBox);
            playerGrid.Children.Add(playerButton);
        }

        #endregion
	}
}
