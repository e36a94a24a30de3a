/*
 * Edits the strings ignored when movie titles are taken from file names or from folder names, and
 * saves them to ignorelist.xml in the info folder. One stored setting, FOLDER_IS_MOVIETITLE,
 * decides whether titles come from folders or files. It also decides which of two in-memory lists
 * IgnoreStrings exposes, and FileName and FolderName are inverse views of it for paired
 * radio-style bindings. When the control becomes visible it reloads both lists from the XML,
 * creating a default file first if none exists. Every add, remove or reset writes both lists back
 * to the file.
 */
using HomeMedia_Main;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace HomeMedia_DatabaseManager.Settings_Files.GroupBoxes
{
    public partial class MovieTitleGroup : INotifyPropertyChanged
    {
        #region fields

        #region private

        /// <summary>
        /// Holds the folder-mode ignore strings; the file stores each one as a folder element.
        /// </summary>
        private ObservableCollection<string> _ignoreFolderList;
        /// <summary>
        /// Holds the file-mode ignore strings; the file stores each one as a file element.
        /// </summary>
        private ObservableCollection<string> _ignoreFileList;
        /// <summary>
        /// The entry selected in the list; RemoveIgnoreButton_Click deletes it.
        /// </summary>
        private string _currentIgnore;
        /// <summary>
        /// Text typed for a new entry; it is cleared only after a successful add.
        /// </summary>
        private string _enteredIgnore;

        #endregion

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region properties

        /// <summary>
        /// Negation of FOLDER_IS_MOVIETITLE, so setting it true stores false and switches to
        /// file-name mode.
        /// </summary>
        public bool FileName
        {
            get { return !HomeMedia_Main.Properties.Settings.Default.FOLDER_IS_MOVIETITLE; }
            set
            {
                HomeMedia_Main.Properties.Settings.Default.FOLDER_IS_MOVIETITLE = !value;
                HomeMedia_Main.Properties.Settings.Default.Save();

                // IgnoreStrings is read after the setting changes, so the scroll targets the last
                // entry of the newly active list.
                if (IgnoreStrings.Count != 0)
                {
                    this.ignoreDataList.ScrollIntoView(this.IgnoreStrings[IgnoreStrings.Count - 1]);
                }

                this.OnChanged("FileName");
                // IgnoreStrings has no setter, so this notification is what makes the bound list
                // switch to the other collection.
                this.OnChanged("IgnoreStrings");
            }
        }
        public bool FolderName
        {
            get { return HomeMedia_Main.Properties.Settings.Default.FOLDER_IS_MOVIETITLE; }
            set
            {
                HomeMedia_Main.Properties.Settings.Default.FOLDER_IS_MOVIETITLE = value;
                HomeMedia_Main.Properties.Settings.Default.Save();

                if (IgnoreStrings.Count != 0)
                {
                    this.ignoreDataList.ScrollIntoView(this.IgnoreStrings[IgnoreStrings.Count - 1]);
                }

                this.OnChanged("FolderName");
                this.OnChanged("IgnoreStrings");
            }
        }
        /// <summary>
        /// No copy is made, so callers that modify the returned collection change the active
        /// backing list directly.
        /// </summary>
        public ObservableCollection<string> IgnoreStrings
        {
            get {
                if (HomeMedia_Main.Properties.Settings.Default.FOLDER_IS_MOVIETITLE)
                    return _ignoreFolderList;

                return _ignoreFileList;
            }
        }
        public string CurrentIgnore
        {
            get { return _currentIgnore; }
            set
            {
                _currentIgnore = value;
                this.OnChanged("CurrentIgnore");
            }
        }
        public string EnteredIgnore
        {
            get { return _enteredIgnore; }
            set
            {
                _enteredIgnore = value;
                this.OnChanged("EnteredIgnore");
            }
        }

        #endregion

        #region constructor

        public MovieTitleGroup()
        {
            // The lists are created before InitializeComponent so that bindings set up there never
            // see null collections.
            _ignoreFolderList = new ObservableCollection<string>();
            _ignoreFileList = new ObservableCollection<string>();

            InitializeComponent();

            this.DataContext = this;
        }

        #endregion

        #region methods

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Reloads only when the control becomes visible, discarding any unsaved in-memory
                // state.
                if (e.NewValue is bool && ((bool)e.NewValue) == true)
                {
                    this.GetIgnoreStrings();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("MovieTitleGroup.UserControl_IsVisibleChanged(s,e)", ex);
            }
        }

        private void RemoveIgnoreButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.CurrentIgnore == null) { return; }

                int index = this.IgnoreStrings.IndexOf(this.CurrentIgnore);
                // Keeps the selection position after removal: with 3 entries, removing index 2
                // selects the new last entry at 1, and removing index 0 selects the entry that
                // moves into 0. Removing the only entry gives -1, so nothing is selected.
                if (index >= this.IgnoreStrings.Count - 1) { index--; }

                this.IgnoreStrings.Remove(this.CurrentIgnore);

                this.SetIgnoreStrings();

                if (0 <= index && index < this.IgnoreStrings.Count)
                {
                    this.CurrentIgnore = this.IgnoreStrings[index];
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("MovieTitleGroup.RemoveIgnoreButton_Click(s,e)", ex);
            }
        }

        private void ResetIgnoreButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Replaces only the active list with its defaults, but SetIgnoreStrings then
                // writes both lists, so the other list is saved as it is.
                this.IgnoreStrings.Clear();

                if (HomeMedia_Main.Properties.Settings.Default.FOLDER_IS_MOVIETITLE)
                {
                    var defaultIgnoreFolderList = GlobalSettings.GetDefaultFolderIgnoreList();
                    foreach (var ignoreStr in defaultIgnoreFolderList)
                    {
                        this.IgnoreStrings.Add(ignoreStr);
                    }
                }
                else
                {
                    var defaultIgnoreFileList = GlobalSettings.GetDefaultFileIgnoreList();
                    foreach (var ignoreStr in defaultIgnoreFileList)
                    {
                        this.IgnoreStrings.Add(ignoreStr);
                    }
                }

                this.SetIgnoreStrings();
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("MovieTitleGroup.ResetIgnoreButton_Click(s,e)", ex);
            }
        }

        private void AddIgnoreButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pushes the focused text box's text into EnteredIgnore first, because a TextBox
                // binding normally updates only when focus leaves it.
                this.UpdateSource();

                if (string.IsNullOrEmpty(this.EnteredIgnore))
                {
                    return;
                }

                // Entries are stored in lowercase, so "The" and "the" count as the same string in
                // the duplicate check.
                var ignoreString = this.EnteredIgnore.ToLower();

                if (!this.IgnoreStrings.Contains(ignoreString))
                {
                    this.IgnoreStrings.Add(ignoreString);

                    this.SetIgnoreStrings();

                    this.EnteredIgnore = string.Empty;
                }
                else
                {
                    WPFMessageBox.Show(Application.Current.MainWindow,
                        Internationalization.Error_Ignore_Exists + ".",
                        Internationalization.Error_Ignore_Exists,
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
                }

                // Runs for duplicates too, so an existing entry is brought into view.
                this.ignoreDataList.ScrollIntoView(ignoreString);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("MovieTitleGroup.AddIgnoreButton_Click(s,e)", ex);
            }
        }

        private void GetIgnoreStrings()
        {
            this._ignoreFolderList.Clear();
            this._ignoreFileList.Clear();

            // A missing file is replaced by the defaults; the second check guards against that
            // creation failing.
            if (!File.Exists(GlobalSettings.INFO_FOLDER + "\\ignorelist.xml"))
            { GlobalSettings.CreateDefaultIgnoreList(); }

            if (File.Exists(GlobalSettings.INFO_FOLDER + "\\ignorelist.xml"))
            {
                using (XmlReader reader = XmlReader.Create(GlobalSettings.INFO_FOLDER + "\\ignorelist.xml"))
                {
                    try
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                string nodeName = reader.Name;
                                switch (nodeName)
                                {
                                    case "file":
                                        // The extra Read moves from the start tag to its text
                                        // node, whose Value is the ignore string.
                                        reader.Read(); //move to value of node
                                        this._ignoreFileList.Add(reader.Value);
                                        break;
                                    case "folder":
                                        reader.Read(); //move to value of node
                                        this._ignoreFolderList.Add(reader.Value);
                                        break;
                                }
                            }
                        }
                    }
                    catch (XmlException ex)
                    {
                        // Entries read before the malformed point stay in the lists; the user is
                        // only told that loading failed.
                        ErrorLogger.Log("ParsingMovieTitleGroup.GetIgnoreStrings(); An error occurred while trying to read the xml file 'info\\ignorelist.xml'", ex);
                        WPFMessageBox.Show(Application.Current.MainWindow,
                            Internationalization.Error_Folderlist,
                            Internationalization.Error_Occurred,
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                } //using
            }
        }

        private void SetIgnoreStrings()
        {
            if (!Directory.Exists(GlobalSettings.INFO_FOLDER))
            {
                Directory.CreateDirectory(GlobalSettings.INFO_FOLDER);
            }

            try
            {
                // Rewrites the whole file each time, all file elements first and then all folder
                // elements, under one ignorelist root.
                using (var writer = new XmlTextWriter(GlobalSettings.INFO_FOLDER + "\\ignorelist.xml", System.Text.Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();

                    writer.WriteComment(GlobalSettings.IGNORELIST_COMMENT);
                    writer.WriteStartElement("ignorelist");

                    foreach (var fileIgnore in this._ignoreFileList)
                    {
                        writer.WriteElementString("file", fileIgnore);
                    }
                    foreach (var folderIgnore in this._ignoreFolderList)
                    {
                        writer.WriteElementString("folder", folderIgnore);
                    }

                    writer.WriteEndElement();

                    writer.Flush();
                } //using
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("ParsingMovieTitleGroup.SetIgnoreStrings(); An error occurred while trying to write to the xml file 'info\\ignorelist.xml'", ex);
            }
        }

        private void UpdateSource()
        {
            // Only the text box that currently has focus in the main window is updated; nothing
            // happens if focus is elsewhere.
            var txtBox = System.Windows.Input.FocusManager.GetFocusedElement(Application.Current.MainWindow) as TextBox;
            if (txtBox != null)
            {
                txtBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        #endregion
    }
}
