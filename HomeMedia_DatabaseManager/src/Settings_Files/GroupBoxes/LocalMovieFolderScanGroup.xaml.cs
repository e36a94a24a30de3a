/*
 * Lets the user keep a list of local movie folders, plus the cover and first-match preferences
 * used when scanning them. The folder list lives in folderlist.xml under the info folder.
 * GetLocalScanFolders reloads it each time the control becomes visible, and every add, drop or
 * removal rewrites the whole file through SetLocalScanFolders. The same file also holds series and
 * music entries, which this control only reads and writes back, so a save keeps them. Dropped
 * folders are checked on a BackgroundWorker that passes list changes to the UI thread while the
 * control is disabled.
 */
using HomeMedia_Main.logging;
using HomeMedia_Main.wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using HomeMedia_Main.language;
using HomeMedia_DatabaseManager.wpf;

namespace HomeMedia_DatabaseManager.Settings_Files.GroupBoxes
{
    /// <summary>
    /// Interaction logic for LocalMovieFolderScanGroup.xaml
    /// </summary>
    public partial class LocalMovieFolderScanGroup : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Movie folders shown in the list box. GetLocalScanFolders creates it on first load, and
        /// the drop handler creates it if it is still null.
        /// </summary>
        private ObservableCollection<string> _localMovieFolderList;

        /// <summary>
        /// Series entries from folderlist.xml. Nothing here edits them; they are held only so
        /// SetLocalScanFolders can write them back instead of dropping them from the file.
        /// </summary>
        private StringCollection _localSeriesFolderList = new StringCollection();

        /// <summary>
        /// Music entries, kept for the same reason as the series list: so a rewrite of
        /// folderlist.xml preserves them.
        /// </summary>
        private StringCollection _localMusicFolderList = new StringCollection();

        private string _currentMovieFolder;
        /// <summary>
        /// Replacing the collection raises a change so bindings pick up the new instance; adding or
        /// removing items relies on the collection's own notifications.
        /// </summary>
        public ObservableCollection<string> LocalMovieFolderList { get { return _localMovieFolderList; } set { _localMovieFolderList = value; OnChanged("LocalMovieFolderList"); } }
        /// <summary>
        /// The folder the remove button acts on. RemoveMovieFolderButton_Click also sets it to pick
        /// the next entry after a removal.
        /// </summary>
        public string CurrentMovieFolder { get { return _currentMovieFolder; } set { _currentMovieFolder = value; OnChanged("CurrentMovieFolder"); } }
        /// <summary>
        /// Inverse view of the stored SCAN_LOCAL_COVERS flag: true here means false is saved. The
        /// setter saves the settings immediately.
        /// </summary>
        public bool OnlineCover { get { return !Properties.Settings.Default.SCAN_LOCAL_COVERS; } set { Properties.Settings.Default.SCAN_LOCAL_COVERS = !value; Properties.Settings.Default.Save(); OnChanged("OnlineCover"); } }
        /// <summary>
        /// Direct view of the same stored flag that OnlineCover inverts, so setting either one
        /// changes both. It also saves on every set.
        /// </summary>
        public bool LocalCover { get { return Properties.Settings.Default.SCAN_LOCAL_COVERS; } set { Properties.Settings.Default.SCAN_LOCAL_COVERS = value; Properties.Settings.Default.Save(); OnChanged("LocalCover"); } }
        /// <summary>
        /// Saved immediately on every set, like the cover flags.
        /// </summary>
        public bool FirstMatch { get { return Properties.Settings.Default.TAKE_FIRST_MATCH; } set { Properties.Settings.Default.TAKE_FIRST_MATCH = value; Properties.Settings.Default.Save(); OnChanged("FirstMatch"); } }

        public LocalMovieFolderScanGroup()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties, so no separate
            // view model is needed.
            this.DataContext = this;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // The handler runs on both show and hide; the folder file is reloaded only when
                // the control becomes visible. That way changes written to the file by other code
                // appear each time it is shown.
                if(e.NewValue is bool && (bool)e.NewValue)
                {
                    this.GetLocalScanFolders();
                    // With zero or one entry no scrolling is needed. Otherwise the newest entry,
                    // which is last in the file, is brought into view.
                    if(this.LocalMovieFolderList.Count > 1)
                    {
                        this.folderList.ScrollIntoView(this.LocalMovieFolderList[this.LocalMovieFolderList.Count - 1]);
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure during reload, including file errors not caught inside
                // GetLocalScanFolders, ends here and is only logged.
                ErrorLogger.Log("LocalMovieFolderScanGroup.UserControl_IsVisibleChanged(s,e)", ex);
            }
        }

