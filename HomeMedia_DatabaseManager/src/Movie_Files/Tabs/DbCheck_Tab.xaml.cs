/*
 * Scans the database's movie files on a BackgroundWorker, checks whether each stored path still
 * exists on disk, and adds the missing ones to a list that the view binds to. The movies are
 * loaded and counted on the UI thread first, so the progress bar gets its maximum before the
 * worker starts. The worker marshals each missing file back to the UI thread. Deleting removes the
 * selected rows one by one, both from the database by path and from the list, and raises
 * RemoveMovie for each. The dbCheck_bw field is shared by Stop, the scan button and the lock
 * methods, and isMoviesLocked decides whether a finishing check may enable the control.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.Movie_Files;
using HomeMedia_Main.Movie_Files.DatabaseObjects;
using HomeMedia_Main.wpf;

namespace HomeMedia_DatabaseManager.Movie_Files.Tabs
{
    /// <summary>
    /// Lists the stored movie files that no longer exist and deletes the chosen ones from the
    /// database, telling RemoveMovie of each.
    /// </summary>
    public partial class DbCheck_Tab : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// A stored file that is missing, with the ids of its movie and of the file.
        /// </summary>
        public class MissingFile
        {
            /// <summary>
            /// MovieId and FileId are only passed on to RemoveMovie, while Path is the key that
            /// DeleteMovie uses.
            /// </summary>
            public int MovieId { get; set; }
            public int FileId { get; set; }
            public string Title { get; set; }
            public string Path { get; set; }
        }

        /// <summary>
        /// Set by the host: the database the other movie tabs use.
        /// </summary>
        public MovieDatabase MovieDatabase { get; set; }

        /// <summary>
        /// Raised after each file is deleted from the database, with the ids of its movie and
        /// of the file.
        /// </summary>
        public delegate void MovieRemovalNotifier(int movieId, int fileId);
        /// <summary>
        /// A public delegate field that may be null, so it is checked before each call and is
        /// invoked on the UI thread once per deleted row.
        /// </summary>
        public MovieRemovalNotifier RemoveMovie;

        /// <summary>
        /// Set in the constructor so that DbCheckMovieList.Clear() in the scan handler has a list
        /// even before Update runs.
        /// </summary>
        private ObservableCollection<MissingFile> _dbCheckMovieList;
        private MissingFile _currentMoviePath;
        /// <summary>
        /// A new worker is created per scan, and the field is null until the first scan, hence the
        /// null checks in Stop and the scan handler.
        /// </summary>
        private BackgroundWorker dbCheck_bw;
        /// <summary>
        /// Set while the movies are locked, so a check that finishes then does not enable the tab.
        /// </summary>
        private bool isMoviesLocked;

        public ObservableCollection<MissingFile> DbCheckMovieList
        {
            get { return _dbCheckMovieList; }
            set
            {
                _dbCheckMovieList = value;
                // Raises the change so the bound grid picks up a replaced collection, as Update
                // does.
                OnChanged("DbCheckMovieList");
            }
        }

        public MissingFile CurrentMoviePath
        {
            get { return _currentMoviePath; }
            set
            {
                _currentMoviePath = value;
                OnChanged("CurrentMoviePath");
            }
        }

        public DbCheck_Tab()
        {
            InitializeComponent();
            _dbCheckMovieList = new ObservableCollection<MissingFile>();
            // The XAML bindings resolve DbCheckMovieList and CurrentMoviePath against this control
            // itself.
            DataContext = this;
        }

        public void Update()
        {
            Stop();
            // Replaces the list rather than clearing it, and relies on the setter's notification
            // to rebind the grid.
            DbCheckMovieList = new ObservableCollection<MissingFile>();
        }

        /// <summary>
        /// Requests the running check to stop; it stops before its next file.
        /// </summary>
        public void Stop()
        {
            if (dbCheck_bw != null && dbCheck_bw.IsBusy)
                dbCheck_bw.CancelAsync();
        }

        public void LockMovies()
        {
            Stop();
            isMoviesLocked = true;
            // Disabling here is kept in place by DbCheckScan_Completed, which checks
            // isMoviesLocked before enabling again.
            IsEnabled = false;
        }

        public void UnlockMovies()
        {
            IsEnabled = true;
            isMoviesLocked = false;
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.A:
                    // AltGr is reported as Ctrl+Alt: AltGr+A must not select every row
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && !Keyboard.IsKeyDown(Key.RightAlt))
                        dbCheckDataList.SelectAll();
                    break;
                case Key.Delete:
                    // Passes null event args, which DeleteFromDB_Click never reads.
                    DeleteFromDB_Click(sender, null);
                    break;
            }
        }

        private void DbCheck_ScanButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // While a check runs the button reads Cancel
                if (dbCheck_bw != null && dbCheck_bw.IsBusy)
                {
                    dbCheck_bw.CancelAsync();
                    return;
                }

                DbCheckMovieList.Clear();
                dbCheck_bw = new BackgroundWorker();
                dbCheck_bw.WorkerReportsProgress = true;
                dbCheck_bw.WorkerSupportsCancellation = true;
                dbCheck_bw.DoWork += Do_DbCheckMovieScan;
                dbCheck_bw.ProgressChanged += DbCheckScan_ProgressChanged;
                dbCheck_bw.RunWorkerCompleted += DbCheckScan_Completed;

                // The movie list is fetched here on the UI thread and handed to the worker as its
                // argument, so the worker makes no database call of its own.
                if (!MovieDatabase.IsConnected)
                    MovieDatabase.Connect();
                var movies = MovieDatabase.GetMovies();
                int count = 0;
                foreach (Movie movie in movies)
                    count += movie.Files.Count;
                // One step per file, with a floor of 1, so a database with zero files still gives
                // the bar a positive maximum.
                dbCheck_progressBar.Maximum = Math.Max(1, count);

                dbCheck_bw.RunWorkerAsync(movies);
                dbCheck_scanButton.Content = Internationalization.Cancel;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("DbCheck_Tab.DbCheck_ScanButton_Click(s,e) MOVIE", ex);
            }
        }

        private void Do_DbCheckMovieScan(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The cast requires GetMovies to return a List<Movie>, otherwise the exception is
                // logged and the check ends with nothing listed.
                foreach (Movie movie in (List<Movie>)e.Argument)
                {
                    foreach (var file in movie.Files)
                    {
                        // Cancellation is checked before every file, so a cancel takes effect
                        // before the next existence check.
                        if (dbCheck_bw.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        // Reports 1 per file, and DbCheckScan_ProgressChanged adds it as a step
                        // count, so the bar ends at the file count.
                        dbCheck_bw.ReportProgress(1);

                        if (!System.IO.File.Exists(file.Path))
                        {
                            var missing = new MissingFile { MovieId = movie.Id, FileId = file.Id, Title = movie.Title, Path = file.Path };
                            // Invoke runs the add on the UI thread because the bound
                            // ObservableCollection must be changed there, and it blocks the worker
                            // until the row is added.
                            Dispatcher.Invoke(new Action(() => DbCheckMovieList.Add(missing)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("DbCheck_Tab.Do_DbCheckMovieScan(s,e)", ex);
            }
        }

        private void DbCheckScan_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Treats ProgressPercentage as a number of steps, not a percentage.
            dbCheck_progressBar.Value += e.ProgressPercentage;
        }

        private void DbCheckScan_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after success, cancellation or a logged error alike, and it also resets the
            // button caption and the bar.
            if (!isMoviesLocked)
                IsEnabled = true;
            dbCheck_scanButton.Content = Internationalization.Scan;
            dbCheck_progressBar.Value = 0;
            dbCheck_progressBar.Maximum = 1;
        }

        private void DeleteFromDB_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no row selected, the Delete key and the button both do nothing.
                if (CurrentMoviePath == null)
                    return;

                if (WPFMessageBox.Show(Application.Current.MainWindow,
                                       Internationalization.Warning_Delete_Item_Msg,
                                       Internationalization.Warning_Delete_Item,
                                       MessageBoxButton.YesNo,
                                       MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    Application.Current.MainWindow.Cursor = Cursors.Wait;

                    // Removing the current row moves the two-way selection to the next selected
                    // row, or to null when none is left (Ctrl+A, Delete removes every row).
                    while (CurrentMoviePath != null)
                    {
                        var missing = CurrentMoviePath;
                        int deletedFiles, deletedMovies;
                        // Deletion is by path, and the returned counts are not used here.
                        MovieDatabase.DeleteMovie(missing.Path, out deletedFiles, out deletedMovies);
                        DbCheckMovieList.Remove(missing);
                        // If removing the row did not move the selection elsewhere, clearing it
                        // here is what ends the loop.
                        if (CurrentMoviePath == missing)
                            CurrentMoviePath = null;
                        if (RemoveMovie != null)
                            RemoveMovie(missing.MovieId, missing.FileId);
                    }

                    Application.Current.MainWindow.Cursor = null;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("DbCheck_Tab.DeleteFromDB_Click(s,e) MOVIE", ex);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnChanged(string propertyName)
        {
            // Copy-free null check; with no subscribers the change is simply not reported.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
