using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;

namespace HomeMedia_DatabaseManager.Dialogs
{
    /// <summary>
    /// Shows the small images and returns the address of the full-size image chosen.
    /// </summary>
    public partial class CoverDialog : Window
    {
        /// <summary>
        /// Key: the small image shown, Value: the full-size image.
        /// </summary>
        public List<KeyValuePair<string, string>> Covers { get; private set; }

        /// <summary>
        /// The full-size image chosen; set when ShowDialog returns true.
        /// </summary>
        public string ChosenCover { get; private set; }

        /// <param name="normalUrls">The full-size images.</param>
        /// <param name="thumbUrls">The small images, at the same index; the full-size one is
        /// shown where one is missing.</param>
        public CoverDialog(StringCollection normalUrls, StringCollection thumbUrls)
        {
            InitializeComponent();
            Covers = new List<KeyValuePair<string, string>>();
            int count = normalUrls != null ? normalUrls.Count : 0;
            for (int i = 0; i < count; i++)
            {
                string thumb = thumbUrls != null && i < thumbUrls.Count && !string.IsNullOrEmpty(thumbUrls[i]) ? thumbUrls[i] : normalUrls[i];
                Covers.Add(new KeyValuePair<string, string>(thumb, normalUrls[i]));
            }
            DataContext = this;
        }

        private void CoverList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OkButton_Click(sender, e);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (coverList.SelectedItem == null)
                return;
            ChosenCover = ((KeyValuePair<string, string>)coverList.SelectedItem).Value;
            DialogResult = true;
        }
    }
}
