using System;
using System.Windows;
using System.Windows.Input;
using HomeMedia_Main.Movie_Files.DatabaseObjects;

namespace HMS.Main.Service
{
    /// <summary>
    /// The info screen: a movie shown over the whole server display, asked for by a client
    /// (/movie/{id}/info). One screen serves every request; a click or a key hides it.
    /// </summary>
    public partial class MovieInfoScreen : Window
    {
        private static MovieInfoScreen _screen;

        public MovieInfoScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the movie, from any thread, through the dispatcher of the application; does
        /// nothing where no WPF application runs.
        /// </summary>
        internal static void ShowMovie(Movie movie)
        {
            var application = Application.Current;
            if (application == null)
                return;

            application.Dispatcher.Invoke(new Action(() =>
            {
                if (_screen == null)
                    _screen = new MovieInfoScreen();
                _screen.DataContext = movie;
                _screen.Show();
                _screen.Activate();
            }));
        }

        /// <summary>
        /// Call on the UI thread.
        /// </summary>
        internal static void HideScreen()
        {
            if (_screen != null)
                _screen.Hide();
        }

        /// <summary>
        /// Call on the UI thread.
        /// </summary>
        internal static void CloseScreen()
        {
            if (_screen != null)
                _screen.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // A closed window can't be shown again: the next movie gets a new screen.
            if (_screen == this)
                _screen = null;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Hide();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            Hide();
        }
    }
}
