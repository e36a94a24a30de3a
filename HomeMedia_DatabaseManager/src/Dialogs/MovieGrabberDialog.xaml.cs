/*
 * Runs a title search in the background, lists the movies found, and fetches the chosen movie's
 * full information in a second background call before closing with DialogResult true. The first
 * search, started by ShowGrabbingDialog, opens the dialog modally from its completion handler, or
 * skips the dialog when nothing is found. Later searches from the Find button only refill the open
 * list. One grabber instance, created on the first search, serves both the searches and the final
 * fetch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using HomeMedia_DatabaseManager.Common_Files;
using HomeMedia_DatabaseManager.Movie_Files.Grabber;
using HomeMedia_DatabaseManager.Properties;
using HomeMedia_Main;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;

namespace HomeMedia_DatabaseManager.Dialogs
{
    /// <summary>
    /// Searches a title with the grabber of the GRABBER setting and lets the user choose one of
    /// the movies found, whose information is then fetched.
    /// </summary>
    public partial class MovieGrabberDialog : Window, INotifyPropertyChanged
    {
        private IGrabber _grabber;

        /// <summary>
        /// The information of the chosen movie: null when the user cancelled, IsSet false when
        /// nothing was found.
        /// </summary>
        public MovieResult ChosenMovie { get; private set; }

        public ObservableCollection<MovieResult> FoundMovies { get; private set; }

        private MovieResult _selectedMovie;
        public MovieResult SelectedMovie
        {
            get { return _selectedMovie; }
            set
            {
                _selectedMovie = value;
                OnChanged("SelectedMovie");
            }
        }

        public MovieGrabberDialog()
        {
            InitializeComponent();
            FoundMovies = new ObservableCollection<MovieResult>();
            DataContext = this;
        }

        /// <summary>
        /// Use this instead of ShowDialog: searches the title, shows the movies found and returns
        /// when the user is done (at once when nothing is found).
        /// </summary>
        public void ShowGrabbingDialog(string title)
        {
            searchBox.Text = title;
            Search(title, true);
        }

        private void Search(string title, bool showDialog)
        {
            var worker = new BackgroundGrabWorker(GlobalSettings.GRAB_INFO_TIMEOUT);
            worker.IsProgressIndeterminate = true;
            worker.ProgressTitle = Internationalization.Fetching_Info;
            worker.ProgressLabel = Internationalization.Grabbing;
            worker.DoGrabbing += delegate(object s, DoWorkEventArgs e) {
                // The grabber is created from the GRABBER setting on the first search only.
                // OkButton_Click uses it as it stands, so a search must have run before a movie is
                // chosen.
                if (_grabber == null)
                    _grabber = AvailableGrabbers.GetGrabber(Settings.Default.GRABBER);
                e.Result = _grabber.FindMovie((string)e.Argument);
            };
            worker.GrabbingCompleted += delegate(object s, RunWorkerCompletedEventArgs e) {
                // A cancelled search changes nothing. With showDialog set, the dialog never opens
                // and ChosenMovie stays null, which callers read as a cancel.
                if (e.Cancelled)
                    return;

                FoundMovies.Clear();
                // An error is only logged and leaves the list empty. Null entries from the grabber
                // are skipped.
                if (e.Error != null)
                    ErrorLogger.Log("MovieGrabberDialog.Search(t,s); An error occurred while trying to find movies online", e.Error);
                else if (e.Result != null)
                    foreach (MovieResult movie in (List<MovieResult>)e.Result)
                        if (movie != null) FoundMovies.Add(movie);

                // A translated format string with a bad placeholder throws here, so the searched
                // title is shown instead.
                try { Title = string.Format(Internationalization.Movie_Found_Plural, FoundMovies.Count); }
                catch (FormatException) { Title = title; }
                SelectedMovie = FoundMovies.Count > 0 ? FoundMovies[0] : null;

                // Only the first search shows the dialog. Searches from the Find button pass
                // false, so no second modal window opens over the first.
                if (showDialog)
                {
                    if (FoundMovies.Count == 0)
                        ChosenMovie = new MovieResult();
                    else
                        ShowDialog();
                }
            };
            worker.StartGrabbing(title);
        }

        private void FindButton_Click(object sender, RoutedEventArgs e)
        {
            // Blank text is ignored and the current list is kept.
            if (!string.IsNullOrWhiteSpace(searchBox.Text))
                Search(searchBox.Text, false);
        }

        private void ResultList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OkButton_Click(sender, e);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected nothing happens, and the dialog stays open.
            if (SelectedMovie == null)
                return;

            var worker = new BackgroundGrabWorker(GlobalSettings.GRAB_INFO_TIMEOUT);
            worker.IsProgressIndeterminate = true;
            worker.ProgressTitle = Internationalization.Fetching_Info;
            worker.ProgressLabel = SelectedMovie.Title;
            worker.DoGrabbing += delegate(object s, DoWorkEventArgs args) {
                args.Result = _grabber.GetMovieInfo((string)args.Argument);
            };
            worker.GrabbingCompleted += delegate(object s, RunWorkerCompletedEventArgs args) {
                // A cancelled fetch leaves the dialog open for another choice
                if (args.Cancelled)
                    return;
                // A failed fetch still closes the dialog, handing back an empty result as for
                // nothing found.
                if (args.Error != null)
                {
                    ErrorLogger.Log("MovieGrabberDialog.OkButton_Click(s,e); An error occurred while trying to find movie info online", args.Error);
                    ChosenMovie = new MovieResult();
                }
                else
                {
                    // A null or unexpected result from the grabber is treated the same way.
                    ChosenMovie = (args.Result as MovieResult) ?? new MovieResult();
                }
                // Setting DialogResult closes the modal window and makes ShowDialog return.
                DialogResult = true;
            };
            worker.StartGrabbing(SelectedMovie.Id);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
