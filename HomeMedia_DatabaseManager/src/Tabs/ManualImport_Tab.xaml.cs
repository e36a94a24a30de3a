/*
 * Lets the user pick a folder, then fills ImportFiles on a background worker with every file in it
 * matching the configured video and audio extensions. The selected CurrentFile is passed to one of
 * three delegates that are assigned from outside. Browsing leads to ListFiles, which disables the
 * whole control until the scan completes. The import buttons and a double-click on the list then
 * call ImportMovie or Import, which do nothing while no file is selected or the matching delegate
 * is unset. MANUAL_IMPORT_DOUBLE_CLICK chooses the double-click action.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HomeMedia_DatabaseManager.Properties;
using HomeMedia_Main.Common_Files;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.wpf;

namespace HomeMedia_DatabaseManager.Tabs
{
    /// <summary>
    /// Lists the video and audio files of a folder the user picks and hands the chosen file to
    /// the import the user asks for (a button, or a double-click as MANUAL_IMPORT_DOUBLE_CLICK
    /// says). The imports themselves are set by the DatabaseManager.
    /// </summary>
    public partial class ManualImport_Tab : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The values of MANUAL_IMPORT_DOUBLE_CLICK (ManualImportGroup shows them one higher).
        /// </summary>
        public const int DOUBLE_CLICK_NOTHING = -1;
        public const int DOUBLE_CLICK_MOVIE = 0;
        public const int DOUBLE_CLICK_MOVIE_GRAB = 1;
        public const int DOUBLE_CLICK_EPISODE = 2;
        public const int DOUBLE_CLICK_TRACK = 3;

        /// <summary>
        /// Imports the file; grab: find its information online.
        /// </summary>
        public delegate void MovieImporter(string path, bool grab);
        /// <summary>
        /// Null until the owner assigns it, and while null ImportMovie ignores every request.
        /// </summary>
        public MovieImporter MovieImport;

        /// <summary>
        /// Imports the file as an episode or a track.
        /// </summary>
        public delegate void FileImporter(string path);
        /// <summary>
        /// Like MovieImport, both may stay null, in which case Import does nothing.
        /// </summary>
        public FileImporter EpisodeImport;
        public FileImporter TrackImport;

        private string _importFolder;
        public string ImportFolder
        {
            get { return _importFolder; }
            private set
            {
                _importFolder = value;
                OnChanged("ImportFolder");
            }
        }

        /// <summary>
        /// Only cleared and refilled, never replaced, so bindings keep the same collection
        /// instance.
        /// </summary>
        public ObservableCollection<string> ImportFiles { get; private set; }

        private string _currentFile;
        public string CurrentFile
        {
            get { return _currentFile; }
            set
            {
                _currentFile = value;
                OnChanged("CurrentFile");
            }
        }

        public ManualImport_Tab()
        {
            InitializeComponent();
            ImportFiles = new ObservableCollection<string>();
            // Set after ImportFiles exists, so the first binding pass sees a collection rather
            // than null.
            DataContext = this;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new System.Windows.Forms.FolderBrowserDialog();
                // ImportFolder is null until the first successful browse.
                dialog.SelectedPath = ImportFolder;
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                // The chosen folder is checked before use; a missing one keeps the previous folder
                // and list.
                if (!Directory.Exists(dialog.SelectedPath))
                {
                    WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Path_Not_Exist, Internationalization.Error_Path, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                ImportFolder = dialog.SelectedPath;
                ListFiles(ImportFolder);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("ManualImport_Tab.BrowseButton_Click(s,e)", ex);
            }
        }

        /// <summary>
        /// Lists the files of the folder and its subfolders that have a video or audio extension.
        /// </summary>
        private void ListFiles(string folder)
        {
            // The patterns are copied here on the UI thread so the worker never reads Settings;
            // either extension list may be null and is then skipped.
            var patterns = new StringCollection();
            if (Settings.Default.VIDEO_EXTENSIONS != null)
                foreach (string extension in Settings.Default.VIDEO_EXTENSIONS) patterns.Add(extension);
            if (Settings.Default.AUDIO_EXTENSIONS != null)
                foreach (string extension in Settings.Default.AUDIO_EXTENSIONS) patterns.Add(extension);

            // Cleared before the scan so old entries vanish at once; if the scan fails, the list
            // stays empty.
            ImportFiles.Clear();
            var worker = new BackgroundWorker();
            worker.DoWork += delegate(object s, DoWorkEventArgs args) {
                var files = new StringCollection();
                foreach (string pattern in patterns)
                {
                    // Each pattern is tried on its own, so a failing extension is logged and the
                    // remaining patterns still contribute files.
                    try
                    {
                        FileUtil.AddFilesTo(folder, pattern, ref files);
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.Log(string.Format("ManualImport_Tab.ListFiles(f); An error occurred while trying to get files with extension '{0}'", pattern), ex);
                    }
                }
                // Files matched by several patterns, or differing only in case, appear once. For
                // example, 'A.avi' and 'a.AVI' collapse to the first one found, and the result is
                // sorted ignoring case.
                args.Result = files.Cast<string>().Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
            };
            worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args) {
                // Result is read only when the worker threw nothing, because reading it after an
                // error throws again.
                if (args.Error == null)
                    foreach (var file in (System.Collections.Generic.List<string>)args.Result) ImportFiles.Add(file);
                // Re-enabled in every case, so a failed scan does not leave the tab locked.
                IsEnabled = true;
            };
            // Disabled before starting, so no import or new browse can run against a half-filled
            // list.
            IsEnabled = false;
            worker.RunWorkerAsync();
        }

        private void ImportMovieButton_Click(object sender, RoutedEventArgs e)
        {
            ImportMovie(false);
        }

        private void ImportMovieGrabButton_Click(object sender, RoutedEventArgs e)
        {
            ImportMovie(true);
        }

        private void ImportEpisodeButton_Click(object sender, RoutedEventArgs e)
        {
            Import(EpisodeImport);
        }

        private void ImportMovie(bool grab)
        {
            // Besides a file and a delegate, the movieImport control must be enabled; both
            // double-click movie cases go through this same check.
            if (CurrentFile != null && MovieImport != null && movieImport.IsEnabled)
                MovieImport(CurrentFile, grab);
        }

        /// <summary>
        /// Hands the chosen file to an episode or track import.
        /// </summary>
        private void Import(FileImporter import)
        {
            // Unlike ImportMovie, this checks no control state; the double-click handler checks
            // the button before calling.
            if (CurrentFile != null && import != null)
                import(CurrentFile);
        }

        private void ImportTrackButton_Click(object sender, RoutedEventArgs e)
        {
            Import(TrackImport);
        }

        private void FileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // DOUBLE_CLICK_NOTHING, or any value outside 0 to 3, matches no case, so the
            // double-click does nothing.
            switch (Settings.Default.MANUAL_IMPORT_DOUBLE_CLICK)
            {
                case DOUBLE_CLICK_MOVIE:
                    ImportMovie(false);
                    break;
                case DOUBLE_CLICK_MOVIE_GRAB:
                    ImportMovie(true);
                    break;
                case DOUBLE_CLICK_EPISODE:
                    // The button state is checked here because Import itself does not look at it.
                    if (episodeImport.IsEnabled)
                        Import(EpisodeImport);
                    break;
                case DOUBLE_CLICK_TRACK:
                    if (trackImport.IsEnabled)
                        Import(TrackImport);
                    break;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name and does nothing when no one listens.
        /// </summary>
        public void OnChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
