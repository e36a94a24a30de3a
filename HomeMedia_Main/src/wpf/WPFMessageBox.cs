using System.Windows;

namespace HomeMedia_Main.wpf
{
    public static class WPFMessageBox
    {
        /// <summary>
        /// A modal message box owned by owner (none when owner is null); returns the button clicked.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            if (owner == null)
                return MessageBox.Show(text, caption, button, image);

            return MessageBox.Show(owner, text, caption, button, image);
        }
    }
}
