/*
 * Lists the episode files recorded in the series database whose paths no longer exist on disk, and
 * lets the user delete those entries. The scan button starts a BackgroundWorker that is kept in
 * dbCheck_bw; clicking the button again while it runs asks it to cancel. Do_DbCheckEpisodeScan
 * adds missing files to DbCheckSeriesList on the UI thread. DbCheckScan_ProgressChanged advances
 * the progress bar, and DbCheckScan_Completed resets the button and the bar. Deletion goes through
 * seriesDatabase and then reports each removed episode through RemoveEpisode, so other views can
 * drop it.
 */
using HomeMedia_Main;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.Series_Files;
using HomeMedia_Main.Series_Files.DatabaseObjects;
using HomeMedia_Main.wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;

namespace HomeMedia_DatabaseManager.Series_Files.Tabs
{
    public partial class DbCheck_Tab : INotifyPropertyChanged
    {
        #region fields

        #region public

        /// <summary>
        /// Must be assigned before a scan or delete; both use it without a null check, and any
        /// exception that follows is only logged.
        /// </summary>
        public SeriesDatabase seriesDatabase { get; set; }
        
        #region delegates

        /// <summary>
        /// Called once per deleted episode, with the series id that the database returned for that
        /// episode.
        /// </summary>
        public delegate void EpisodeRemovalNotifier(int seriesId, Episode episode);
        public EpisodeRemovalNotifier RemoveEpisode;

        #endregion

        #endregion

        #region private

        /// <summary>
        /// Bound list of missing episode files; while a scan runs it is filled from the worker
        /// thread through the Dispatcher.
        /// </summary>
        private ObservableCollection<FileModeEpisodePath> _dbCheckSeriesList;
        private FileModeEpisodePath _currentEpisodePath;
        private BackgroundWorker dbCheck_bw;
        /// <summary>
        /// Set by LockSeries so that a scan finishing later does not re-enable the locked tab.
        /// </summary>
        private bool isSeriesLocked;

        #endregion

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region properties

        public ObservableCollection<FileModeEpisodePath> DbCheckSeriesList
        {
            get { return _dbCheckSeriesList; }
            set
            {
                _dbCheckSeriesList = value;
                this.OnChanged("DbCheckSeriesList");
            }
        }
        public FileModeEpisodePath CurrentEpisodePath
        {
            get { return this._currentEpisodePath; }
            set
            {
                this._currentEpisodePath = value;
                this.OnChanged("CurrentEpisodePath");
            }
        }

        #endregion

        #region constructor

        public DbCheck_Tab()
        {
            this.InitializeComponent();

            this.isSeriesLocked = false;

            //init data
            _dbCheckSeriesList = new ObservableCollection<FileModeEpisodePath>();

            //set the DataContext for all bindings
            this.DataContext = this;
        }

        #endregion

        #region methods

        /// <summary>
        /// Cancels any running scan and swaps in a new empty list; going through the property
        /// raises the change so bindings pick up the new instance.
        /// </summary>
        public void Update()
        {
            this.Stop();

            this.DbCheckSeriesList = new ObservableCollection<FileModeEpisodePath>();
        }

        /// <summary>
        /// Only requests cancellation; the worker stops when it next checks CancellationPending in
        /// its loop.
        /// </summary>
        public void Stop()
        {
            if (dbCheck_bw != null && dbCheck_bw.IsBusy)
            {
                dbCheck_bw.CancelAsync();
            }
        }

        /// <summary>
        /// Stops the scan before setting the lock flag, so that DbCheckScan_Completed keeps the tab
        /// disabled.
        /// </summary>
        public void LockSeries()
        {
            this.Stop();

            this.isSeriesLocked = true;
            this.IsEnabled = false;
        }

