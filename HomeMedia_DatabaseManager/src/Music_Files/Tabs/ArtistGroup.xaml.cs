/*
 * Hosts the ArtistGroup view, whose code-behind only initializes the component; OnChanged raises
 * PropertyChanged when a handler is attached, and it is private, so only code inside this class
 * can call it.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace HomeMedia_DatabaseManager.Music_Files.Tabs
{
    /// <summary>
    /// Interaction logic for ArtistGroup.xaml
    /// </summary>
    public partial class ArtistGroup : UserControl, INotifyPropertyChanged
    {
        public ArtistGroup()
        {
            InitializeComponent();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
