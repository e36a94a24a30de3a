/*
 * Binds the LOAD_EPISODE_IMG setting to this control, which is its own DataContext;
 * LoadEpisodeImages reads and writes the setting directly, saves it at once and raises
 * PropertyChanged.
 */
using System.ComponentModel;
using System.Windows.Controls;

using HomeMedia_DatabaseManager.Properties;

namespace HomeMedia_DatabaseManager.Settings_Files.GroupBoxes
{
    /// <summary>
    /// The image settings: LOAD_EPISODE_IMG.
    /// </summary>
    public partial class ThumbsGroup : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool LoadEpisodeImages
        {
            get { return Settings.Default.LOAD_EPISODE_IMG; }
            set
            {
                Settings.Default.LOAD_EPISODE_IMG = value;
                // Saved on every set, so the choice persists without a separate save step.
                Settings.Default.Save();

                OnChanged("LoadEpisodeImages");
            }
        }

        public ThumbsGroup()
        {
            InitializeComponent();
            // Being its own DataContext lets the XAML bind straight to LoadEpisodeImages.
            DataContext = this;
        }

        public void OnChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
