using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using HomeMedia_DatabaseManager.Series_Files.Grabber;

namespace HomeMedia_DatabaseManager.Dialogs
{
    /// <summary>
    /// Shows the small banners of a TheTVDB series and returns the address of the full-size
    /// banner chosen.
    /// </summary>
    public partial class ChooseBannerDialog : Window
    {
        /// <summary>
        /// Key: the small banner shown, Value: the full-size banner.
        /// </summary>
        public List<KeyValuePair<string, string>> Banners { get; private set; }

        /// <summary>
        /// The full-size banner chosen; set when ShowDialog returns true.
        /// </summary>
        public string ChosenBanner { get; private set; }

        /// <param name="series">Its Banner and, at the same index, Banner_Thumbs are shown (the
        /// full-size one where a small one is missing).</param>
        public ChooseBannerDialog(OnlineSeries series)
        {
            InitializeComponent();
            Title = series.SeriesName;
            Banners = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < series.Banner.Count; i++)
            {
                string thumb = i < series.Banner_Thumbs.Count && !string.IsNullOrEmpty(series.Banner_Thumbs[i]) ? series.Banner_Thumbs[i] : series.Banner[i];
                Banners.Add(new KeyValuePair<string, string>(thumb, series.Banner[i]));
            }
            DataContext = this;
        }

        private void BannerList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OkButton_Click(sender, e);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (bannerList.SelectedItem == null)
                return;
            ChosenBanner = ((KeyValuePair<string, string>)bannerList.SelectedItem).Value;
            DialogResult = true;
        }
    }
}
