/*
 * Declares an empty album tab control whose only member is a property-change notifier, so bindings
 * can subscribe to it.
 */
using HomeMedia_DatabaseManager.Properties;
using HomeMedia_DatabaseManager.wpf;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace HomeMedia_DatabaseManager.Music_Files.Tabs
{
    /// <summary>
    /// Interaction logic for AlbumGroup.xaml
    /// </summary>
    public partial class AlbumGroup : UserControl, INotifyPropertyChanged
    {     

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        void OnChanged (String propertyName)
        {
            // With no subscribers the event is null and the call does nothing.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }  
}
