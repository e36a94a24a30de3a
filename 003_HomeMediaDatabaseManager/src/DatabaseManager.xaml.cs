using System;
using System.ComponentModel;
using System.Windows;
using HomeMedia_DatabaseManager.Properties;
using HomeMedia_Main;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.Movie_Files;

namespace HomeMedia_DatabaseManager
{
    /// <summary>
    /// The main window: the movie tabs, the manual import and the settings. It wires the tabs
    /// together: one database per kind for its database, scan and check tabs, a scan locks the
    /// other tabs of its kind until it ends, a file deleted by a check leaves the database tab.
    /// </summary>
    public partial class DatabaseManager : Window
    {
        /// <summary>
        /// The open window, for the settings groups (set before any of them is shown).
        /// </summary>
        public static DatabaseManager ActiveManager { get; private set; }

        // SERIES: public Dictionary<int, OnlineSeries> GrabbedSeries { get; private set; }
        //         (the TheTVDB series grabbed in this session, by id; the series issue adds it)

        public DatabaseManager()
        {
            ActiveManager = this;
            // Loaded first, so the texts set from code are in the chosen language
            Internationalization.LoadLanguage();

            InitializeComponent();

            try
            {
                // Movies: the database tab's database is shared with the scan and check tabs
                movieTab.scanTab.MovieDatabase = movieTab.databaseTab.MovieDatabase;
                movieTab.dbCheckTab.MovieDatabase = movieTab.databaseTab.MovieDatabase;
                movieTab.scanTab.LocalMovieFolderScan = LockMovies;
                movieTab.scanTab.LocalMovieFolderScanCompleted = UnlockMovies;
                movieTab.dbCheckTab.RemoveMovie = movieTab.databaseTab.RemoveMoviePath;

                // SERIES: the series issue wires its tabs here, as the movie tabs above
                //         (LockSeries/UnlockSeries, RemoveEpisode -> RemoveEpisodePath).
                // MUSIC: the music issue wires its tabs here, as the movie tabs above
                //        (LockMusic/UnlockMusic, RemoveTrack -> RemoveMusicPath).

                manualImportTab.MovieImport = ImportMovie;
                // SERIES: manualImportTab.EpisodeImport = ImportEpisode;
                // MUSIC: manualImportTab.TrackImport = ImportTrack;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("DatabaseManager()", ex);
            }

            GlobalSettings.ClearLogFolder();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Nothing else loads the lists
            movieTab.databaseTab.Update();
            // SERIES: seriesTab's database tab Update()
            // MUSIC: musicTab's database tab Update()
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A running scan aborts its grabber thread
            movieTab.scanTab.Stop();
            movieTab.dbCheckTab.Stop();
            // SERIES: Stop() the series scan and check tabs
            // MUSIC: Stop() the music scan and check tabs
        }

        /// <summary>
        /// Connects the databases again (after the database or thumbs folder changed).
        /// </summary>
        public void Reconnect()
        {
            try
            {
                movieTab.scanTab.Update();
                movieTab.dbCheckTab.Update();
                movieTab.databaseTab.Reconnect();
                // SERIES: Update() the series scan and check tabs, Reconnect() its database tab
                // MUSIC: Update() the music scan and check tabs, Reconnect() its database tab
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("DatabaseManager.Reconnect()", ex);
            }
        }

        /// <summary>
        /// Loads the movie list again.
        /// </summary>
        public void UpdateMovies()
        {
            movieTab.databaseTab.Update();
        }

        #region Movies

        /// <summary>
        /// A movie scan started: the other movie tabs and the movie import wait for its end.
        /// </summary>
        public void LockMovies()
        {
            movieTab.databaseTab.IsEnabled = false;
            movieTab.dbCheckTab.LockMovies();
            manualImportTab.movieImport.IsEnabled = false;
        }

        /// <summary>
        /// The movie scan ended: the movies are loaded again (which enables the database tab).
        /// </summary>
        public void UnlockMovies()
        {
            movieTab.dbCheckTab.UnlockMovies();
            manualImportTab.movieImport.IsEnabled = true;
            movieTab.databaseTab.Update();
        }

        /// <summary>
        /// Fills the movie form from the file, and finds its information online when grab is set.
        /// </summary>
        private void ImportMovie(string path, bool grab)
        {
            try
            {
                var moviePath = new FileModeMoviePath(path);
                moviePath.Parse();
                if (Settings.Default.SWITCH_MOVIE_TAB)
                {
                    mainTabs.SelectedItem = movieTabItem;
                    movieTab.movieTabs.SelectedItem = movieTab.databaseTabItem;
                }
                movieTab.databaseTab.UpdateMovieForm(moviePath, grab);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("DatabaseManager.ImportMovie(p,g)", ex);
            }
        }

        #endregion

        // SERIES: #region Series: LockSeries(), UnlockSeries(), ImportEpisode(string path)
        //         (SeriesGrabberDialog(GrabbedSeries, db).ShowGrabbingDialog, then AddEpisode)
        // MUSIC: #region Music: LockMusic(), UnlockMusic(), ImportTrack(string path)
        //        (MusicGrabberDialog(db).ShowGrabbingDialog, then AddTrack)
    }
}
