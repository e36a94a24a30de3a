using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using HomeMedia_Main.Movie_Files.YouTube;

namespace HomeMedia_Watcher.Dialogs
{
    /// <summary>
    /// Interaction logic for TrailerDialog.xaml
    /// </summary>
    public partial class TrailerDialog : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrailerDialog"/> class.
        /// </summary>
        public TrailerDialog(YoutubeTrailer trailer)
        {
            InitializeComponent();
            // Keeps the window's own title when the trailer has none.
            if (!string.IsNullOrEmpty(trailer.Title))
            {
                this.Title = trailer.Title;
            }
            youtubeBrowser.Navigate(String.Format("{0}/embed/{1}", HomeMedia_Main.Properties.Settings.Default.YOUTUBE_URL.TrimEnd('/'), trailer.VideoId));
        }

        /// <summary>
        /// Called before the System.Windows.UIElement.KeyDown event occurs.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Runs in the preview (tunnelling) phase, so Escape closes the dialog even while the
            // browser control has focus.
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Escape)
            {
                this.Close();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the Navigated event of the youtubeBrowser control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.NavigationEventArgs" /> instance containing the event data.</param>
        private void youtubeBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            try
            {
                // Hides the page scrollbars after each navigation. Errors are swallowed because
                // the document may not be an HTML document or may have no body yet.
                mshtml.HTMLDocument doc = youtubeBrowser.Document as mshtml.HTMLDocument;
                mshtml.IHTMLBodyElement bodyElement = (mshtml.IHTMLBodyElement)doc.body;
                bodyElement.scroll = "no";
            }
            catch { }
        }

        /// <summary>
        /// Handles the Closing event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs" /> instance containing the event data.</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Navigating away before the window closes unloads the embedded player, so the video
            // does not keep playing.
            youtubeBrowser.Navigate("about:blank");
        }
    }
}
