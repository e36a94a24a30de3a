/*
 * Keeps the list of music folders to scan, stored as "music" entries in folderlist.xml under the
 * info folder, a file that also holds movie and series folders. Each time the control becomes
 * visible, GetLocalScanFolders reloads all three lists from that file. Adding through the folder
 * dialog, adding by drag and drop, and removing all change the music list in memory and then call
 * SetLocalScanFolders, which rewrites the whole file from the three lists. The movie and series
 * lists must therefore be loaded before any write, or their entries would be dropped from the
 * file. Three bool properties read and save application settings directly, and the control is its
 * own data context.
 */
using HomeMedia_DatabaseManager.wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;
using System.Xml.Schema;

namespace HomeMedia_DatabaseManager.Settings_Files.GroupBoxes
{
    /// <summary>
    /// Interaction logic for LocalMusicFolderScanGroup.xaml
    /// </summary>
    public partial class LocalMusicFolderScanGroup : UserControl , INotifyPropertyChanged
    {
        #region Variables
            /// <summary>
            /// Holds the movie entries of folderlist.xml only so SetLocalScanFolders can write them
            /// back; this control never edits them.
            /// </summary>
            StringCollection _localMovieFolderList = new StringCollection ();
            StringCollection _localSeriesFolderList = new StringCollection ();
            /// <summary>
            /// Stays null until GetLocalScanFolders or a drop creates it, so the first visibility
            /// change must come before any use.
            /// </summary>
            ObservableCollection<String> _localMusicFolderList;
            String _currentMusicFolder;
        #endregion

        #region Properties
            public ObservableCollection<String> LocalMusicFolderList {
                get {
                    return _localMusicFolderList;
                }
                private set {
                    _localMusicFolderList = value;
                    OnChanged("LocalMusicFolderList");
                }
            }

            /// <summary>
            /// Receives the selected list entry; RemoveMusicFolderButton_Click depends on it
            /// returning to null once that entry is removed.
            /// </summary>
            public String CurrentMusicFolder {
                get {
                    return _currentMusicFolder;
                }
                set {
                    _currentMusicFolder = value;
                    OnChanged("CurrentMusicFolder");
                }
            }




            /// <summary>
            /// Artist is the negation of the same stored setting as AlbumArtist, so the two always
            /// read as opposites. Every set saves the settings file at once.
            /// </summary>
            public bool Artist {
                get {
                    return !HomeMedia_Main.Properties.Settings.Default.ALBUM_ARTIST_IS_ARTIST;
                }
                set {
                    HomeMedia_Main.Properties.Settings.Default.ALBUM_ARTIST_IS_ARTIST = !value;
                    HomeMedia_Main.Properties.Settings.Default.Save ();
                    OnChanged("Artist");
                }
            }

            public bool AlbumArtist {
                get {
                    return HomeMedia_Main.Properties.Settings.Default.ALBUM_ARTIST_IS_ARTIST;
                }
                set {
                    HomeMedia_Main.Properties.Settings.Default.ALBUM_ARTIST_IS_ARTIST = value;
                    HomeMedia_Main.Properties.Settings.Default.Save ();
                    OnChanged("AlbumArtist");
                }
            }

            /// <summary>
            /// Unlike the two artist flags, this flag is kept in this project's own settings, not
            /// in the HomeMedia_Main settings.
            /// </summary>
            public bool GrabTags {
                get {
                    return HomeMedia_DatabaseManager.Properties.Settings.Default.GRAB_TAGS;
                }
                set {
                    HomeMedia_DatabaseManager.Properties.Settings.Default.GRAB_TAGS = value;
                    HomeMedia_DatabaseManager.Properties.Settings.Default.Save ();
                    OnChanged("GrabTags");
                }
            }
        #endregion


        #region Constructor
        public LocalMusicFolderScanGroup () {
            InitializeComponent();
            // Makes the XAML bindings resolve against this control's own properties, such as
            // LocalMusicFolderList and CurrentMusicFolder.
            this.DataContext = this;
        }
        #endregion


        #region Event Listeners
        /// <summary>
        /// Event Listener for the IsVisibleChanged event of the LocalMusicFolderScanGroup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_IsVisibleChanged (object sender, DependencyPropertyChangedEventArgs e) {
            try {
                // Acts only when the control becomes visible. Hiding it leaves the list untouched.
                if (!(e.NewValue is bool) || !((bool)e.NewValue)) {
                    return;
                }
                // Throws away any in-memory list and reloads it from the file, so the view always
                // shows what is saved.
                this.GetLocalScanFolders ();
                // Scrolls to the last entry, which is where additions are appended, but only when
                // there are two or more entries.
                if (this.LocalMusicFolderList.Count > 1) {
                    this.folderList.ScrollIntoView(this.LocalMusicFolderList[this.LocalMusicFolderList.Count - 1]);
                }
            } catch (Exception ex) {
                HomeMedia_Main.logging.ErrorLogger.Log ("LocalMusicFolderScanGroup.UserControl_IsVisibleChanged(s,e)",ex);
            }
        }                    

