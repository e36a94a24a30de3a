/*
 * A WPF settings panel that binds the movie language, the SD size range, the active grabber, the
 * grabber list and the autosave flag to saved application settings, and raises PropertyChanged
 * after each write. When the panel becomes visible, it reloads the grabber list and starts a
 * cancellable worker that initializes each grabber. If no languages are loaded yet, it also
 * fetches them from the movie database. The grab-missing-info button runs a worker over every
 * movie, looks up each movie that lacks a field through the configured grabber, and saves only the
 * missing fields. Each online lookup runs on its own thread stored in _grabberThread and is raced
 * against a timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using HomeMedia_DatabaseManager.Properties;
using HomeMedia_Main.Movie_Files;
using HomeMedia_Main.Movie_Files.DatabaseObjects;
using HomeMedia_DatabaseManager.Dialogs;
using HomeMedia_DatabaseManager.Movie_Files.Grabber;
using HomeMedia_Main;
using HomeMedia_Main.language;
using System.Globalization;
using HomeMedia_Main.logging;
using System.Threading;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace HomeMedia_DatabaseManager.Settings_Files.GroupBoxes {
    /// <summary>
    /// Interaction logic for MovieBasicsGroup.xaml
    /// </summary>
    public partial class MovieBasicsGroup : UserControl, INotifyPropertyChanged {

        // Background worker
        private BackgroundWorker _bw;
        // Set when the panel is shown again while the last initialization is still ending
        private bool _initAgain;
        /// <summary>
        /// Holds the thread of the online lookup in flight, set by GrabMovieInformation and
        /// GetMovieResultList; the progress dialog's Closed handler reads it to abort that lookup,
        /// and it is cleared when a lookup times out.
        /// </summary>
        private Thread _grabberThread;
        /// <summary>
        /// Resolved on every access through the active manager's database tab, so it follows
        /// whichever database is open and can be null; the visibility handler returns early in that
        /// case.
        /// </summary>
        private MovieDatabase _movieDatabase {
            get {
                return DatabaseManager.ActiveManager.movieTab.databaseTab.MovieDatabase;
            }
        }
        #region Public properties

        // The active language
        public int MovieLanguage {
            get {
                return HomeMedia_Main.Properties.Settings.Default.DEFAULT_LANGUAGE_ID;
            }
            set {
                // A value of -1 is ignored and leaves the stored language untouched; any other
                // value is saved at once.
                if (value == -1) { return; }
                HomeMedia_Main.Properties.Settings.Default.DEFAULT_LANGUAGE_ID = value;
                HomeMedia_Main.Properties.Settings.Default.Save();
                OnChanged("MovieLanguage");
            }
        }
        // The list of available languages
        private List<Language> _languages;
        /// <summary>
        /// The list is replaced as a whole and not observed item by item, so bindings update only
        /// when a new list is assigned, as FetchLanguages does from its worker thread.
        /// </summary>
        public List<Language> Languages {
            get {
                return _languages;
            }
            set {
                _languages = value;
                OnChanged("Languages");
            }
        }
        // The minimum size for SD
        public string SdMinimum {
            get {
                return HomeMedia_Main.Properties.Settings.Default.SD_MINIMUM.ToString();
            }
            set {
                // Empty input counts as a minimum of 0.
                if (String.IsNullOrEmpty(value)) { value = "0"; }
                double min;
                // Dots are swapped for the culture's currency decimal separator before parsing, so
                // "1.5" still reads as 1.5 where that separator is a comma; text that cannot be
                // parsed falls back to 0.
                try { min = double.Parse(value.Replace(".", NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator)); } catch { min = 0; }
                HomeMedia_Main.Properties.Settings.Default.SD_MINIMUM = min;
                HomeMedia_Main.Properties.Settings.Default.Save();
                // Keeps the range ordered: a minimum above the stored maximum raises the maximum
                // to min + 0.1, e.g. entering 3 with maximum 2.1 stores maximum 3.1, and the
                // nested setter then sees 3.1 >= 3 and stops.
                if (min > HomeMedia_Main.Properties.Settings.Default.SD_MAXIMUM) { SdMaximum = (min + 0.1).ToString(); }
                OnChanged("SdMinimum");
            }
        }
        // The maximum size for SD
        public string SdMaximum {
            get {
                return HomeMedia_Main.Properties.Settings.Default.SD_MAXIMUM.ToString();
            }
            set {
                // Empty input and text that cannot be parsed both fall back to a maximum of 2.1.
                if (String.IsNullOrEmpty(value)) { value = "2.1"; }
                double max;
                try { max = double.Parse(value.Replace(".", NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator)); } catch { max = 2.1; }
                HomeMedia_Main.Properties.Settings.Default.SD_MAXIMUM = max;
                HomeMedia_Main.Properties.Settings.Default.Save();
                // A maximum below the stored minimum lowers the minimum to max - 0.1, e.g. max 1
                // with minimum 1.5 stores minimum 0.9; SD_MAXIMUM is saved first, so the nested
                // SdMinimum setter sees 0.9 < 1 and does not push back.
                if (max < HomeMedia_Main.Properties.Settings.Default.SD_MINIMUM) { SdMinimum = (max - 0.1).ToString(); }
                OnChanged("SdMaximum");
            }
        }
        // The active grabber
        public string ActiveGrabber {
            get {
                return Settings.Default.GRABBER;
            }
            set {
                // Null is ignored and an empty string is replaced by the default grabber file, so
                // this setter never stores an empty grabber.
                if (value == null) { return; }
                Settings.Default.GRABBER = value;
                if (Settings.Default.GRABBER == String.Empty) { Settings.Default.GRABBER = AvailableGrabbers.DEFAULT_GRABBER_FILE; }
                Settings.Default.Save();
                OnChanged("ActiveGrabber");
            }
        }
        // The list of available grabbers
        private ObservableCollection<DisplayedGrabber> _grabbers;
        public ObservableCollection<DisplayedGrabber> Grabbers {
            get {
                return _grabbers;
            }
            // Assigned only by the visibility handler, which builds a fresh list each time the
            // panel is shown.
            private set {
                _grabbers = value;
                OnChanged("Grabbers");
            }
        }
        // Autosave the movie infos
        public bool AutosaveMovie {
            get {
                return Settings.Default.MOVIE_AUTOSAVE;
            }
            set {
                Settings.Default.MOVIE_AUTOSAVE = value;
                Settings.Default.Save();
                OnChanged("AutosaveMovie");
            }
        }

        #endregion

        public MovieBasicsGroup() {
            // DataContext is set to the control itself so the XAML bindings reach these
            // properties.
            InitializeComponent();
            DataContext = this;
            _bw = new BackgroundWorker();
            _bw.WorkerSupportsCancellation = true;
            // Grabbers are initialized one after another, with cancellation checked only between
            // them; a grabber that is already initializing runs to completion.
            _bw.DoWork += delegate(object sender2, DoWorkEventArgs e2) {
                foreach (DisplayedGrabber g in Grabbers) {
                    if (_bw.CancellationPending) { return; }
                    g.InitializeGrabber();
                }
            };
            // Runs on the UI thread once the worker is no longer busy; the grabbers listed since
            // are initialized now, if the panel is still shown.
            _bw.RunWorkerCompleted += delegate(object sender3, RunWorkerCompletedEventArgs e3) {
                if (_initAgain && IsVisible) { _bw.RunWorkerAsync(); }
                // The flag is cleared either way, so a request made while the panel was hidden is
                // dropped rather than kept for the next showing.
                _initAgain = false;
            };
        }

        #region Panel Methods

        // Handles the visibility change
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            try {
                // Control the BackgroundWorker thread
                if ((e.NewValue is bool) && ((bool)e.NewValue)) {
                    // Without an open database nothing is loaded; grabbers and languages wait for
                    // a later showing.
                    if (_movieDatabase == null) { return; }
                    // Set the available grabbers
                    bool grabberFound;
                    // If GetGrabberList reports through grabberFound that no match was found, the
                    // setting falls back to the default file; otherwise ActiveGrabber is announced
                    // again so bindings resolve it against the new list.
                    Grabbers = AvailableGrabbers.GetGrabberList(out grabberFound);
                    if (!grabberFound) { ActiveGrabber = AvailableGrabbers.DEFAULT_GRABBER_FILE; }
                    else { OnChanged("ActiveGrabber"); }
                    // Run the grabber initialization thread, or after the last run once it has ended
                    if (!_bw.IsBusy) { _bw.RunWorkerAsync(); }
                    else { _initAgain = true; }

                    // Fetch the languages, if there was no database available so far
                    if (Languages == null || Languages.Count == 0) { FetchLanguages(false); }
                }
                else { _bw.CancelAsync(); }
            }
            catch (Exception ex) { ErrorLogger.Log("MovieBasicsGroup.UserControl_IsVisibleChanged(s,e)", ex); }
        }

        // Fetches the languages from the database
        private void FetchLanguages(bool recreateTable) {
            // The fetch runs on a worker while ShowDialog blocks this handler with a modal
            // progress dialog, which the completed handler closes; recreateTable rebuilds the
            // language table before reading it.
            try {
                // Init the progress bar + thread
                ProgressDialog dialog = new ProgressDialog();
                dialog.ProgressTitle = dialog.ProgressLabel = Internationalization.Grabbing_Language;
                dialog.IsProgressIndeterminate = true;
                dialog.Owner = Application.Current.MainWindow;
                BackgroundWorker bw = new BackgroundWorker();
                // init the fetch
                bw.DoWork += delegate(object sender, DoWorkEventArgs e) {
                    // Connects on demand, on the worker thread, before any database call.
                    if (!this._movieDatabase.IsConnected) { this._movieDatabase.Connect(); }
                    if (recreateTable) { this._movieDatabase.RecreateLanguageTable(); }
                    // Assigned from the worker thread, so this PropertyChanged is raised off the
                    // UI thread.
                    Languages = this._movieDatabase.GetLanguages(false);
                };
                #region Backgroundworker events

                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate(object sender, RunWorkerCompletedEventArgs e) {
                    if (dialog.IsVisible) { dialog.Close(); }
                    // A failed fetch leaves the database alone here.
                    if (e.Error != null) { ErrorLogger.Log("MovieBasicsGroup.FetchLanguages(r)", e.Error); return; }
                    // The database's default language is adopted only when no language is stored
                    // yet, i.e. the id is 0 or below.
                    if (MovieLanguage <= 0) { MovieLanguage = _movieDatabase.GetDefaultLanguageId(); }
                });
                #endregion
                // The worker starts before ShowDialog, whose modal loop keeps dispatching, so the
                // completed handler can run and close the dialog.
                bw.RunWorkerAsync();
                dialog.ShowDialog();
            }
            catch (Exception ex) { ErrorLogger.Log("MovieBasicsGroup.FetchLanguage(r)", ex); }
        }
        #endregion
        #region UI element actions
        // Refresh the language list
        private void RefreshLangButton_Click(object sender, RoutedEventArgs e) {
            // Refreshing rebuilds the language table instead of just rereading it.
            FetchLanguages(true);
        }
        // Checks the ratings values for a double value
        private void DoubleTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            // Filters each inserted range so the box keeps only digits and at most one separator,
            // either a dot or the culture's currency separator. Example: with "1.5" present,
            // pasting "2.3a" at the end gives "1.52.3a" (offset 3, end 7); the prefix already
            // holds a separator, so '.' and 'a' are removed, leaving "1.523".
            TextBox txt = sender as TextBox;
            if (txt == null)
                return;
            try {
                int cachedSelectionStart = txt.SelectionStart;
                foreach (TextChange change in e.Changes) {
                    int end = change.Offset + change.AddedLength;
                    // A separator before or after the inserted range already counts, so the
                    // insertion may not add a second one.
                    bool separatorExists = HasSeparator(txt.Text.Substring(0, change.Offset)) || HasSeparator(txt.Text.Substring(end));
                    // The length check is needed because each removal shortens the text while i
                    // and end are adjusted.
                    for (int i = change.Offset; i < end && i < txt.Text.Length; ++i) {
                        if (!IsNumber(txt.Text[i])) {
                            if (IsSeparator(txt.Text[i]) && !separatorExists) { separatorExists = true; }
                            else {
                                txt.Text = txt.Text.Remove(i, 1);
                                // Re-checks the character that moved into position i; the
                                // inserted range ends one earlier, and the caret moves back one
                                // per removed character.
                                --i;
                                --end;
                                txt.SelectionStart = --cachedSelectionStart;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { ErrorLogger.Log("MovieBasicsGroup.DoubleTextBox_TextChanged(s,e)", ex); }
        }
        /// <summary>
        /// Both the dot and the culture separator count, matching IsSeparator.
        /// </summary>
        private bool HasSeparator(string s) {
            return (s.Contains(".") || s.Contains(NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator));
        }
        private bool IsNumber(char c) {
            return c >= '0' && c <= '9';
        }
        private bool IsSeparator(char c) {
            return (c == '.' || c.ToString() == NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator);
        }

        // Scroll the grabber list to the selected item
        private void GrabberList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid == null) { return; }
                // Brings the newly selected row into view; a sender that is not a DataGrid is
                // ignored.
                dataGrid.ScrollIntoView(dataGrid.SelectedItem);
            }
            catch (Exception ex) { ErrorLogger.Log("MovieBasicsGroup.GrabberList_SelectionChanged(s,e)", ex); }
        }
        #endregion

        #region Picturegrabber methods
        private void GrabMissingInfoButton_Click(object sender, RoutedEventArgs e) {
            // The dialog is passed as the worker argument so Do_GrabMissingInfo can switch it to a
            // determinate bar sized to the movie count; whether the run finishes, fails or is
            // cancelled, the manager's movie list is refreshed afterwards.
            BackgroundWorker bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            ProgressDialog dialog = new ProgressDialog();
            dialog.IsProgressIndeterminate = true;
            dialog.Owner = Application.Current.MainWindow;
            dialog.ProgressTitle = dialog.ProgressLabel = Internationalization.Fetching_Info;
            // Runs whenever the dialog closes, whether the user closes it or the completed handler
            // does.
            dialog.Closed += delegate {
                if (bw != null && bw.IsBusy) {
                    bw.CancelAsync();
                }
                // Cancellation is only checked between movies, so a lookup in progress is stopped
                // here directly.
                // Read once: the worker may null the field meanwhile.
                Thread grabberThread = _grabberThread;
                if (grabberThread != null && grabberThread.IsAlive) { grabberThread.Abort(); }
            };
            bw.DoWork += new DoWorkEventHandler(Do_GrabMissingInfo);
            bw.ProgressChanged += delegate(object s, ProgressChangedEventArgs args) {
                this.Dispatcher.Invoke((Action)delegate {
                    // Each report adds its percentage, which is always 1, so the bar counts movies
                    // and the label shows the current title.
                    dialog.ProgressValue += args.ProgressPercentage;
                    dialog.ProgressLabel = args.UserState as string;
                });
            };
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate(object s, RunWorkerCompletedEventArgs args) {
                if (dialog.IsVisible) { dialog.Close(); }
                DatabaseManager man = DatabaseManager.ActiveManager;
                if (man != null) { man.UpdateMovies(); }
            });
            bw.RunWorkerAsync(dialog);
            dialog.ShowDialog();
        }

        private void Do_GrabMissingInfo(object sender, DoWorkEventArgs e) {
            // Runs on the worker thread; the grabber is resolved once from the saved setting for
            // the whole run, and any exception ends the run after logging, keeping movies already
            // saved.
            try {
                BackgroundWorker bw = sender as BackgroundWorker;
                ProgressDialog dialog = e.Argument as ProgressDialog;
                IGrabber grabber = AvailableGrabbers.GetGrabber(Settings.Default.GRABBER);
                if (!_movieDatabase.IsConnected) { _movieDatabase.Connect(); }

                List<Movie> allMovies = _movieDatabase.GetMovies();
                // The dialog belongs to the UI thread, so its properties are set through the
                // Dispatcher.
                this.Dispatcher.Invoke((Action)delegate {
                    dialog.IsProgressIndeterminate = false;
                    dialog.ProgressMaximum = allMovies.Count;
                    dialog.ProgressTitle = Internationalization.Updating_Database;
                });
                foreach (Movie m in allMovies) {
                    // Cancellation is seen only here, once per movie, before its lookup starts.
                    if (bw.CancellationPending) { e.Cancel = true; return; }
                    bw.ReportProgress(1, m.Title);
                    // Each flag marks one missing field: cover and backdrop count as missing when
                    // their file is absent on disk, and the year counts as missing when it is 0 or
                    // 1885.
                    bool ifActors = m.Actors.Count == 0;
                    bool ifBackdrop = !System.IO.File.Exists(m.BackdropPath);
                    bool ifCert = String.IsNullOrWhiteSpace(m.Certification);
                    bool ifCover = !System.IO.File.Exists(m.CoverPath);
                    bool ifDirectors = m.Director.Count == 0;
                    bool ifPlot = String.IsNullOrWhiteSpace(m.Plot);
                    bool ifRuntime = m.Runtime == 0;
                    bool ifTagline = String.IsNullOrWhiteSpace(m.Tagline);
                    bool ifYear = m.Year == 0 || m.Year == 1885;

                    // Movies missing nothing are skipped without any online lookup.
                    if (ifActors || ifBackdrop || ifCert || ifCover || ifDirectors || ifPlot || ifRuntime || ifTagline || ifYear) {
                        // The year is appended only when known, e.g. "Alien 1979" rather than
                        // "Alien", to narrow the search.
                        string search = string.Format("{0}{1}", m.Title, ifYear ? "" : " " + m.Year);
                        MovieResult res;

                        // A lookup that fails, times out or returns an unset result leaves the
                        // movie untouched.
                        if (GrabMovieInformation(grabber, search, out res) && res != null && res.IsSet) {
                            string backdrop = null;
                            string cover = null;
                            List<Person> directors = null;
                            List<Person> actors = null;

                            // Person lists are either converted from the result or passed through
                            // unchanged, so SaveMovie always receives both lists; cover and
                            // backdrop stay null when their file already exists.
                            if (ifActors) { actors = Convert(res.Cast); }
                            else { actors = m.Actors; }
                            if (ifBackdrop) { backdrop = res.BackdropPath; }
                            if (ifCert) { m.Certification = res.Certification; }
                            if (ifCover) { cover = res.CoverPath; }
                            if (ifDirectors) { directors = Convert(res.Director); }
                            else { directors = m.Director; }
                            if (ifPlot) { m.Plot = res.Plot; }
                            if (ifRuntime) { m.Runtime = res.Runtime; }
                            if (ifTagline) { m.Tagline = res.Tagline; }
                            if (ifYear) { m.Year = res.Year; }

                            // Only the fields flagged as missing were changed on m before this
                            // save.
                            _movieDatabase.SaveMovie(m, m.Files, directors, actors, cover, backdrop);
                        }
                    }
                }
            }
            catch (Exception ex) { ErrorLogger.Log("MovieBasicsGroup.Do_GrabMissingInfo(s,e)", ex); }
        }

        /// <summary>
        /// A single search hit is used as returned. With several hits, it gives up unless
        /// TAKE_FIRST_MATCH is set; if it is, full details for the first hit's Id are fetched on a
        /// timed thread. A fetch that throws yields an empty MovieResult, which the caller checks
        /// through IsSet.
        /// </summary>
        private bool GrabMovieInformation(IGrabber grabber, string searchTerm, out MovieResult movieResult) {
            movieResult = null;
            List<MovieResult> movies = GetMovieResultList(grabber, searchTerm);
            // Null means the search timed out; an empty list means no hits or a logged error.
            if (movies == null || movies.Count == 0 || movies[0] == null) { return false; }
            if (movies.Count == 1) { movieResult = movies[0]; return true; }
            if (!Settings.Default.TAKE_FIRST_MATCH) { return false; }

            MovieResult mres = null;
            bool grabbingFinished = false;
            AutoResetEvent signal = new AutoResetEvent(false);
            this._grabberThread = new Thread(delegate() {
                try {
                    mres = grabber.GetMovieInfo(movies[0].Id);
                    grabbingFinished = true;
                }
                catch (ThreadAbortException) { }
                catch (Exception x) {
                    ErrorLogger.Log("MovieBasicsGroup.GrabMovieInformation(a, e); An error occurred while trying to find movie info online", x);
                    mres = new MovieResult();
                }
                finally { signal.Set(); }
            });
            this._grabberThread.IsBackground = true;
            // Fires once after GRAB_INFO_TIMEOUT milliseconds; a period of Timeout.Infinite stops
            // it from repeating.
            Timer timer = new Timer(delegate(object o) {
                signal.Set();
            }, null, GlobalSettings.GRAB_INFO_TIMEOUT, Timeout.Infinite);
            this._grabberThread.Start();
            // The thread's finally block or the timer, whichever comes first, releases this wait,
            // so a lookup blocks for at most GRAB_INFO_TIMEOUT milliseconds. Disposing the timer
            // afterwards keeps it referenced, so it is not collected before it fires.
            signal.WaitOne();
            timer.Dispose();

            // grabbingFinished tells completion apart from timeout; on timeout the thread is
            // aborted, the field is cleared and false is returned.
            if (!grabbingFinished && this._grabberThread != null && this._grabberThread.IsAlive) {
                this._grabberThread.Abort();
                this._grabberThread = null;
                return false;
            }
            // Reached after a finished fetch or a logged error.
            movieResult = mres;
            return true;
        }

        /// <summary>
        /// Uses the same timed-thread pattern as GrabMovieInformation: returns null on timeout, an
        /// empty list after a logged error, and otherwise the grabber's list.
        /// </summary>
        private List<MovieResult> GetMovieResultList(IGrabber grabber, string searchTerm) {
            List<MovieResult> movies = null;
            bool grabbingFinished = false;
            AutoResetEvent signal = new AutoResetEvent(false);
            this._grabberThread = new Thread(delegate() {
                try {
                    movies = grabber.FindMovie(searchTerm);
                    grabbingFinished = true;
                }
                catch (ThreadAbortException) { }
                catch (Exception x) {
                    ErrorLogger.Log("MovieBasicsGroup.GetMovieResultList(a, e); An error occurred while trying to find movies online", x);
                    movies = new List<MovieResult>();
                }
                finally { signal.Set(); }
            });
            this._grabberThread.IsBackground = true;
            Timer timer = new Timer(delegate(object o) {
                signal.Set();
            }, null, GlobalSettings.GRAB_INFO_TIMEOUT, Timeout.Infinite);
            this._grabberThread.Start();
            signal.WaitOne();
            timer.Dispose();

            if (!grabbingFinished && this._grabberThread != null && this._grabberThread.IsAlive) {
                this._grabberThread.Abort();
                this._grabberThread = null;
                return null;
            }
            return movies;
        }

        /// <summary>
        /// Turns grabber persons into new Person records with id -1; a null input gives an empty
        /// list, and blank names and names already added, as matched by IndexOfName, are skipped.
        /// </summary>
        private List<Person> Convert(List<PersonResult> persons) {
            List<Person> ps = new List<Person>();
            if (persons == null) { return ps; }
            foreach (PersonResult d in persons) {
                // Do not accept two times the same names
                if (!String.IsNullOrWhiteSpace(d.Name) && this.IndexOfName(ps, d.Name) == -1) {
                    ps.Add(new Person(-1, d.Name));
                }
            }
            return ps;
        }
        /// <summary>
        /// Scans the list in order and returns the position of the first person whose Equals
        /// accepts the name, or -1.
        /// </summary>
        private int IndexOfName(List<Person> persons, string name) {
            int cnt = 0;
            foreach (Person p in persons) {
                if (p.Equals(name)) { return cnt; }
                cnt++;
            }
            return -1;
        }
        #endregion
        #region INotifyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised on the calling thread; the null check covers the case of no subscribers.
        /// </summary>
        public void OnChanged(String propertyName) {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        }
        #endregion
    }
}
