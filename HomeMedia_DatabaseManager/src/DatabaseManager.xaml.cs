using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using HomeMedia_DatabaseManager.Common_Files;
using HomeMedia_DatabaseManager.Dialogs;
using HomeMedia_DatabaseManager.Properties;
using HomeMedia_DatabaseManager.Series_Files.Grabber;
using HomeMedia_Main;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.wpf;
using HomeMedia_Main.Movie_Files;
using HomeMedia_Main.Series_Files;
using HomeMedia_Main.Series_Files.DatabaseObjects;

namespace HomeMedia_DatabaseManager
{
    /// <summary>
    /// The main window: the movie, series and music tabs, the manual import and the settings. It
    /// wires the tabs together: one database per kind for its database, scan and check tabs, a
    /// scan locks the other tabs of its kind until it ends, a file deleted by a check leaves the
    /// database tab.
    /// </summary>
    public partial class DatabaseManager : Window
    {
        /// <summary>
        /// The open window, for the settings groups (set before any of them is shown).
        /// </summary>
        public static DatabaseManager ActiveManager { get; private set; }

        /// <summary>
        /// The TheTVDB series grabbed in this session, by id (a series scan starts it anew).
        /// </summary>
        public Dictionary<int, OnlineSeries> GrabbedSeries { get; private set; }

