using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.Windows.Input;
using HomeMedia_Watcher.Tabs;
using HomeMedia_Main;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Threading;

namespace HomeMedia_Watcher
{
    /// <summary>
    /// Interaction logic for Watcher.xaml
    /// </summary>
    public partial class Watcher : Window
    {
        /// <summary>
        /// Initializes a new instance of the HomeMedia <see cref="Watcher"/> class.
        /// </summary>
        public Watcher()
        {
            // The language is loaded before InitializeComponent so that localized strings exist
            // when the window's content is built.
            HomeMedia_Main.language.Internationalization.LoadLanguage();

            this.InitializeComponent();

            GlobalSettings.ClearLogFolder();
        }

        /// <summary>
        /// Handles the Loaded event of the Watcher_Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Watcher_Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The online version check runs on a worker thread so a slow or unreachable server
            // does not block the window from appearing.
            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += new DoWorkEventHandler(
            delegate(object sender2, DoWorkEventArgs e2)
            {
                // A null result leaves the version block untouched.
                e2.Result = HtmlUtil.GetOnlineVersion();
            });

            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
            delegate(object sender2, RunWorkerCompletedEventArgs e2)
            {
                // Versions are compared part by part as numbers, so the link appears only when the
                // online version is newer than GlobalSettings.VERSION (1.10 is newer than 1.9).
                Version online;
                if (e2.Result != null && Version.TryParse(e2.Result.ToString(), out online) && online > new Version(GlobalSettings.VERSION))
                {
                    // RunWorkerCompleted is raised on the UI thread here because the worker was
                    // started from the Loaded handler, so versionBlock can be changed directly.
                    Hyperlink hlink = new Hyperlink(new Run(HomeMedia_Main.language.Internationalization.Info_New_Version));
                    hlink.NavigateUri = new Uri("http://www.mediavendor.example");
                    // The link opens in the default browser through Process.Start rather than
                    // through WPF navigation.
                    hlink.Click += (sender3, e3) => { Process.Start(hlink.NavigateUri.ToString()); };
                    versionBlock.Inlines.Add(hlink);
                }
            });

            bw.RunWorkerAsync();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Ending the process with exit code 0 once the window has closed also stops any
            // threads or windows still running.
            Environment.Exit(0);
        }

        /// <summary>
        /// Handles the Click event of the Settings control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            new HomeMedia_Watcher.Dialogs.SettingsDialog() { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Raises the <see cref="E:PreviewKeyDown" /> event.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so both F7
            // and Alt+Return are seen either way.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;

            if (key == Key.F7)
            {
                Settings_Click(this, new RoutedEventArgs());
            }
            else if (key == Key.Return && (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
            {
                if (this.WindowState == System.Windows.WindowState.Maximized)
                {
                    this.WindowState = System.Windows.WindowState.Normal;
                }
                else
                {
                    this.WindowState = System.Windows.WindowState.Maximized;
                }

                // Marking Alt+Return handled keeps it from reaching the selected tab or other
                // controls.
                e.Handled = true;
            }
            else
            {
                // Any other key goes to the selected tab; content that does not implement
                // IWatcherTab gets no keys.
                HomeMedia_Watcher.Interfaces.IWatcherTab tab = tabControl.SelectedContent as HomeMedia_Watcher.Interfaces.IWatcherTab;

                if (tab == null)
                {
                    return;
                }

                // The tab may set e.Handled to stop the key from tunneling further.
                tab.HandleKeyDown(e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:PreviewMouseDown" /> event.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            HomeMedia_Watcher.Interfaces.IWatcherTab tab = tabControl.SelectedContent as HomeMedia_Watcher.Interfaces.IWatcherTab;

            if (tab == null)
            {
                return;
            }

            // The selected tab sees every mouse press in the window before its controls do.
            tab.HandleMouseDown(e);

            // A press on a tab header or menu item is left unhandled even if the tab claimed it,
            // so switching tabs and using the menu still work.
            if (e.Handled && (e.Source is TabItem || e.Source is MenuItem))
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:PreviewMouseUp" /> event.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);

            HomeMedia_Watcher.Interfaces.IWatcherTab tab = tabControl.SelectedContent as HomeMedia_Watcher.Interfaces.IWatcherTab;

            if (tab == null)
            {
                return;
            }

            // The same rule as for mouse down: the tab sees the release first, but tab headers and
            // menu items keep working.
            tab.HandleMouseUp(e);

            if (e.Handled && (e.Source is TabItem || e.Source is MenuItem))
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:PreviewMouseDoubleClick" /> event.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDoubleClick(e);

            HomeMedia_Watcher.Interfaces.IWatcherTab tab = tabControl.SelectedContent as HomeMedia_Watcher.Interfaces.IWatcherTab;

            if (tab == null)
            {
                return;
            }

            // The same rule applies to double clicks: the tab handles them first, but tab headers
            // and menu items keep working.
            tab.HandleMouseDoubleClick(e);

            if (e.Handled && (e.Source is TabItem || e.Source is MenuItem))
            {
                e.Handled = false;
            }
        }

        #region MENU-ITEM-CLICKS

        /// <summary>
        /// Handles the Click event of the Forum control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Forum_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.mediavendor.example/?page_id=333");
        }

        /// <summary>
        /// Handles the Click event of the FAQ control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void FAQ_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.mediavendor.example/?page_id=121");
        }

        /// <summary>
        /// Handles the Click event of the Donate control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Donate_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID");
        }

        /// <summary>
        /// Handles the Click event of the CheckForUpdate control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CheckForUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The installed version goes in the query string so the page can compare it with the
            // newest release.
            Process.Start(string.Format("http://www.mediavendor.example/android/checkversion.php?ver={0}&p=hm", GlobalSettings.VERSION));
        }

        /// <summary>
        /// Handles the Click event of the About control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void About_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.mediavendor.example/android/wiki/index.php?title=HomeMedia");
        }

        /// <summary>
        /// Handles the Click event of the Exit control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Closing the window goes through OnClosed, which ends the whole process.
            Close();
        }

        #endregion
    }
}