        private void AddMovieFolderButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                if(dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // A folder that has disappeared between choosing it and confirming it is
                    // rejected with a message rather than stored.
                    if(Directory.Exists(dialog.SelectedPath))
                    {
                        // Duplicates are checked with OrdinalIgnoreCase, so a path differing only
                        // in letter case counts as already present.
                        if(!this.LocalMovieFolderList.Contains(dialog.SelectedPath, StringComparison.OrdinalIgnoreCase))
                        {
                            this.LocalMovieFolderList.Add(dialog.SelectedPath);
                            this.folderList.ScrollIntoView(dialog.SelectedPath);
                            // The whole file is rewritten after each single addition, so the file
                            // matches the list at once.
                            this.SetLocalScanFolders();
                        }
                        else
                        {
                            WPFMessageBox.Show(Application.Current.MainWindow,
                                    Internationalization.Error_Path_Exists + ".",
                                    Internationalization.Error_Path_Exists,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Exclamation);
                        }
                    }
                    else
                    {
                        WPFMessageBox.Show(Application.Current.MainWindow,
                                 Internationalization.Error_Path_Not_Exist,
                                 Internationalization.Error_Path,
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Exclamation);
                    }
                            
                }
            }
            catch(Exception ex)
            {
                ErrorLogger.Log("LocalMovieFolderScanGroup.AddMovieFolderButton_Click(s,e)", ex);
            }
        }

        private void RemoveMovieFolderButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected there is nothing to remove, and the file is left
                // untouched.
                if(this.CurrentMovieFolder == null)
                    return;
        
                int index = -1;
                // The loop keeps removing the current folder until CurrentMovieFolder becomes
                // null. Index keeps the position of the last removed item so a neighbour can be
                // selected afterwards.
                while (this.CurrentMovieFolder != null)
                {
                    index = this.LocalMovieFolderList.IndexOf(this.CurrentMovieFolder);
                    
                    // set index
                    if(index >= this.LocalMovieFolderList.Count - 1)
                        index--;
                
                    // The index is adjusted before removal. Example: with three folders and the
                    // last one (index 2) removed, index becomes 1, which is the new last item.
                    // Removing index 0 keeps 0, which then holds the old second folder. Removing
                    // the only folder gives -1.
                    this.LocalMovieFolderList.Remove(this.CurrentMovieFolder);
                }
                // The file is written once, after all removals.
                this.SetLocalScanFolders();
                
                // The bounds check skips selection when the list is now empty or index is -1.
                if(0 <= index && index < this.LocalMovieFolderList.Count)
                    this.CurrentMovieFolder = this.LocalMovieFolderList[index];
            }
            catch(Exception ex)
            {
                ErrorLogger.Log("LocalMovieFolderScanGroup.RemoveMovieFolderButton_Click(s,e)", ex);
            }
        }

        private void FolderList_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                // The event is always marked handled and starts with no effect. Only a file-drop
                // payload later upgrades it to Copy.
                e.Handled = true;
                e.Effects = DragDropEffects.None;
                try
                {
                    if(!(sender is ListBox))
                        return;
        
                    ListBox listbox = sender as ListBox;
        
                    Point point = e.GetPosition(listbox);
                    // Scroll commands are sent to the first item's container so they bubble up to
                    // the list box's ScrollViewer. An empty list has no container, so no
                    // auto-scrolling happens.
                    IInputElement inputElement = listbox.ItemContainerGenerator.ContainerFromIndex(0) as IInputElement;
        
                    // The hot zone at each edge is one scrollbar thickness plus 10
                    // device-independent units. A pointer inside it scrolls one line per DragOver
                    // event, so holding it there keeps scrolling.
                    double lineUpDown = SystemParameters.HorizontalScrollBarHeight + 10;
                    double lineLeftRight = SystemParameters.VerticalScrollBarWidth + 10;
                    if(inputElement != null)
                    {
                        if(point.Y < lineUpDown) // top vertical scroll
                        {
                            System.Windows.Controls.Primitives.ScrollBar.LineUpCommand.Execute(null, inputElement);
                        }
                        else if (point.Y > listbox.ActualHeight - lineUpDown) // bottom vertical scroll
                        {
                            System.Windows.Controls.Primitives.ScrollBar.LineDownCommand.Execute(null, inputElement);
                        }
        
                        if (point.X < lineLeftRight) // left horizontal scroll
                        {
                            System.Windows.Controls.Primitives.ScrollBar.LineLeftCommand.Execute(null, inputElement);
                        }
                        else if (point.X > listbox.ActualWidth - lineLeftRight) // right horizontal scroll
                        {
                            System.Windows.Controls.Primitives.ScrollBar.LineRightCommand.Execute(null, inputElement);
                        }
                    }
                }
                catch {} // if something does not work, forget it.
                
                // The effect is set to Copy whenever a FileDrop payload exists; individual paths
                // are checked only on drop.
                object data = e.Data.GetData(DataFormats.FileDrop);
                if (data == null)
                    return;
        
                e.Effects = DragDropEffects.Copy;
            }
            catch(Exception ex)
            {
                ErrorLogger.Log("LocalMovieFolderListScanGroup.folderList_DragOver(s,e)", ex);
            }
        }

        private void FolderList_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // The event is handled even when the sender is not a list box or the payload is
                // not a file drop, so nothing else processes it.
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                if(!(sender is ListBox))
                    return;
        
                object data;
                if((data = e.Data.GetData(DataFormats.FileDrop)) != null)
                {
                    String[] paths = data as String[];
                    if(paths == null)
                        return;
                    
                    if(this.LocalMovieFolderList == null)
                        this.LocalMovieFolderList = new ObservableCollection<string>();
                        
                    // The directory checks run on a worker thread. Each list change and message
                    // box goes through Dispatcher.Invoke, which waits for the UI thread before the
                    // loop continues.
                    var worker = new BackgroundWorker();
                    worker.DoWork += (s, args) =>
                     {
                        try
                        {
                            foreach(var droppedPath in paths)
                            {
                                var path = droppedPath; // must be inside loop!
                                // Dropped files and paths that no longer exist are skipped without
                                // a message. Only existing directories are considered.
                                if(Directory.Exists(path))
                                {
                                    if(!this.LocalMovieFolderList.Contains(path, StringComparison.OrdinalIgnoreCase))
                                    {
                                        this.Dispatcher.Invoke(new Action(delegate()
                                        {
                                            this.LocalMovieFolderList.Add(path);
                                            folderList.ScrollIntoView(path);
                                        }));

                                        // This runs on the worker thread after each accepted
                                        // folder, so the file is rewritten once per added path. It
                                        // reports its own write errors through the dispatcher.
                                        SetLocalScanFolders();
                                    }
                                    else
                                    {
                                        // Each duplicate gets its own message box, and the loop
                                        // waits until that box is closed before checking the next
                                        // path.
                                        this.Dispatcher.Invoke(new Action(delegate()
                                        {
                                            WPFMessageBox.Show(Application.Current.MainWindow,
                                                     Internationalization.Error_Path_Exists + ".",
                                                     Internationalization.Error_Path_Exists,
                                                     MessageBoxButton.OK,
                                                     MessageBoxImage.Exclamation);
                                        }));
                                    }
                                }
                            }
                        }        
                        catch(Exception ex)
                        {
                            ErrorLogger.Log("LocalMovieFolderListScanGroup.folderList_Drop.DoWorkEventHandler(s,e)", ex);
                        }
                     };
                    worker.RunWorkerCompleted += (s, args) =>
                    {
                        // The control is re-enabled only here, after the worker finishes or after
                        // its logged failure. This blocks new drops and clicks while the paths are
                        // processed.
                        this.IsEnabled = true;
                    };
        
                    worker.RunWorkerAsync(paths);
                    this.IsEnabled = false;
        
                    e.Effects = DragDropEffects.Copy;
                }
            }
            catch(Exception ex)
            {
                ErrorLogger.Log("LocalMovieFolderListScanGroup.folderList_Drop(s,e)", ex);
                // If setting up the worker fails, the control is re-enabled here so it does not
                // stay disabled.
                this.IsEnabled = true;
            }
        }

        private void GetLocalScanFolders()
        {
            // All three lists are emptied before reading. A missing file therefore leaves them
            // empty, and a later save writes an empty folderlist.
            if(this.LocalMovieFolderList == null)
                this.LocalMovieFolderList = new ObservableCollection<string>();
            else
                this.LocalMovieFolderList.Clear();
            
            _localSeriesFolderList.Clear();
            _localMusicFolderList.Clear();
            
            if (File.Exists(HomeMedia_Main.GlobalSettings.INFO_FOLDER + "\\folderlist.xml"))
            {
                System.Xml.XmlReader xmlReader = null;
                try
                {
                    using (xmlReader = System.Xml.XmlReader.Create(HomeMedia_Main.GlobalSettings.INFO_FOLDER + "\\folderlist.xml"))
                    {
                        while(xmlReader.Read())
                        {
                            if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                switch (xmlReader.Name)
                                {
                                    case "movie":
                                        // WriteElementString in SetLocalScanFolders writes the
                                        // path as text directly inside the element. Reading one
                                        // more node reaches that text, and its Value is the stored
                                        // path.
                                        xmlReader.Read();
                                        this.LocalMovieFolderList.Add(xmlReader.Value);
                                        break;
                                    case "series":
                                        xmlReader.Read();
                                        _localSeriesFolderList.Add(xmlReader.Value);
                                        break;
                                    case "music":
                                        xmlReader.Read();
                                        _localMusicFolderList.Add(xmlReader.Value);
                                        break;
                                }
                            }
                        }
                    }
                }        
                catch (System.Xml.XmlException xmlException)
                {
                    ErrorLogger.Log("LocalMovieFolderScanGroup.GetLocalScanFolders(); An error occurred while trying to read the xml file 'info\\folderlist.xml'", xmlException);
                    WPFMessageBox.Show(Application.Current.MainWindow,
                        Internationalization.Error_Folderlist,
                        Internationalization.Error_Occurred,
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk); 
                }
                finally
                {
                    if (xmlReader != null) 
                        xmlReader.Close();
                }
            }
        }
        
        private void SetLocalScanFolders()
        {
            // The info folder is created first so writing the file does not fail on a fresh
            // install.
            if (!Directory.Exists(HomeMedia_Main.GlobalSettings.INFO_FOLDER))
                Directory.CreateDirectory(HomeMedia_Main.GlobalSettings.INFO_FOLDER);

            try
            {
                // The file is overwritten with a single folderlist root, holding movie entries
                // first, then series, then music. GetLocalScanFolders matches entries by element
                // name, so this order does not affect reading them back.
                using (System.Xml.XmlTextWriter w = new System.Xml.XmlTextWriter(HomeMedia_Main.GlobalSettings.INFO_FOLDER + "\\folderlist.xml", Encoding.UTF8))
                {
                    w.Formatting = global::System.Xml.Formatting.Indented;
                    w.WriteStartDocument();
                    w.WriteStartElement("folderlist");
                    
                    foreach(var path in this.LocalMovieFolderList)
                    {
                        w.WriteElementString("movie", path);
                    }
                    foreach(var path in _localSeriesFolderList)
                    {
                        w.WriteElementString("series", path);
                    }
                    foreach(var path in _localMusicFolderList)
                    {
                        w.WriteElementString("music", path);
                    }

                    w.WriteEndElement();
                    w.Flush();
                }        
            }
            catch (Exception ex)
            {
                // A failed write is logged and shown; the in-memory list keeps the change until
                // the next reload from the file. The drop worker calls this too, hence Invoke.
                ErrorLogger.Log("LocalMovieFolderScanGroup.SetLocalScanFolders(); An error occurred while trying to write to the xml file 'info\\folderlist.xml'", ex);
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    WPFMessageBox.Show(Application.Current.MainWindow,
                             Internationalization.Error_Occurred + ".",
                             Internationalization.Error_Occurred,
                             MessageBoxButton.OK,
                             MessageBoxImage.Exclamation);
                }));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name. With no subscribers the handler is null and
        /// nothing is raised.
        /// </summary>
        public void OnChanged(string propertyName)
        {
            if(this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