            #region Button Events
                /// <summary>
                /// Event Listener for the AddMusicFolderButton Buttons Click event
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                private void AddMusicFolderButton_Click (object sender,RoutedEventArgs e) {
                    try {
                        System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog ();
                        if (folderBrowserDialog.ShowDialog () == System.Windows.Forms.DialogResult.OK) {
                            if (Directory.Exists (folderBrowserDialog.SelectedPath)) {
                                // The duplicate check is told to compare ordinally and ignore
                                // case, so a path that differs from an existing entry only in
                                // letter case counts as already present.
                                if (!this.LocalMusicFolderList.Contains(folderBrowserDialog.SelectedPath, StringComparison.OrdinalIgnoreCase)) {
                                    this.LocalMusicFolderList.Add(folderBrowserDialog.SelectedPath);
                                    this.folderList.ScrollIntoView(folderBrowserDialog.SelectedPath);
                                    // Saves right after each addition, so the file matches the
                                    // list without a separate save step.
                                    this.SetLocalScanFolders ();
                                }else {
                                    HomeMedia_Main.wpf.WPFMessageBox.Show (Application.Current.MainWindow,HomeMedia_Main.language.Internationalization.Error_Path_Exists + ".",HomeMedia_Main.language.Internationalization.Error_Path_Exists,MessageBoxButton.OK,MessageBoxImage.Exclamation);
                                }
                            }else {
                                HomeMedia_Main.wpf.WPFMessageBox.Show (Application.Current.MainWindow, HomeMedia_Main.language.Internationalization.Error_Path_Not_Exist, HomeMedia_Main.language.Internationalization.Error_Path, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                        }
                    } catch (Exception ex) {
                        HomeMedia_Main.logging.ErrorLogger.Log("LocalMusicFolderScanGroup.AddMusicFolderButton_Click(s,e)",ex);
                    }
                }


                private void RemoveMusicFolderButton_Click (object sender,RoutedEventArgs e) {
                    try {
                        if (this.CurrentMusicFolder == null) {
                            return;
                        }
                        int currentIndex = -1;
                        // The loop ends only when CurrentMusicFolder becomes null, and nothing in
                        // this method sets it. It relies on the selection being cleared once the
                        // selected entry leaves the list. currentIndex keeps the index of the last
                        // entry removed.
                        while (this.CurrentMusicFolder != null) {
                            currentIndex = this.LocalMusicFolderList.IndexOf(this.CurrentMusicFolder);
                            // When the removed entry is the last one, the next selection moves
                            // back one. For example, with [A,B,C] and C selected, the index is 2
                            // and becomes 1, so B is selected after removal. With B selected, it
                            // stays 1, so C is selected.
                            if (currentIndex >= this.LocalMusicFolderList.Count - 1) {
                                currentIndex--;
                            }
                            this.LocalMusicFolderList.Remove(this.CurrentMusicFolder);
                        }
                        this.SetLocalScanFolders ();
                        // When the list is emptied, for example by removing the only entry (0
                        // becomes -1), no new selection is made.
                        if (0 <= currentIndex && currentIndex < this.LocalMusicFolderList.Count) {
                            this.CurrentMusicFolder = this.LocalMusicFolderList[currentIndex];
                        }
                    } catch (Exception ex) {
                        HomeMedia_Main.logging.ErrorLogger.Log("LocalMusicFolderScanGroup.RemoveMusicFolderButton_Click(s,e)",ex);
                    }
                }
            #endregion
            

            #region folderList Events
                /// <summary>
                /// Event Listener for the DragOver event of the folderList ListBox
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                private void FolderList_DragOver (object sender,DragEventArgs e) {
                    try {
                        // Starts from "no drop allowed"; Copy is granted further down only when
                        // file-drop data is present.
                        e.Handled = true;
                        e.Effects = DragDropEffects.None;
                        try{
                            var listBox = sender as ListBox;
                            if (listBox == null) {
                                return;
                            }
                            Point point = e.GetPosition(listBox);
                            // The first item's container is used as the target for the scroll
                            // commands. With an empty list there is no container, so no scrolling
                            // happens.
                            var firstItem = listBox.ItemContainerGenerator.ContainerFromIndex(0) as IInputElement;
                            // The scroll zone is the system scroll bar size plus 10 pixels,
                            // measured in from each edge. A pointer inside that zone scrolls one
                            // line per DragOver event.
                            var horizontalScrollBarMargin = SystemParameters.HorizontalScrollBarHeight + 10;
                            var verticalScrollBarMargin = SystemParameters.VerticalScrollBarWidth + 10;
                            if (firstItem != null) {
                                if (point.Y < horizontalScrollBarMargin) {
                                    ScrollBar.LineUpCommand.Execute(null, firstItem);
                                }else if (point.Y > listBox.ActualHeight - horizontalScrollBarMargin) {
                                    ScrollBar.LineDownCommand.Execute(null, firstItem);
                                }
                                if (point.X < verticalScrollBarMargin) {
                                    ScrollBar.LineLeftCommand.Execute(null, firstItem);
                                }else if (point.X > listBox.ActualWidth - verticalScrollBarMargin) {
                                    ScrollBar.LineRightCommand.Execute(null, firstItem);
                                }
                            }
                        }catch {
                        }
                        // Any drag that carries file-drop data gets the Copy effect. Whether the
                        // items are folders is checked only on drop.
                        Object potFile = e.Data.GetData(DataFormats.FileDrop);
                        if (potFile == null) {
                            return;
                        }
                        e.Effects = DragDropEffects.Copy;
                    }catch (Exception ex) {
                        HomeMedia_Main.logging.ErrorLogger.Log("LocalMusicFolderScanGroup.folderList_DragOver(s,e)",ex);
                    }
                }

                /// <summary>
                /// Event Listener for the Drop event of the folderList ListBox
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                private void FolderList_Drop (object sender,DragEventArgs e) {
                    try {
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                        ListBox listBox = sender as ListBox;
                        if (listBox == null) {
                            return;
                        }
                        Object potFile = null;
                        if ((potFile = e.Data.GetData(DataFormats.FileDrop)) != null) {
                            // File-drop data is expected as an array of paths. Any other shape
                            // ends the drop without changes.
                            var files = potFile as String[];
                            if (files == null) {
                                return;
                            }
                            if (this.LocalMusicFolderList == null) {
                                this.LocalMusicFolderList = new ObservableCollection<string> ();
                            }
                            //BackgroundWorker
                            BackgroundWorker backgroundWorker = new BackgroundWorker ();
                            // Runs on a worker thread. Changes to the collection and to the
                            // ListBox go through Dispatcher.Invoke because they belong to the UI
                            // thread. Dropped paths that are not existing directories, such as
                            // plain files, are skipped without a message.
                            backgroundWorker.DoWork += delegate (object s,DoWorkEventArgs args) {
                                try {
                                    foreach (var item in files) {
                                        var path = item;
                                        if (Directory.Exists (path)) {
                                            if (!this.LocalMusicFolderList.Contains(path, StringComparison.OrdinalIgnoreCase)) {
                                                this.Dispatcher.Invoke(new Action(()=>{
                                                    this.LocalMusicFolderList.Add(path);
                                                    this.folderList.ScrollIntoView(path);
                                                }));
                                                // Called on the worker thread after each added
                                                // folder, so a drop of several folders rewrites the
                                                // file once per folder.
                                                this.SetLocalScanFolders ();
                                            }else {
                                                // Each duplicate shows its own blocking message box,
                                                // so the loop waits for the user at every duplicate.
                                                this.Dispatcher.Invoke(new Action(()=>{
                                                    HomeMedia_Main.wpf.WPFMessageBox.Show(Application.Current.MainWindow,HomeMedia_Main.language.Internationalization.Error_Path_Exists + ".",HomeMedia_Main.language.Internationalization.Error_Path_Exists,MessageBoxButton.OK,MessageBoxImage.Exclamation);
                                                }));
                                            }
                                        }
                                    }
                                } catch (Exception ex) {
                                    HomeMedia_Main.logging.ErrorLogger.Log("LocalMusicFolderListScanGroup.folderList_Drop.DoWorkEventHandler(s,e)",ex);
                                }
                            };
                            // Re-enables the control once all dropped paths are handled.
                            // BackgroundWorker raises this event on the thread that started it,
                            // here the UI thread.
                            backgroundWorker.RunWorkerCompleted += delegate (object s,RunWorkerCompletedEventArgs args) {
                                this.IsEnabled = true;
                            };
                            backgroundWorker.RunWorkerAsync(files);
                            // Disables the control while the worker runs, so the user cannot add
                            // or remove entries while the list is being changed from the worker.
                            this.IsEnabled = false;
                            e.Effects = DragDropEffects.Copy;
                        }
                    }catch (Exception ex) {
                        HomeMedia_Main.logging.ErrorLogger.Log("LocalMusicFolderListScanGroup.folderList_Drop(s,e)",ex);
                        // Re-enables the control if setup fails, so the control is not left
                        // disabled.
                        this.IsEnabled = true;
                    }
                }
            #endregion
        #endregion


        #region Subprocedures 
        private void GetLocalScanFolders () {
            
            // All three lists are cleared and refilled together, so the next write reproduces the
            // file as it was read.
            this._localMovieFolderList.Clear ();
            this._localSeriesFolderList.Clear ();            
            // Creates the collection on first use. Later calls clear it instead, which keeps any
            // existing bindings attached to the same instance.
            if (this.LocalMusicFolderList == null) {
                this.LocalMusicFolderList = new ObservableCollection<string> ();                
            } else {
                this.LocalMusicFolderList.Clear ();
            }

            // When the file is missing, all three lists stay empty.
            if (File.Exists (HomeMedia_Main.GlobalSettings.INFO_FOLDER + "\\folderlist.xml")) {
                XmlReader xmlReader = null;
                try {
                    using (xmlReader = XmlReader.Create(HomeMedia_Main.GlobalSettings.INFO_FOLDER + "\\folderlist.xml")) {
                        while (xmlReader.Read ()) {
                            if (xmlReader.NodeType == XmlNodeType.Element) {
                                // Only "movie", "series" and "music" elements are collected. The
                                // root element and any other names are passed over.
                                switch (xmlReader.Name) {
                                    case "movie":
                                            // Moves onto the element's content and takes its
                                            // value, which assumes each entry holds a single text
                                            // node with the path.
                                            xmlReader.Read ();
                                            this._localMovieFolderList.Add (xmlReader.Value);
                                        break;
                                    case "series":
                                            xmlReader.Read ();
                                            this._localSeriesFolderList.Add (xmlReader.Value);
                                        break;
                                    case "music":
                                            xmlReader.Read ();
                                            this.LocalMusicFolderList.Add (xmlReader.Value);
                                        break;
                                }
                            }
                        }
                    }
                } catch (XmlException ex) {
                    HomeMedia_Main.logging.ErrorLogger.Log ("Settings_Tab.GetLocalScanFolders(); An error occurred while trying to read the xml file 'info\\folderlist.xml'",ex);                    
                    HomeMedia_Main.wpf.WPFMessageBox.Show(Application.Current.MainWindow, HomeMedia_Main.language.Internationalization.Error_Folderlist, HomeMedia_Main.language.Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                } finally {
                    if (xmlReader != null) {
                        xmlReader.Close ();
                    }
                }
            }
        }


        private void SetLocalScanFolders () {
            // Creates the info folder first, so writing the file does not fail on a fresh install.
            if (!Directory.Exists (HomeMedia_Main.GlobalSettings.INFO_FOLDER)) {
                Directory.CreateDirectory (HomeMedia_Main.GlobalSettings.INFO_FOLDER);
            }
            XmlTextWriter writer = null;
            try {
                // Overwrites folderlist.xml completely. It writes one root "folderlist" element
                // holding, in order, every movie, series and music entry from memory, which is the
                // format GetLocalScanFolders reads back.
                using (writer = new XmlTextWriter(HomeMedia_Main.GlobalSettings.INFO_FOLDER + "\\folderlist.xml",Encoding.UTF8)) {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    writer.WriteStartElement("folderlist");
                    foreach (var localScanFolder in this._localMovieFolderList) {
                        writer.WriteElementString("movie", localScanFolder);
                    }

                    foreach (var localScanFolder in this._localSeriesFolderList) {
                        writer.WriteElementString("series", localScanFolder);
                    }

                    foreach (var localScanFolder in this.LocalMusicFolderList) {
                        writer.WriteElementString("music", localScanFolder);
                    }
                    writer.WriteEndElement();
                    writer.Flush();
                }
            } catch (Exception ex) {
                HomeMedia_Main.logging.ErrorLogger.Log("Settings_Tab.SetLocalScanFolders(); An error occurred while trying to write to the xml file 'info\\folderlist.xml'",ex);                
            } finally {
                if (writer != null) {
                    writer.Close ();
                }
            }
        }
        #endregion


        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property. The property setters above call it after
        /// changing their value or setting.
        /// </summary>
        public void OnChanged (String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
