using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.Movie_Files;
using HomeMedia_Main.Movie_Files.DatabaseObjects;
using HomeMedia_Main.Movie_Files.YouTube;
using HomeMedia_Watcher.Dialogs;

namespace HomeMedia_Watcher
{
    /// <summary>
    /// Interaction logic for MovieInfoDisplay.xaml: the movie shown over the movie list, made like
    /// the EpisodeInfoDisplay of the series tab.
    /// </summary>
    public partial class MovieInfoDisplay : UserControl, INotifyPropertyChanged
    {
        public MovieDatabase MovieDb { get; set; }

        private Movie _currentMovie;
        /// <summary>
        /// The movie shown; null hides the display.
        /// </summary>
        public Movie CurrentMovie
        {
            get { return _currentMovie; }
            set
            {
                if (_currentMovie == value) return;

                _currentMovie = value;
                OnChanged("CurrentMovie");

                if (_currentMovie != null)
                {
                    this.Focus();

                    // A disabled play button shows the red cross through the DataTrigger in the
                    // XAML.
                    playButton.IsEnabled = _currentMovie.Files.Count > 0;
                }
                plotScroller.ScrollToHome();
            }
        }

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

        public event EventHandler ShowPreviousMovie;
        public event EventHandler ShowNextMovie;
        public event EventHandler MovieInfoUpdated;

        public MovieInfoDisplay()
        {
            InitializeComponent();
            this.DataContext = this; // the xaml binds to the display itself
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // the same font sizes as the episode info display
                double closeSize = (ActualHeight - ActualHeight * 0.05) / FontFamily.LineSpacing;
                SmallFontSize = Math.Max(14, Math.Min(34, closeSize / 20.0d));
                BigFontSize = Math.Max(30, Math.Min(56, SmallFontSize + 14));
            }
        }

        private void PreviousMovieButton_Click(object sender, RoutedEventArgs e)
        {
            if (ShowPreviousMovie != null)
                ShowPreviousMovie(sender, e);
        }

        private void NextMovieButton_Click(object sender, RoutedEventArgs e)
        {
            if (ShowNextMovie != null)
                ShowNextMovie(sender, e);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CurrentMovie = null;
        }

        private void WatchMovieButton_Click(object sender, RoutedEventArgs e)
        {
            PlayMovie(CurrentMovie, null);
        }

        private void TrailerButton_Click(object sender, RoutedEventArgs e)
        {
            ShowTrailer(CurrentMovie, null);
        }

        /// <summary>
        /// Starts the movie's files: with the PLAYER setting all existing files in one call,
        /// otherwise each with the system's default program; OPEN_REVERSE starts from the last.
        /// extraHandler runs when done, at once (with null args) when there is nothing to play.
        /// </summary>
        public void PlayMovie(Movie movie, RunWorkerCompletedEventHandler extraHandler)
        {
            if (movie == null || movie.Files.Count == 0)
            {
                extraHandler?.Invoke(this, null);
                return;
            }
            // copied now, so the worker uses these paths even if the movie changes while it runs
            var paths = movie.Files.Select(f => f.Path).ToList();
            if (Properties.Settings.Default.OPEN_REVERSE)
                paths.Reverse();

            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += (sender, e) =>
            {
                try
                {
                    var existing = paths.Where(p => System.IO.File.Exists(p)).ToList();
                    if (existing.Count == 0)
                    {
                        e.Result = Internationalization.Error_Path_Not_Exist;
                    }
                    else if (string.IsNullOrEmpty(Properties.Settings.Default.PLAYER) ||
                        !System.IO.File.Exists(Properties.Settings.Default.PLAYER))
                    {
                        // external player path is not valid --> just start with default player of the system
                        foreach (var path in existing)
                            Process.Start(path);
                    }
                    else
                    {
                        // user has defined own player --> every file quoted, in one call
                        string args = string.Concat(existing.Select(p => string.Format("\"{0}\" ", p)));
                        Process.Start(Properties.Settings.Default.PLAYER, args);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("MovieInfoDisplay.PlayMovie(m); An error occurred", ex);
                    e.Result = ex.Message;
                }
            };

            bw.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Result != null)
                {
                    // error or warning occurred
                    HomeMedia_Main.wpf.WPFMessageBox.Show(Application.Current.MainWindow, e.Result.ToString(), Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else if (Properties.Settings.Default.AUTO_WATCH)
                {
                    // everything went fine --> set movie watched
                    MarkMovie(movie, true);
                }

                busyBlock.Visibility = Visibility.Collapsed;
            };

            // after the internal handler, so the caller's handler runs after the message box
            bw.RunWorkerCompleted += extraHandler;

            bw.RunWorkerAsync();

            busyBlock.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Looks the movie's trailer up on YouTube and plays it in the trailer dialog; tells the
        /// user when there is none. extraHandler runs when the dialog is closed.
        /// </summary>
        public void ShowTrailer(Movie movie, RunWorkerCompletedEventHandler extraHandler)
        {
            if (movie == null)
            {
                extraHandler?.Invoke(this, null);
                return;
            }

            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += (sender, e) => e.Result = YoutubeTrailer.Find(movie);

            bw.RunWorkerCompleted += (sender, e) =>
            {
                busyBlock.Visibility = Visibility.Collapsed;

                var trailer = e.Error == null ? e.Result as YoutubeTrailer : null;
                if (trailer == null)
                {
                    HomeMedia_Main.wpf.WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Info_Nothing_Found, Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                new TrailerDialog(trailer) { Owner = Window.GetWindow(this) }.ShowDialog();
            };

            bw.RunWorkerCompleted += extraHandler;

            bw.RunWorkerAsync();

            busyBlock.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sets the movie watched or not and saves it; raises MovieInfoUpdated when done.
        /// </summary>
        public void MarkMovie(Movie movie, bool watched)
        {
            if (movie == null || movie.Watched == watched) return;

            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += (sender, e) =>
            {
                movie.Watched = watched;
                MovieDb.SaveMovie(movie.Id, watched: watched);
            };

            bw.RunWorkerCompleted += (sender, e) =>
            {
                // notify the tab, that the movie has been set watched
                if (e.Error != null)
                    ErrorLogger.Log("MovieInfoDisplay.MarkMovie(m,w); The movie could not be saved", e.Error);
                if (MovieInfoUpdated != null)
                    MovieInfoUpdated(sender, e);
            };

            bw.RunWorkerAsync();
        }

        public void ScrollInfo(bool up)
        {
            plotScroller.ScrollToVerticalOffset(plotScroller.VerticalOffset + (up ? -20 : 20));
        }

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // INotifyPropertyChanged implementation
    }
}
