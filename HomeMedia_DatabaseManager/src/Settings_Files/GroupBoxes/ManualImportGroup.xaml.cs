/*
 * Two import options bound to the control itself, each read from and written straight to the
 * application settings, with a Save after every set.
 */
using System.Windows.Controls;
using System.ComponentModel;

using HomeMedia_DatabaseManager.Properties;

namespace HomeMedia_DatabaseManager.Settings_Files.GroupBoxes
{
    public partial class ManualImportGroup : UserControl, INotifyPropertyChanged
    {
        #region Properties
        public new event PropertyChangedEventHandler PropertyChanged;

        public bool SwitchTab
        {
            get { return Settings.Default.SWITCH_MOVIE_TAB; }
            set
            {
                Settings.Default.SWITCH_MOVIE_TAB = value;
                Settings.Default.Save();

                OnChanged("SwitchTab");
            }
        }
        /// <summary>
        /// The stored value is offset by one: a stored 0 shows as 1, and setting 2 stores 1. A set
        /// of -1 is ignored, with no save and no notification.
        /// </summary>
        public int ManualDouble
        {
            get { return Settings.Default.MANUAL_IMPORT_DOUBLE_CLICK + 1; }
            set
            {
                if (value == -1)
                    return;

                Settings.Default.MANUAL_IMPORT_DOUBLE_CLICK = value - 1;
                Settings.Default.Save();

                OnChanged("ManualDouble");
            }
        }
        #endregion

        public ManualImportGroup()
        {
            InitializeComponent();
            DataContext = this;
        }

        public void OnChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