        public void UnlockSeries()
        {
            this.IsEnabled = true;
            this.isSeriesLocked = false;
        }


        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.A:
                    // Right Alt is excluded because Windows reports AltGr as Ctrl plus right Alt,
                    // and AltGr+A should not select everything.
                    if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && !Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        this.dbCheckDataList.SelectAll();
                    }break;
                // Reuses the button handler with null event args; that handler does not read its
                // arguments.
                case Key.Delete: this.DeleteFromDB_Click(sender, null); break;
            }
        }

        #region scan
        private void DbCheck_ScanButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The same button also works as Cancel while a scan is running, so a second click
                // ends the scan here.
                if (dbCheck_bw != null && dbCheck_bw.IsBusy)
                {
                    dbCheck_bw.CancelAsync();
                    return;
                }

                //setup for New Scan
                if (this.DbCheckSeriesList == null)
                {
                    this.DbCheckSeriesList = new ObservableCollection<FileModeEpisodePath>();
                }
                else { this.DbCheckSeriesList.Clear(); }

                var worker = new BackgroundWorker();

                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;

                //add delegates
                worker.DoWork += Do_DbCheckEpisodeScan;
                worker.ProgressChanged += DbCheckScan_ProgressChanged;
                worker.RunWorkerCompleted += DbCheckScan_Completed;

                this.dbCheck_bw = worker;

                // Maximum stays 1 until the episode count is known, so the bar never has a zero
                // range.
                dbCheck_progressBar.Maximum = 1; //start scanning.. adjust this once we know how many files

                //make sure we have our connection to the db
                if (!this.seriesDatabase.IsConnected)
                {
                    this.seriesDatabase.Connect();
                }

                // The file list is loaded on the UI thread and passed to the worker as its
                // argument.
                var allEpisodes = this.seriesDatabase.GetAllEpisodeFiles();
                dbCheck_progressBar.Maximum = allEpisodes.Count;

                // Each episode reports 1 step, so for 250 episodes Maximum is 250 and the bar
                // fills exactly when the loop ends.
                worker.RunWorkerAsync(allEpisodes);

                // DbCheckScan_Completed sets the label back to Scan.
                dbCheck_scanButton.Content = Internationalization.Cancel;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("DbCheck_Tab.DbCheck_ScanButton_Click(s,e) SERIES", ex);
            }
        }

        private void Do_DbCheckEpisodeScan(object sender, DoWorkEventArgs e)
        {
            try
            {
                //make sure we have our connection to the db
                if (!this.seriesDatabase.IsConnected)
                {
                    this.seriesDatabase.Connect();
                }

                // Cast matches the List passed to RunWorkerAsync in DbCheck_ScanButton_Click.
                var allEpisodes = (List<FileModeEpisodePath>)e.Argument;

                foreach (var path in allEpisodes)
                {
                    // Checked before each file, so a cancel takes effect within one iteration.
                    if (dbCheck_bw.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    dbCheck_bw.ReportProgress(1);

                    if (!File.Exists(path.Path))
                    {
                        // The bound ObservableCollection must be changed on the UI thread, so the
                        // add is marshalled through the Dispatcher.
                        this.Dispatcher.Invoke(new Action(() => { DbCheckSeriesList.Add(path); }));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("DbCheck_Tab.Do_DbCheckEpisodeScan(s,e)", ex);
            }
        }

        private void DbCheckScan_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Adds the reported step (always 1 here) rather than treating it as a percentage.
            dbCheck_progressBar.Value += e.ProgressPercentage;
        }
        /// <summary>
        /// Runs after a finish, a cancel or a logged error alike, and returns the bar to its idle
        /// state of 0 out of 1.
        /// </summary>
        private void DbCheckScan_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!this.isSeriesLocked)
            {
                this.IsEnabled = true;
            }

            this.dbCheck_scanButton.Content = Internationalization.Scan;
            dbCheck_progressBar.Value = 0;
            dbCheck_progressBar.Maximum = 1;
        }
        #endregion

        private void DeleteFromDB_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.CurrentEpisodePath == null) { return; }

                if (WPFMessageBox.Show(System.Windows.Application.Current.MainWindow,
                    Internationalization.Warning_Delete_Item_Msg,
                    Internationalization.Warning_Delete_Item,
                    System.Windows.MessageBoxButton.YesNo,
                    System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.Yes)
                {
                    System.Windows.Application.Current.MainWindow.Cursor = Cursors.Wait;

                    // The loop body never assigns CurrentEpisodePath, so the loop ends only when
                    // removing the item from DbCheckSeriesList causes it to change, for example to
                    // the next selected entry or to null.
                    while (this.CurrentEpisodePath != null)
                    {
                        int seriesId;
                        // DeleteEpisode matches the entry by file path and returns the removed
                        // episode along with its series id.
                        var episode = this.seriesDatabase.DeleteEpisode(this.CurrentEpisodePath.Path, out seriesId);

                        this.DbCheckSeriesList.Remove(this.CurrentEpisodePath);

                        if (this.RemoveEpisode != null)
                        {
                            this.RemoveEpisode(seriesId, episode);
                        }
                    }

                    System.Windows.Application.Current.MainWindow.Cursor = null;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("DbCheck_Tab.DeleteFromDB_Click(s,e) SERIES", ex);
                // Resets the wait cursor, because an exception skips the reset inside the try
                // block.
                System.Windows.Application.Current.MainWindow.Cursor = null;
            }
        }

        #endregion

    }
}
