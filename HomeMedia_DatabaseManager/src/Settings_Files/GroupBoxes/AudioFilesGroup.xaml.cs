/*
 * Lets the user edit the audio file patterns kept in the AUDIO_EXTENSIONS setting. The shown list
 * is a copy rebuilt from the setting each time the panel becomes visible. Each add, remove or
 * reset changes the setting, saves it at once, and then makes the same change to the shown list,
 * so the two stay equal. CurrentExtension is the selected entry and EnteredExtension the text
 * typed for a new one.
 */
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.wpf;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using HomeMedia_DatabaseManager.Properties;

namespace HomeMedia_DatabaseManager.Settings_Files.GroupBoxes
{
    /// <summary>
    /// The audio file extensions (AUDIO_EXTENSIONS), edited as VideoFilesGroup edits the video
    /// ones.
    /// </summary>
    public partial class AudioFilesGroup : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The reset button writes these to the setting, in this order.
        /// </summary>
        private static readonly string[] DefaultExtensions = { "*.aac", "*.ac3", "*.mp3", "*.ogg", "*.ra", "*.wav", "*.wma" };

        private ObservableCollection<string> _audioExtensionList;
        public ObservableCollection<string> AudioExtensionList
        {
            get { return _audioExtensionList; }
            set
            {
                _audioExtensionList = value;
                OnChanged("AudioExtensionList");
            }
        }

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

        public AudioFilesGroup()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Only becoming visible reloads the list; hiding the panel keeps the last one.
                if (e.NewValue is bool && (bool)e.NewValue)
                {
                    // A missing setting is replaced by an empty collection so that later adds can
                    // be stored.
                    if (Settings.Default.AUDIO_EXTENSIONS == null)
                        Settings.Default.AUDIO_EXTENSIONS = new StringCollection();
                    AudioExtensionList = new ObservableCollection<string>();
                    foreach (string extension in Settings.Default.AUDIO_EXTENSIONS)
                        AudioExtensionList.Add(extension);
                    // Scrolls to the last entry so that the most recently added patterns are in
                    // view.
                    if (AudioExtensionList.Count > 1)
                        audioExtList.ScrollIntoView(AudioExtensionList[AudioExtensionList.Count - 1]);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("AudioFilesGroup.UserControl_IsVisibleChanged(s,e)", ex);
            }
        }

        private void RemoveExtensionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a selection, or before the list has been loaded, there is nothing to
                // remove.
                if (CurrentExtension == null || AudioExtensionList == null)
                    return;
                Settings.Default.AUDIO_EXTENSIONS.Remove(CurrentExtension);
                Settings.Default.Save();

                // The neighbour of the removed entry is selected
                int index = AudioExtensionList.IndexOf(CurrentExtension);
                // Removing the last entry selects the one before it. Any other removal keeps the
                // index, which then points at the following entry. With [a, b, c], removing b
                // selects c, removing c selects b, and removing a lone entry selects nothing.
                if (index >= AudioExtensionList.Count - 1)
                    index--;
                AudioExtensionList.Remove(CurrentExtension);
                if (index >= 0 && index < AudioExtensionList.Count)
                    CurrentExtension = AudioExtensionList[index];
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("AudioFilesGroup.RemoveExtensionButton_Click(s,e)", ex);
            }
        }

        private void ResetExtensionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The setting gets a new collection rather than a cleared one, and the shown list
                // is refilled from the same defaults.
                Settings.Default.AUDIO_EXTENSIONS = new StringCollection();
                Settings.Default.AUDIO_EXTENSIONS.AddRange(DefaultExtensions);
                Settings.Default.Save();

                AudioExtensionList.Clear();
                foreach (string extension in DefaultExtensions)
                    AudioExtensionList.Add(extension);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("AudioFilesGroup.ResetExtensionButton_Click(s,e)", ex);
            }
        }

        private void AddExtensionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This must run before EnteredExtension is read, or a click made straight from the
                // box would see the old value.
                UpdateSource();
                if (string.IsNullOrEmpty(EnteredExtension))
                    return;
                // Patterns are stored lower-cased, so "*.MP3" and "*.mp3" count as the same. A
                // duplicate only clears the box.
                string extension = EnteredExtension.ToLower();
                if (AudioExtensionList.Contains(extension))
                {
                    EnteredExtension = string.Empty;
                    return;
                }

                // Like "*.ext"
                string[] parts = extension.Split('.');
                // "*.mp3" splits into "*" and "mp3" and is accepted. "mp3" (one part) and "*."
                // (empty second part) are rejected. "*.tar.gz" passes, since only the first two
                // parts are checked.
                if (parts.Length > 1 && parts[0] == "*" && parts[1] != "")
                {
                    Settings.Default.AUDIO_EXTENSIONS.Add(extension);
                    Settings.Default.Save();
                    AudioExtensionList.Add(extension);
                    audioExtList.ScrollIntoView(extension);
                    EnteredExtension = string.Empty;
                }
                else
                {
                    // An invalid entry stays in the box so it can be corrected.
                    WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Extension_Not_Valid, Internationalization.Error_Extension, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("AudioFilesGroup.AddExtensionButton_Click(s,e)", ex);
            }
        }

        private void UpdateSource()
        {
            // A TextBox binding updates on lost focus: text still in the box is pushed first
            TextBox focused = FocusManager.GetFocusedElement(Application.Current.MainWindow) as TextBox;
            if (focused != null)
                focused.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every property setter raises this so that bound controls refresh.
        /// </summary>
        public void OnChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
