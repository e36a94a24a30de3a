using System.Windows.Controls;

namespace HomeMedia_DatabaseManager.Tabs
{
    /// <summary>
    /// The movie tabs: databaseTab, scanTab and dbCheckTab, wired by the DatabaseManager.
    /// </summary>
    public partial class Movie_Tab : UserControl
    {
        public Movie_Tab()
        {
            InitializeComponent();
        }
    }
}
