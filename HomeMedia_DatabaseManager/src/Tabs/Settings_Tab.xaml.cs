/*
 * Shows the settings tree and keeps the selection on leaf entries: choosing a branch expands it
 * and moves the selection to its first child.
 */
using System.Windows.Controls;

namespace HomeMedia_DatabaseManager.Tabs
{
    /// <summary>
    /// Interaction logic for Settings_Tab.xaml
    /// </summary>
    public partial class Settings_Tab : UserControl
    {
        public Settings_Tab()
        {
            // Set before InitializeComponent so XAML bindings resolve against the control's own
            // members.
            this.DataContext = this;
            InitializeComponent();
        }

        private void SettingsList_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = null;

            if(settingsList.SelectedItem != null)
            {
                item = (TreeViewItem)settingsList.SelectedItem;

                // Selecting the first child re-enters this handler, which descends again until it
                // reaches an item without children.
                if (item.HasItems)
                {
                    item.IsSelected = false;
                    item.IsExpanded = true;
                    ((TreeViewItem)item.Items[0]).IsSelected = true;
                }
            }
        }
    }
}
