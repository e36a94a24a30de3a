/*
 * Edits the Watcher's player path and its AUTO_WATCH and OPEN_REVERSE flags. The constructor loads
 * them from Settings.Default into the controls. Only OK writes them back, with the path trimmed,
 * saves them and sets a true DialogResult, which closes a window opened with ShowDialog.
 */
using System.IO;
using System.Windows;
using HomeMedia_Main.language;
using HomeMedia_Watcher.Properties;

namespace HomeMedia_Watcher.Dialogs
{
    /// <summary>
    /// Interaction logic for SettingsDialog.xaml: the player, AUTO_WATCH and OPEN_REVERSE, saved on
    /// OK.
    /// </summary>
    public partial class SettingsDialog : Window
    {
        public SettingsDialog()
        {
            InitializeComponent();

            playerBox.Text = Settings.Default.PLAYER;
            autoWatchBox.IsChecked = Settings.Default.AUTO_WATCH;
            openReverseBox.IsChecked = Settings.Default.OPEN_REVERSE;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = string.Format("{0} (*.exe)|*.exe|{1} (*.*)|*.*", Internationalization.Exe_File_Filter, Internationalization.All_File_Filter);

            // The browser starts in the current player's folder only when the box names an
            // existing file; otherwise the dialog opens in its default folder.
            if (File.Exists(playerBox.Text))
            {
                dialog.InitialDirectory = Path.GetDirectoryName(playerBox.Text);
            }

            if (dialog.ShowDialog(this) == true)
            {
                playerBox.Text = dialog.FileName;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.PLAYER = playerBox.Text.Trim();
            // IsChecked is a nullable bool, so comparing with true stores false for an unchecked
            // or indeterminate box.
            Settings.Default.AUTO_WATCH = autoWatchBox.IsChecked == true;
            Settings.Default.OPEN_REVERSE = openReverseBox.IsChecked == true;
            Settings.Default.Save();

            DialogResult = true;
        }
    }
}
