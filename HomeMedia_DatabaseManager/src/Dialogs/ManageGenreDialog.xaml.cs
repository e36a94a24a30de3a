using System.Linq;
using System.Windows;
using HomeMedia_Main.Common_Files.DatabaseObjects;
using HomeMedia_Main.language;
using HomeMedia_Main.wpf;

namespace HomeMedia_DatabaseManager.Dialogs
{
    /// <summary>
    /// Edits the genres given: adds new ones (Id -1) and removes others. The caller compares
    /// AvailableGenres with its genres when ShowDialog returns true, and deletes the removed
    /// genres with their movies or albums.
    /// </summary>
    public partial class ManageGenreDialog : Window
    {
        public SortedObservableCollection<Genre> AvailableGenres { get; private set; }

        public ManageGenreDialog(SortedObservableCollection<Genre> genres)
        {
            InitializeComponent();
            Title = Internationalization.Manage_Genres;
            AvailableGenres = genres ?? new SortedObservableCollection<Genre>();
            DataContext = this;
        }

        private void AddGenreButton_Click(object sender, RoutedEventArgs e)
        {
            string name = genreBox.Text.Trim();
            if (name.Length == 0)
            {
                WPFMessageBox.Show(this, Internationalization.Error_Empty_Genre_Msg, Internationalization.Error_Empty_Genre, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var genre = new Genre(-1, name);
            if (AvailableGenres.Contains(genre))
            {
                WPFMessageBox.Show(this, Internationalization.Info_Name_In_List + ".", Internationalization.Info_Name_In_List, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            AvailableGenres.Add(genre);
            genreList.ScrollIntoView(genre);
            genreBox.Clear();
        }

        private void RemoveGenreButton_Click(object sender, RoutedEventArgs e)
        {
            // The movies (or albums) of a removed genre are deleted with it
            if (genreList.SelectedItems.Count == 0 ||
                WPFMessageBox.Show(this, Internationalization.Warning_Delete_Item_Msg, Internationalization.Warning_Delete_Genre, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;
            foreach (var genre in genreList.SelectedItems.Cast<Genre>().ToList())
                AvailableGenres.Remove(genre);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
