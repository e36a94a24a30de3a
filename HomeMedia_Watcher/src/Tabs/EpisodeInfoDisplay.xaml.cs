/*
 * Shows one episode's details and lets the user play it, step to a neighbouring episode or close
 * the view. Its properties raise PropertyChanged through OnChanged so that the XAML, which binds
 * to the control itself, refreshes on each change. The previous and next buttons only raise
 * events, so the host picks the episode and assigns CurrentEpisode. PlayEpisode opens the file on
 * a background worker and, on success with AUTO_WATCH set, calls MarkEpisode. MarkEpisode saves
 * the flag through SeriesDb and raises EpisodeInfoUpdated once the write has gone through.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;
using HomeMedia_Main.Series_Files.DatabaseObjects;
using HomeMedia_Main.Series_Files;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using System.Windows.Threading;

namespace HomeMedia_Watcher.Tabs
{
    /// <summary>
    /// Interaction logic for EpisodeInfoDisplay.xaml
    /// </summary>
    public partial class EpisodeInfoDisplay : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Needed by PlayEpisode and MarkEpisode; while it is null, PlayEpisode only calls the
        /// extra handler and returns.
        /// </summary>
        public SeriesDatabase SeriesDb { get; set; }

        private Episode _currentEpisode;
        public Episode CurrentEpisode
        {
            get { return _currentEpisode; }
            set
            {
                // Reassigning the same episode returns here, so it raises no notification, takes
                // no focus and does not reset the scroll position.
                if (_currentEpisode == value) return;

                _currentEpisode = value;
                OnChanged("CurrentEpisode");

                if (_currentEpisode != null)
                {
                    // Keyboard focus moves into the control each time a non-null episode is shown.
                    this.Focus();

                    // The play button is enabled only when the episode has a path. Assigning null
                    // leaves the button as it was.
                    playButton.IsEnabled = !string.IsNullOrEmpty(_currentEpisode.Path);
                }
                // Runs for null too, so the plot text always starts at the top for the next
                // episode.
                plotScroller.ScrollToHome();
            }
        }

        private int _currentSeasonNumber;
        public int CurrentSeasonNumber
        {
            get { return _currentSeasonNumber; }
            set
            {
                if (_currentSeasonNumber == value) return;

                _currentSeasonNumber = value;
                OnChanged("CurrentSeasonNumber");
            }
        }

        private string _currentSeriesTitle;
        public string CurrentSeriesTitle
        {
            get { return _currentSeriesTitle; }
            set
            {
                if (_currentSeriesTitle == value) return;

                _currentSeriesTitle = value;
                OnChanged("CurrentSeriesTitle");
            }
        }

        private ImageSource _currentSeriesBackdrop;
        public ImageSource CurrentSeriesBackdrop
        {
            get { return _currentSeriesBackdrop; }
            set
            {
                if (_currentSeriesBackdrop == value) return;

                _currentSeriesBackdrop = value;
                OnChanged("CurrentSeriesBackdrop");
            }
        }

        /// <summary>
        /// Default sizes that apply until the first height change recalculates them in
        /// UserControl_SizeChanged.
        /// </summary>
        private double _bigFontSize = 30;
        public double BigFontSize
        {
            get { return _bigFontSize; }
            set
            {
                if (_bigFontSize == value) return;

                _bigFontSize = value;
                OnChanged("BigFontSize");
            }
        }

        private double _smallFontSize = 14;
        public double SmallFontSize
        {
            get { return _smallFontSize; }
            set
            {
                if (_smallFontSize == value) return;

                _smallFontSize = value;
                OnChanged("SmallFontSize");
            }
        }

        public event EventHandler ShowPreviousEpisode;
        public event EventHandler ShowNextEpisode;
        public event EventHandler EpisodeInfoUpdated;

        public EpisodeInfoDisplay()
        {
            InitializeComponent();
            this.DataContext = this; // set EpisodeInfoDisplay to its own datacontext so xaml can find it
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // calculate a good font size based on the number of character fitting into the given space
                double closeSize = (ActualHeight - ActualHeight * 0.05) / FontFamily.LineSpacing;
                // Uses 95 % of the height divided by the font's line spacing, then divides by 20
                // and clamps the result to 14–34. For example, a height of 800 with a line spacing
                // of 1.2 gives 760 / 1.2 ≈ 633.3, and 633.3 / 20 ≈ 31.7.
                SmallFontSize = Math.Max(14, Math.Min(34, closeSize / 20.0d));
                // The big font is kept 14 above the small one and clamped to 30–56, so 31.7 gives
                // 45.7.
                BigFontSize = Math.Max(30, Math.Min(56, SmallFontSize + 14));
            }
        }

        private void PreviousEpisodeButton_Click(object sender, RoutedEventArgs e)
        {
            // The null check means the button does nothing when the host has no handler
            // subscribed.
            if (ShowPreviousEpisode != null)
                ShowPreviousEpisode(sender, e);
        }

        private void NextEpisodeButton_Click(object sender, RoutedEventArgs e)
        {
            if (ShowNextEpisode != null)
                ShowNextEpisode(sender, e);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing only clears the episode, which raises CurrentEpisode with null.
            CurrentEpisode = null;
        }

        private void WatchEpisodeButton_Click(object sender, RoutedEventArgs e)
        {
            PlayEpisode(CurrentEpisode, null);
        }

        public void PlayEpisode(Episode ep, RunWorkerCompletedEventHandler extraHandler)
        {
            // When it returns early, extraHandler is called with null event arguments, so its code
            // must not read them.
            if (ep == null || SeriesDb == null || string.IsNullOrEmpty(ep.Path))
            {
                extraHandler?.Invoke(this, null);
                return;
            }
            // Copied into a local so the worker uses this path even if the episode changes before
            // it runs.
            string path = ep.Path;

            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += (sender, e) =>
            {
                try
                {
                    // When the PLAYER setting is empty or points to a missing file, the episode is
                    // opened through the shell's file association.
                    if (string.IsNullOrEmpty(Properties.Settings.Default.PLAYER) ||
                        !System.IO.File.Exists(Properties.Settings.Default.PLAYER))
                    {
                        // external player path is not valid --> just start with default player of the system
                        if (System.IO.File.Exists(path))
                        {
                            System.Diagnostics.Process.Start(path);
                        }
                        else
                        {
                            // A non-null Result marks failure. RunWorkerCompleted shows it as a
                            // message and skips the auto-watch step.
                            e.Result = Internationalization.Error_Path_Not_Exist;
                        }
                    }
                    else
                    {
                        // user has defined own player --> use that for opening the series
                        if (System.IO.File.Exists(path))
                        {
                            // The path is quoted so that spaces in it stay one argument for the
                            // configured player.
                            string args = string.Format("\"{0}\" ", path);

                            System.Diagnostics.Process.Start(Properties.Settings.Default.PLAYER, args);
                        }
                        else
                        {
                            e.Result = Internationalization.Error_Path_Not_Exist;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("EpisodeInfoDisplay.PlayEpisode(e); An error occurred", ex);
                    // A thrown exception is logged and turned into a Result message, so e.Error
                    // stays unused here.
                    e.Result = ex.Message;
                }
            };

            bw.RunWorkerCompleted += (sender, e) =>
            {
                // Runs on the UI thread after the worker finishes, so it can show the dialog and
                // change visibility.
                if (e.Result != null)
                {
                    // error or warning occurred
                    HomeMedia_Main.wpf.WPFMessageBox.Show(Application.Current.MainWindow, e.Result.ToString(), Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    // everything went fine --> set episode watched
                    if (Properties.Settings.Default.AUTO_WATCH)
                        MarkEpisode(ep, true);
                }

                playEpisodeBlock.Visibility = Visibility.Collapsed;
            };

            // Added after the built-in handler, so it runs after that handler's message or marking
            // step; a null extraHandler adds nothing.
            bw.RunWorkerCompleted += extraHandler;

            bw.RunWorkerAsync();

            // Set after the worker starts, yet before the completion handler can run on the UI
            // thread, so the busy indicator shows and then collapses.
            playEpisodeBlock.Visibility = Visibility.Visible;
        }

        public void MarkEpisode(Episode ep, bool watched)
        {
            // An unchanged flag returns at once: nothing is written and EpisodeInfoUpdated is not
            // raised.
            if (ep.Watched == watched) return;

            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += (sender, e) =>
            {
                // The in-memory flag changes first, so on a failed database write the completion
                // handler sets it back.
                ep.Watched = watched;
                SeriesDb.MarkEpisodeWatched(ep.OnlineId, watched);
            };

            // A failed write is logged and the episode's flag goes back; only a saved change is
            // raised.
            bw.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    ErrorLogger.Log("EpisodeInfoDisplay.MarkEpisode(e, w); An error occurred", e.Error);
                    ep.Watched = !watched;
                    return;
                }

                // notify user control, that episode has been set watched
                if (EpisodeInfoUpdated != null)
                    EpisodeInfoUpdated(sender, e);
            };

            bw.RunWorkerAsync();
        }

        public void ScrollInfo(bool up)
        {
            // Moves the plot by 20 units from its current vertical offset, upwards when up is
            // true.
            double newOffset = plotScroller.VerticalOffset;

            if (up)
                newOffset -= 20;
            else
                newOffset += 20;

            plotScroller.ScrollToVerticalOffset(newOffset);
        }

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Passes the property name as given, so callers must use names that match the XAML
        /// bindings exactly.
        /// </summary>
        public void OnChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // INotifyPropertyChanged implementation
    }
}
