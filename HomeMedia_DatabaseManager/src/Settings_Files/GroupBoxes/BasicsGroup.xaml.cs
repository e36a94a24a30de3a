/*
 * A WPF settings panel that acts as its own binding source, exposing the interface language and
 * two folder paths (database and thumbnails) as change-notifying properties. Each time the control
 * becomes visible it reloads the language list and reads the saved paths from paths.xml in the
 * info folder, using global defaults for any that are empty, and records them as a baseline. The
 * browse buttons and Reset only change the properties. Save pushes a focused text box into its
 * binding, then writes paths.xml and asks the active database manager to reconnect when either
 * path differs from the baseline.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;

using HomeMedia_Main;
using HomeMedia_Main.logging;
using HomeMedia_Main.wpf;
using HomeMedia_Main.language;

namespace HomeMedia_DatabaseManager.Settings_Files.GroupBoxes
{
    public partial class BasicsGroup : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Paths as last loaded or saved. Save compares the current paths against these to decide
        /// whether to write the file and reconnect.
        /// </summary>
        private string _oldDbPath;
        private string _oldThumbsPath;

        /// <summary>
        /// Maps language keys (the values Internationalization switches on, such as "en") to
        /// display names. It stays null until the control is first shown.
        /// </summary>
        private SortedDictionary<string, string> _languages;
        private string _currentDbPath;
        private string _currentThumbPath;

        #region Properties
        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Display names in key order, because the dictionary is sorted. This is null until the
        /// list has been loaded.
        /// </summary>
        public SortedDictionary<string, string>.ValueCollection Languages
        {
            get
            {
                if (_languages == null)
                    return null;

                return _languages.Values;
            }
        }

        public string CurrentLanguage
        {
            get
            {
                // TryGetValue sets lang to null when the key is missing, so the IsNullOrEmpty
                // check below covers a missing key, an unloaded list and a thrown lookup, each
                // falling back to "English".
                string lang = string.Empty;
                try
                {
                    if (_languages != null)
                        _languages.TryGetValue(Internationalization.GetLanguage(), out lang);
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("BasicsGroup.CurrentLanguage; An error occurred while trying to get the selected language of HomeMedia", ex);
                }

                return string.IsNullOrEmpty(lang) ? "English" : lang;
            }
            set
            {
                try
                {
                    // set language
                    string currentLanguage = string.Empty;

                    // Maps the chosen display name back to its key by a case-insensitive match; an
                    // empty list switches to "en". If no name matches, FirstOrDefault yields null
                    // and that is what gets passed on.
                    if (Languages.Count > 0)
                        currentLanguage = _languages.Where(k => string.Compare(k.Value, value, true) == 0).Select(k => k.Key).FirstOrDefault();
                    else
                        currentLanguage = "en";

                    Internationalization.ChangeLanguageTo(currentLanguage);

                    // Raised after the switch so the bound selector re-reads the getter, which now
                    // resolves the new active key.
                    OnChanged("CurrentLanguage");
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("Settings_Tab.CurrentLanguage; An error occurred while trying to set the selected language of HomeMedia", ex);
                }
            }
        }

        /// <summary>
        /// Set by the XML load, the browse dialog, Reset or a bound text box. Each set raises a
        /// notification so the bound text box shows the value.
        /// </summary>
        public string CurrentDbPath
        {
            get { return _currentDbPath; }
            set
            {
                _currentDbPath = value;
                OnChanged("CurrentDbPath");
            }
        }
        public string CurrentThumbPath
        {
            get { return _currentThumbPath; }
            set
            {
                _currentThumbPath = value;
                OnChanged("CurrentThumbPath");
            }
        }
        #endregion

        public BasicsGroup()
        {
            InitializeComponent();
            // XAML bindings in this control resolve against its own properties.
            DataContext = this;
        }


        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Only the transition to visible does work, so hiding the panel leaves the loaded
                // state untouched.
                if (!(e.NewValue is bool) || !(bool)e.NewValue)
                    return;

                _languages = Internationalization.GetLanguageList();
                // Languages is raised first so the list is refreshed before the selected name is
                // re-read from the new dictionary.
                OnChanged("Languages");
                OnChanged("CurrentLanguage");

                GetPaths();
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("BasicsGroup.UserControl_IsVisibleChanged(s,e)", ex);
            }
        }


        #region Get/Set Paths
        /// <summary>
        /// Reads paths.xml node by node. On each database or thumbs element it advances one node to
        /// the text content and takes its Value. Malformed XML is logged and any value read before
        /// the error is kept. Empty paths then fall back to the defaults, and the result becomes
        /// the baseline.
        /// </summary>
        private void GetPaths()
        {
            if (File.Exists(GlobalSettings.INFO_FOLDER + @"\paths.xml"))
            {
                using (XmlReader reader = XmlReader.Create(GlobalSettings.INFO_FOLDER + @"\paths.xml"))
                {
                    try
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.Name)
                                {
                                    case "database":
                                        reader.Read();
                                        CurrentDbPath = reader.Value;
                                        break;

                                    case "thumbs":
                                        reader.Read();
                                        CurrentThumbPath = reader.Value;
                                        break;
                                }
                            }
                        }
                    }
                    catch (XmlException ex)
                    {
                        ErrorLogger.Log("Settings_Tab.Folder_Paths_Selected(s, e); An error occurred while trying to read the xml file 'info\\paths.xml'", ex);
                    }
                }
            }

            // Set Default Paths
            if (string.IsNullOrEmpty(CurrentDbPath))
                CurrentDbPath = GlobalSettings.DATABASE_FOLDER;

            if (string.IsNullOrEmpty(CurrentThumbPath))
                CurrentThumbPath = GlobalSettings.THUMBS_FOLDER;

            // Snapshot taken after the defaults are applied, so a fresh install with no file does
            // not count as a change on Save.
            _oldDbPath = CurrentDbPath;
            _oldThumbsPath = CurrentThumbPath;
        }

        /// <summary>
        /// Creates the info folder if it is missing, replaces empty paths with the defaults, and
        /// overwrites paths.xml with a paths root holding database and thumbs elements. GetPaths
        /// reads that same layout back.
        /// </summary>
        private void SetPaths()
        {
            if (!Directory.Exists(GlobalSettings.INFO_FOLDER))
                Directory.CreateDirectory(GlobalSettings.INFO_FOLDER);

            // Set Default Paths
            if (string.IsNullOrEmpty(CurrentDbPath))
                CurrentDbPath = GlobalSettings.DATABASE_FOLDER;

            if (string.IsNullOrEmpty(CurrentThumbPath))
                CurrentThumbPath = GlobalSettings.THUMBS_FOLDER;

            using (XmlTextWriter writer = new XmlTextWriter(GlobalSettings.INFO_FOLDER + @"\paths.xml", System.Text.Encoding.UTF8))
            {
                try
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    writer.WriteStartElement("paths");
                    writer.WriteElementString("database", CurrentDbPath);
                    writer.WriteElementString("thumbs", CurrentThumbPath);
                    writer.WriteEndElement();

                    writer.Flush();
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("Settings_Tab.SaveButton_Click(s, e); An error occurred while trying to write to the xml file 'info\\paths.xml'", ex);
                }
            }
        }
        #endregion


        /// <summary>
        /// The dialog opens at the current path. A chosen folder is accepted only if it exists;
        /// otherwise a warning is shown and the path stays unchanged.
        /// </summary>
        private void DatabaseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.SelectedPath = CurrentDbPath;

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (Directory.Exists(dialog.SelectedPath))
                        CurrentDbPath = dialog.SelectedPath;
                    else
                        WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Path_Not_Exist, Internationalization.Error_Path, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("BasicsGroup.DatabaseButton_Click(s,e)", ex);
            }
        }

        /// <summary>
        /// Same flow as the database button, applied to the thumbnails path.
        /// </summary>
        private void ThumbsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.SelectedPath = CurrentThumbPath;

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (Directory.Exists(dialog.SelectedPath))
                        CurrentThumbPath = dialog.SelectedPath;
                    else
                        WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Path_Not_Exist, Internationalization.Error_Path, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("BasicsGroup.ThumbsButton_Click(s,e)", ex);
            }
        }



        /// <summary>
        /// Example: the baseline database path is C:\A and the user types C:\B into a focused text
        /// box. UpdateSource pushes C:\B into CurrentDbPath, the paths differ, paths.xml is
        /// written, the manager reconnects, and C:\B becomes the new baseline.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Update TextBox Bindings
                UpdateSource();

                // Nothing is written or reconnected when both paths match the baseline.
                if (_oldDbPath.Equals(CurrentDbPath) && _oldThumbsPath.Equals(CurrentThumbPath))
                    return;

                SetPaths();

                // Checked again after SetPaths, which may have turned an empty path into its
                // default. The reconnect is skipped when no manager is active.
                if (!_oldDbPath.Equals(CurrentDbPath) || !_oldThumbsPath.Equals(CurrentThumbPath))
                {
                    if (DatabaseManager.ActiveManager != null)
                        DatabaseManager.ActiveManager.Reconnect();
                }

                // Old values are the same as the active ones
                _oldDbPath = CurrentDbPath;
                _oldThumbsPath = CurrentThumbPath;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("BasicsGroup.SaveButton_Click(s,e)", ex);
            }
        }

        /// <summary>
        /// Only resets the properties. Nothing is persisted until Save is clicked.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CurrentDbPath = GlobalSettings.DATABASE_FOLDER;
                CurrentThumbPath = GlobalSettings.THUMBS_FOLDER;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("BasicsGroup.ResetButton_Click(s,e)", ex);
            }
        }


        /// <summary>
        /// Updates the sources of any textboxes in setting window
        /// if the save button is clicked
        /// So no keyboard/mouse interaction is needed to actually change these setting!
        /// </summary>
        private void UpdateSource()
        {
            // The element focused within the main window's focus scope is used. If it is not a
            // TextBox, nothing is pushed.
            var textbox = FocusManager.GetFocusedElement(Application.Current.MainWindow) as TextBox;
            if (textbox != null)
            {
                var binding = textbox.GetBindingExpression(TextBox.TextProperty);
                binding.UpdateSource();
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the named property when any handler is attached. The WPF
        /// bindings set up in the constructor use this to refresh.
        /// </summary>
        public void OnChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
