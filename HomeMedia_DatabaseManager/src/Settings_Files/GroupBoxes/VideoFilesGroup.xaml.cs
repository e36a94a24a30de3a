/*
 * Lets the user view and edit the list of video file extensions kept in the application settings
 * under VIDEO_EXTENSIONS. Each time the control becomes visible, the bound VideoExtensionList is
 * rebuilt from the settings. The add, remove and reset handlers change the settings collection,
 * save it at once, and then change the displayed list to match. CurrentExtension and
 * EnteredExtension hold the item to remove and the text to add, and all three properties raise
 * PropertyChanged so bindings refresh.
 */
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HomeMedia_DatabaseManager.Settings_Files.GroupBoxes
{
    /// <summary>
    /// Interaction logic for VideoFilesGroup.xaml
    /// </summary>
    public partial class VideoFilesGroup : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Display copy of the settings collection; it is replaced, not cleared, each time the
        /// control becomes visible.
        /// </summary>
        private ObservableCollection<string> _videoExtensionList;
        public ObservableCollection<string> VideoExtensionList
        {
            get { return _videoExtensionList; }
            set
            {
                _videoExtensionList = value;
                OnChanged("VideoExtensionList");
            }
        }

        /// <summary>
        /// Extension the remove handler deletes; after a removal it is moved to a neighbouring
        /// entry.
        /// </summary>
        private string _currentExtension;
        public string CurrentExtension
        {
            get { return _currentExtension; }
            set
            {
                _currentExtension = value;
                OnChanged("CurrentExtension");
            }
        }

        /// <summary>
        /// Raw text for a new extension; it is lowercased and checked before it is stored.
        /// </summary>
        private string _enteredExtension;
        public string EnteredExtension
        {
            get { return _enteredExtension; }
            set
            {
                _enteredExtension = value;
                OnChanged("EnteredExtension");
            }
        }

        public VideoFilesGroup()
        {
            InitializeComponent();
            // Bindings in the markup resolve against this control's own properties.
            this.DataContext = this;
        }


        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Runs only when the control becomes visible, so the list shows the saved settings
                // each time it is shown.
                if (e.NewValue is bool && (bool)e.NewValue == true)
                {
                    VideoExtensionList = new ObservableCollection<string>();
                    // Ensures a collection exists so the loop here and later Add or Remove calls
                    // have one to use.
                    if (global::HomeMedia_DatabaseManager.Properties.Settings.Default.VIDEO_EXTENSIONS == null)
                    {
                        global::HomeMedia_DatabaseManager.Properties.Settings.Default.VIDEO_EXTENSIONS = new System.Collections.Specialized.StringCollection();
                    }
                    foreach (string extension in global::HomeMedia_DatabaseManager.Properties.Settings.Default.VIDEO_EXTENSIONS)
                    {
                        VideoExtensionList.Add(extension);
                    }

                    // With one entry there is nothing to scroll, so scrolling to the last entry is
                    // only done for two or more.
                    if (VideoExtensionList.Count > 1)
                    {
                        videoExtList.ScrollIntoView(VideoExtensionList[VideoExtensionList.Count - 1]);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("VideoFilesGroup.UserControl_IsVisibleChanged(s,e)", ex);
            }
        }

        private void RemoveExtensionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CurrentExtension != null && VideoExtensionList != null)
                {
                    // The settings are changed and saved before the display list, so the saved
                    // state holds the removal even if a later step fails.
                    global::HomeMedia_DatabaseManager.Properties.Settings.Default.VIDEO_EXTENSIONS.Remove(CurrentExtension);
                    global::HomeMedia_DatabaseManager.Properties.Settings.Default.Save();

                    // Picks the entry to select next: in [a,b,c], removing c (index 2) gives 1, so
                    // b is selected; removing a keeps 0, which becomes b after the shift; removing
                    // the only entry gives -1 and selects nothing.
                    int index = VideoExtensionList.IndexOf(CurrentExtension);
                    if (index >= VideoExtensionList.Count - 1)
                    {
                        index--;
                    }

                    VideoExtensionList.Remove(CurrentExtension);
                    if (index >= 0 && index < VideoExtensionList.Count)
                    {
                        CurrentExtension = VideoExtensionList[index];
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("VideoFilesGroup.RemoveExtensionButton_Click(s,e)", ex);
            }
        }

        private void ResetExtensionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Replaces the stored extensions with a fixed default set, saves it, and then
                // refills the display list from it.
                global::HomeMedia_DatabaseManager.Properties.Settings.Default.VIDEO_EXTENSIONS = new System.Collections.Specialized.StringCollection();
                global::HomeMedia_DatabaseManager.Properties.Settings.Default.VIDEO_EXTENSIONS.Add("*.avi");
                global::HomeMedia_DatabaseManager.Properties.Settings.Default.VIDEO_EXTENSIONS.Add("*.divx");
                global::HomeMedia_DatabaseManager.Properties.Settings.Default.VIDEO_EXTENSIONS.Add("*.mkv");
                global::HomeMedia_DatabaseManager.Properties.Settings.Default.VIDEO_EXTENSIONS.Add("*.mpeg");
                global::HomeMedia_DatabaseManager.Properties.Settings.Default.VIDEO_EXTENSIONS.Add("*.mpg");
                global::HomeMedia_DatabaseManager.Properties.Settings.Default.VIDEO_EXTENSIONS.Add("*.ts");
                global::HomeMedia_DatabaseManager.Properties.Settings.Default.VIDEO_EXTENSIONS.Add("*.wmv");
                global::HomeMedia_DatabaseManager.Properties.Settings.Default.Save();

                VideoExtensionList.Clear();
                foreach (string extension in global::HomeMedia_DatabaseManager.Properties.Settings.Default.VIDEO_EXTENSIONS)
                {
                    VideoExtensionList.Add(extension);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("VideoFilesGroup.ResetExtensionButton_Click(s,e)", ex);
            }
        }


        private void AddExtensionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pushes pending text-box input into EnteredExtension first, since TextBox.Text
                // bindings by default update only when focus is lost.
                UpdateSource();
                if (String.IsNullOrEmpty(EnteredExtension))
                    return;
                String newString = EnteredExtension;
                // Lowercasing makes the duplicate check ignore case, so "*.MKV" matches "*.mkv".
                newString = newString.ToLower();
                if (!VideoExtensionList.Contains(newString))
                {
                    String[] newStrings = newString.Split('.');
                    // Only "*.ext" forms pass: "*.mkv" splits into "*" and "mkv"; "mkv" has one
                    // part, "*." has an empty second part and "a.mkv" does not start with "*", so
                    // all three are rejected.
                    if (newStrings.Length > 1 && newStrings[0] == "*" && newStrings[1] != "")
                    {
                        global::HomeMedia_DatabaseManager.Properties.Settings.Default.VIDEO_EXTENSIONS.Add(newString);
                        global::HomeMedia_DatabaseManager.Properties.Settings.Default.Save();
                        VideoExtensionList.Add(newString);
                        videoExtList.ScrollIntoView(newString);
                        EnteredExtension = String.Empty;
                    }
                    else
                    {
                        WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Extension_Not_Valid, Internationalization.Error_Extension, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    // A duplicate is ignored silently and only the input box is cleared.
                    EnteredExtension = String.Empty;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("VideoFilesGroup.AddExtensionButton_Click(s,e)", ex);
            }
        }

        private void UpdateSource()
        {
            // Looks at the element focused in the main window's focus scope and acts only if it is
            // a text box.
            TextBox focused = FocusManager.GetFocusedElement(Application.Current.MainWindow) as TextBox;
            if (focused != null)
            {
                focused.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name when any handler is attached.
        /// </summary>
        public void OnChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