        public DatabaseManager()
        {
            ActiveManager = this;
            GrabbedSeries = new Dictionary<int, OnlineSeries>();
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

                // Series: the same, the check tab spells its database in lower case
                seriesTab.scanTab.SeriesDatabase = seriesTab.databaseTab.SeriesDatabase;
                seriesTab.dbCheckTab.seriesDatabase = seriesTab.databaseTab.SeriesDatabase;
                seriesTab.scanTab.LocalSeriesFolderScan = LockSeries;
                seriesTab.scanTab.LocalSeriesFolderScanCompleted = UnlockSeries;
                seriesTab.dbCheckTab.RemoveEpisode = seriesTab.databaseTab.RemoveEpisodePath;

                // Music: the same, the scan tab spells its database in lower case
                musicTab.scanTab.musicDatabase = musicTab.databaseTab.MusicDatabase;
                musicTab.dbCheckTab.MusicDatabase = musicTab.databaseTab.MusicDatabase;
                musicTab.scanTab.LocalMusicFolderScan = LockMusic;
                musicTab.scanTab.LocalMusicFolderScanCompleted = UnlockMusic;
                musicTab.dbCheckTab.RemoveTrack = musicTab.databaseTab.RemoveMusicPath;

                manualImportTab.MovieImport = ImportMovie;
                manualImportTab.EpisodeImport = ImportEpisode;
                manualImportTab.TrackImport = ImportTrack;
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
            seriesTab.databaseTab.Update();
            musicTab.databaseTab.Update();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A running scan aborts its grabber thread
            movieTab.scanTab.Stop();
            movieTab.dbCheckTab.Stop();
            seriesTab.scanTab.Stop();
            seriesTab.dbCheckTab.Stop();
            musicTab.scanTab.Stop();
            musicTab.dbCheckTab.Stop();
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
                seriesTab.scanTab.Update();
                seriesTab.dbCheckTab.Update();
                seriesTab.databaseTab.Reconnect();
                musicTab.scanTab.Update();
                musicTab.dbCheckTab.Update();
                musicTab.databaseTab.Reconnect();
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
                // A stored file is refused, as the movie database tab refuses it.
                var database = movieTab.databaseTab.MovieDatabase;
                if (!database.IsConnected)
                    database.Connect();
                if (database.IsFileInDB(new HomeMedia_Main.Movie_Files.DatabaseObjects.File(-1, path)))
                {
                    WPFMessageBox.Show(this, string.Format("{0}: {1}", Internationalization.Error_File_In_DB, path), Internationalization.Error_File_In_DB, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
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

        #region Series

        /// <summary>
        /// A series scan started: the other series tabs and the episode import wait for its end.
        /// </summary>
        public void LockSeries()
        {
            seriesTab.databaseTab.IsEnabled = false;
            seriesTab.dbCheckTab.LockSeries();
            manualImportTab.episodeImport.IsEnabled = false;
        }

        /// <summary>
        /// The series scan ended: the series are loaded again (which enables the database tab).
        /// </summary>
        public void UnlockSeries()
        {
            seriesTab.dbCheckTab.UnlockSeries();
            manualImportTab.episodeImport.IsEnabled = true;
            seriesTab.databaseTab.Update();
        }

        /// <summary>
        /// Lets the user pick the episode of the file online, stores it as the series scan does
        /// (with its season and series when they are new) and shows it on the database tab.
        /// </summary>
        private void ImportEpisode(string path)
        {
            try
            {
                SeriesDatabase database = seriesTab.databaseTab.SeriesDatabase;
                if (!database.IsConnected)
                    database.Connect();
                if (database.IsEpisodeInDB(path))
                {
                    WPFMessageBox.Show(this, Internationalization.Info_Episode_Exists + ".", Internationalization.Info_Episode_Exists, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                var dialog = new SeriesGrabberDialog(GrabbedSeries, database);
                dialog.Owner = this;
                dialog.ShowGrabbingDialog(new FileModeEpisodePath(path));
                OnlineEpisode chosen = dialog.ChosenEpisode;
                if (chosen == null || chosen.Series == null)
                    return;
                int index = chosen.Series.Seasons.IndexOf(new OnlineSeason(chosen.SeasonNumber));
                if (index == -1)
                    return;
                OnlineSeason oSeason = chosen.Series.Seasons[index];

                Series stored = null;
                var bg = new BackgroundGrabWorker(-1);
                bg.IsProgressIndeterminate = true;
                bg.ProgressTitle = Internationalization.Updating_Database;
                bg.ProgressLabel = Internationalization.Updating;
                bg.DoGrabbing += delegate(object sender, DoWorkEventArgs e)
                {
                    if (!database.IsConnected)
                        database.Connect();
                    seriesTab.scanTab.InsertEpisodeFile(oSeason, chosen, path);
                    stored = database.GetSeries(chosen.Series.SeriesId);
                };
                bg.GrabbingCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
                {
                    if (e.Error != null)
                        ErrorLogger.Log("DatabaseManager.ImportEpisode(p)", e.Error);
                    if (stored == null)
                        return;
                    // The stored objects, with the images kept in the thumbs folder
                    foreach (Season season in stored.Seasons)
                        foreach (Episode episode in season.Episodes)
                            if (episode.OnlineId == chosen.EpisodeId)
                                seriesTab.databaseTab.AddEpisode(stored, season, episode);
                };
                bg.StartGrabbing();
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("DatabaseManager.ImportEpisode(p)", ex);
            }
        }

        #endregion

        #region Music

        /// <summary>
        /// A music scan started: the other music tabs and the track import wait for its end.
        /// </summary>
        public void LockMusic()
        {
            musicTab.databaseTab.IsEnabled = false;
            musicTab.dbCheckTab.LockMusic();
            manualImportTab.trackImport.IsEnabled = false;
        }

        /// <summary>
        /// The music scan ended: the artists are loaded again (which enables the database tab).
        /// </summary>
        public void UnlockMusic()
        {
            musicTab.dbCheckTab.UnlockMusic();
            manualImportTab.trackImport.IsEnabled = true;
            musicTab.databaseTab.Update();
        }

        /// <summary>
        /// Lets the user file the track with the MusicGrabberDialog, then stores what is new of
        /// it (artist, genre, album, track, in that order, as the music scan does) and shows it
        /// in the music database tab.
        /// </summary>
        private void ImportTrack(string path)
        {
            try
            {
                var musicPath = new HomeMedia_Main.Music_Files.FileModeMusicPath(path);
                musicPath.Parse();
                var database = musicTab.databaseTab.MusicDatabase;
                if (!database.IsConnected)
                    database.Connect();
                if (database.IsTrackInDB(path))
                {
                    WPFMessageBox.Show(this, Internationalization.Info_Track_Exists + ".", Internationalization.Info_Track_Exists, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                var dialog = new Dialogs.MusicGrabberDialog(database);
                dialog.Owner = this;
                // Returns once the dialog is closed
                dialog.ShowGrabbingDialog(musicPath);
                var artist = dialog.Result;
                if (artist == null)
                    return;

                var album = artist.Albums[0];
                var track = album.Tracks[0];
                track.Duration = musicPath.ParsedDuration;
                if (artist.Id < 0)
                    database.InsertArtist(artist);
                if (artist.Id >= 0 && album.Id < 0)
                {
                    if (album.Genre.Id < 0)
                        database.InsertGenre(album.Genre);
                    album.ArtistId = artist.Id;
                    database.InsertAlbum(album);
                }
                if (album.Id >= 0)
                {
                    track.AlbumId = album.Id;
                    database.InsertTrack(track);
                }
                if (!string.IsNullOrEmpty(dialog.TemporaryCoverFile) && !HomeMedia_Main.Common_Files.FileUtil.DeleteTempFile(dialog.TemporaryCoverFile))
                    ErrorLogger.LogWarning("DatabaseManager.ImportTrack(p);\nCouldn't delete temporary file: " + dialog.TemporaryCoverFile);
                if (track.Id >= 0)
                    musicTab.databaseTab.AddTrack(artist, album, track);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("DatabaseManager.ImportTrack(p)", ex);
            }
        }

        #endregion
    }
}
