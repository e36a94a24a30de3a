/*
 * Checks every track file recorded in the music database against the disk and lists those whose
 * file no longer exists, so they can be deleted from the database. The scan button starts a
 * cancellable BackgroundWorker that reports one progress step per track and adds missing paths to
 * DbCheckMusicList on the UI thread; pressing the button again while a scan runs cancels it.
 * Deletion removes entries from the database and the list and reports each through RemoveTrack.
 * LockMusic and UnlockMusic disable and enable the tab, and isMusicLocked keeps a finishing scan
 * from re-enabling it while locked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using HomeMedia_Main.Music_Files;
using HomeMedia_Main.Music_Files.DatabaseObjects;
using HomeMedia_Main.logging;
using HomeMedia_Main.wpf;
using HomeMedia_Main.language;
using System.Windows.Threading;

namespace HomeMedia_DatabaseManager.Music_Files.Tabs
{
    /// <summary>
    /// Interaction logic for DbCheck_Tab.xaml
    /// </summary>
    public partial class DbCheck_Tab : UserControl, INotifyPropertyChanged
    {
        private ObservableCollection<FileModeMusicPath> _dbCheckMusicList;
        private FileModeMusicPath _currentMusicPath;

        /// <summary>
        /// Recreated on every scan start; non-null and busy means a scan is running, which Stop and
        /// the scan button use to cancel instead of starting.
        /// </summary>
        private BackgroundWorker dbCheck_bw;

        /// <summary>
        /// Set by LockMusic, cleared by UnlockMusic, and read when a scan completes to decide
        /// whether to re-enable the control.
        /// </summary>
        private bool isMusicLocked;
        public MusicDatabase MusicDatabase {get; set;}


        public ObservableCollection<FileModeMusicPath> DbCheckMusicList
        {
            get { return this._dbCheckMusicList; }
            set
            {
                this._dbCheckMusicList = value;
                OnChanged("DbCheckMusicList");
            }
        }

        public FileModeMusicPath CurrentMusicPath
        {
            get { return this._currentMusicPath; }
            set
            {
                this._currentMusicPath = value;
                OnChanged("CurrentMusicPath");
            }
        }

        public delegate void TrackRemovalNotifier(int artistId, Track track);
        /// <summary>
        /// Optional callback invoked after each deleted track, with the artist id returned by
        /// DeleteTrack and the removed track.
        /// </summary>
        public TrackRemovalNotifier RemoveTrack;

        public DbCheck_Tab()
        {
            InitializeComponent();

            this.isMusicLocked = false;
            this._dbCheckMusicList = new ObservableCollection<FileModeMusicPath>();
            this.DataContext = this;
        }

        public void Update()
        {
            Stop();
            DbCheckMusicList = new ObservableCollection<FileModeMusicPath>();
        }

        public void Stop()
        {
            // CancelAsync only requests cancellation; the worker stops at its next
            // CancellationPending check, between tracks.
            if (dbCheck_bw != null && dbCheck_bw.IsBusy) { dbCheck_bw.CancelAsync(); }
        }

        public void LockMusic()
        {
            Stop();
            this.isMusicLocked = true;
            this.IsEnabled = false;
        }

        public void UnlockMusic()
        {
            this.IsEnabled = true;
            this.isMusicLocked = false;
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e) {
            switch (e.Key) {
                    // Select All Rows
                case Key.A:
                    // Ctrl+A selects all rows unless Right Alt is down, which keeps AltGr
                    // combinations, often reported as Ctrl plus Alt, from triggering it.
                    if ((!System.Windows.Input.Keyboard.IsKeyDown(Key.RightAlt)
                        && ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) > 0))
                        && !System.Windows.Input.Keyboard.IsKeyDown(Key.RightAlt)) {
                        this.dbCheckDataList.SelectAll();
                    }
                    break;
                    // Delete Selected Rows
                case Key.Delete:
                    // Delete reuses the button handler, which ignores its arguments, so null is
                    // passed.
                    DeleteFromDB_Click(sender, null);
                    break;
            }
        }

        private void DbCheck_ScanButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The same button toggles: while a scan runs it requests cancellation, otherwise
                // it clears the results and starts a new scan.
                if (dbCheck_bw != null && dbCheck_bw.IsBusy)
                    dbCheck_bw.CancelAsync();
                else
                {
                    if (DbCheckMusicList == null)
                        DbCheckMusicList = new ObservableCollection<FileModeMusicPath>();
                    else
                        DbCheckMusicList.Clear();

                    dbCheck_bw = new BackgroundWorker();
                    dbCheck_bw.WorkerReportsProgress = true;
                    dbCheck_bw.WorkerSupportsCancellation = true;
                    dbCheck_bw.DoWork += Do_DbCheckMusicScan;
                    dbCheck_bw.ProgressChanged += DbCheckScan_ProgressChanged;
                    dbCheck_bw.RunWorkerCompleted += DbCheckScan_Completed;

                    dbCheck_progressBar.Maximum = 1;

                    if (!this.MusicDatabase.IsConnected)
                        this.MusicDatabase.Connect();
                    // This list only sizes the progress bar; the worker reloads its own list and
                    // does not read the argument passed to RunWorkerAsync.
                    List<FileModeMusicPath> list = MusicDatabase.GetAllTrackFiles();

                    // The bar's maximum equals the track count and each track adds 1, so 3 tracks
                    // take the bar from 0 to 3.
                    dbCheck_progressBar.Maximum = list.Count;
                    dbCheck_bw.RunWorkerAsync(list);
                    dbCheck_scanButton.Content = Internationalization.Cancel;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("DbCheck_Tab.DbCheck_ScanButton_Click(s,e) MUSIC", ex);
            }
        }

        private void Do_DbCheckMusicScan(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (!this.MusicDatabase.IsConnected)
                    this.MusicDatabase.Connect();
                List<FileModeMusicPath> list = MusicDatabase.GetAllTrackFiles();

                foreach (FileModeMusicPath path in list)
                {
                    // Cancellation is checked before each track, so rows already found stay listed
                    // after a stop.
                    if (dbCheck_bw.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    dbCheck_bw.ReportProgress(1);
                    // Only paths whose file is missing are kept; the add goes through the
                    // Dispatcher because the bound collection is changed from the worker thread.
                    if (!File.Exists(path.Path))
                        this.Dispatcher.Invoke(new Action(() =>
                            {
                                DbCheckMusicList.Add(path);
                            }));
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("DbCheck_Tab.Bw_DoDbCheckMusicScan(s,e)", ex);
            }
        }

        void DbCheckScan_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Adds the reported step rather than setting a percentage, since ReportProgress is
            // always called with 1.
            dbCheck_progressBar.Value += e.ProgressPercentage;
        }

        void DbCheckScan_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // A scan that finishes while the tab is locked leaves it disabled; then the button
            // label and progress bar are reset either way.
            if (!this.isMusicLocked)
            {
                this.IsEnabled = true;
            }

            dbCheck_scanButton.Content = Internationalization.Scan;
            dbCheck_progressBar.Value = 0;
            dbCheck_progressBar.Maximum = 1;
        }

        private void DeleteFromDB_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.CurrentMusicPath == null) return;

                if (WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Warning_Delete_Item_Msg,
                    Internationalization.Warning_Delete_Item, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    Application.Current.MainWindow.Cursor = Cursors.Wait;
                    // Each pass deletes the current entry's track by path, removes it from the
                    // list and notifies RemoveTrack; the loop ends only when CurrentMusicPath is
                    // null, which this method never assigns, so it depends on the property
                    // changing elsewhere as rows leave the list.
                    while (this.CurrentMusicPath != null)
                    {
                        int artistId;
                        Track t = MusicDatabase.DeleteTrack(this.CurrentMusicPath.Path, out artistId);
                        DbCheckMusicList.Remove(this.CurrentMusicPath);
                        if (RemoveTrack != null) { RemoveTrack(artistId, t); }
                    }
                    Application.Current.MainWindow.Cursor = null;
                }
            }
            catch (Exception ex)
            {
                // The wait cursor is also reset on failure, so an exception inside the loop does
                // not leave it showing.
                Application.Current.MainWindow.Cursor = null;
                ErrorLogger.Log("DbCheck_Tab.DeleteFromDB_Click(s,e) MUSIC", ex);
            }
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
