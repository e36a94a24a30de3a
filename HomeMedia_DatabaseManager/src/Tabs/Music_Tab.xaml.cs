using System.Windows.Controls;

namespace HomeMedia_DatabaseManager.Tabs
{
    /// <summary>
    /// The music tabs: databaseTab, scanTab and dbCheckTab, wired by the DatabaseManager.
    /// </summary>
    public partial class Music_Tab : UserControl
    {
        public Music_Tab()
        {
            InitializeComponent();
        }
    }
}
