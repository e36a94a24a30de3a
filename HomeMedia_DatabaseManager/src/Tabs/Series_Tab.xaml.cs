using System.Windows.Controls;

namespace HomeMedia_DatabaseManager.Tabs
{
    /// <summary>
    /// The TV series tabs: databaseTab, scanTab and dbCheckTab, wired by the DatabaseManager.
    /// </summary>
    public partial class Series_Tab : UserControl
    {
        public Series_Tab()
        {
            InitializeComponent();
        }
    }
}
