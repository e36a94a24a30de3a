/*
 * A WPF user control that lists movies from a movie database, lets the user filter and pick them,
 * and hands the chosen movie to an embedded info display for viewing, playing, trailers, marking
 * watched and rating. On initialization it connects to the database, shares that connection with
 * the info display and the info converter, and starts background loads of the movie list, genres
 * and languages. CurrentMovie is the shared state: mouse handlers set it from the item under the
 * pointer, and the routed commands and keyboard shortcuts act on it. When the info display closes
 * or a play or trailer request finishes, focus goes back to the current item or the list.
 */
using HomeMedia_Watcher.Converter;
using HomeMedia_Main.wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Data;
using System.Threading;
using System.Timers;
using Movie_Files = HomeMedia_Main.Movie_Files;

namespace HomeMedia_Watcher.Tabs
{
    /// <summary>
    /// Interaction logic for Movies_Tab.xaml
    /// </summary>
    public partial class Movies_Tab : UserControl, INotifyPropertyChanged, Interfaces.IWatcherTab
    {
        /// <summary>
        /// Static routed commands, bound from the XAML to the *_Executed and CanExecute_* handlers
        /// below; they act on CurrentMovie rather than on a command parameter.
        /// </summary>
        public static RoutedCommand WatchMovieCommand = new RoutedCommand();
        public static RoutedCommand MovieInfoCommand = new RoutedCommand();
        public static RoutedCommand MovieTrailerCommand = new RoutedCommand();
        public static RoutedCommand MarkWatchedCommand = new RoutedCommand();
        public static RoutedCommand RandomMovieInfoCommand = new RoutedCommand();

        /// <summary>
        /// One command per rating value from 1 to 10, plus a clear command that stores a rating of
        /// 0.
        /// </summary>
        public static RoutedCommand RateMovie1Command = new RoutedCommand();
        public static RoutedCommand RateMovie2Command = new RoutedCommand();
        public static RoutedCommand RateMovie3Command = new RoutedCommand();
        public static RoutedCommand RateMovie4Command = new RoutedCommand();
        public static RoutedCommand RateMovie5Command = new RoutedCommand();
        public static RoutedCommand RateMovie6Command = new RoutedCommand();
        public static RoutedCommand RateMovie7Command = new RoutedCommand();
        public static RoutedCommand RateMovie8Command = new RoutedCommand();
        public static RoutedCommand RateMovie9Command = new RoutedCommand();
        public static RoutedCommand RateMovie10Command = new RoutedCommand();
        public static RoutedCommand ClearMovieRatingCommand = new RoutedCommand();


        /// <summary>
        /// Database connection opened in OnInitialized and used by every load and save in this
        /// control.
        /// </summary>
        private Movie_Files.MovieDatabase movieDB;
        /// <summary>
        /// Reused worker whose DoWork fills AllMovies; RefreshList only starts it when it is not
        /// already running.
        /// </summary>
        private BackgroundWorker bw;
        private Movie_Files.DatabaseObjects.Movie _currentMovie;
        /// <summary>
        /// Bound list of all movies, cleared and refilled by each refresh.
        /// </summary>
        public ObservableCollection<Movie_Files.DatabaseObjects.Movie> AllMovies { get; set; }
        
        /// <summary>
        /// Raises a change only when a different object is assigned, so setting the same movie
        /// again does nothing.
        /// </summary>
        public Movie_Files.DatabaseObjects.Movie CurrentMovie
        {
            get { return _currentMovie; }
            set
            {
                if (_currentMovie == value)
                    return;
                _currentMovie = value;
                OnChanged("CurrentMovie");
            }
        }

        /// <summary>
        /// Shared by HandleMouseDown to tell a single click on an item from repeated clicks: the
        /// counter counts clicks on the same item while the timer runs.
        /// </summary>
        System.Timers.Timer _clickTimer;
        int _clickCounter;
        ListBoxItem _lastClickedItem;

        /// <summary>
        /// Set by the search box key handler; it has no setter notification of its own, so the
        /// handler raises the change itself.
        /// </summary>
        public bool ForceFilter { get; set; }
        
        /// <summary>
        /// Font Size for small elements such as (Year, Runtime)
        /// </summary>
        public double SmallFontSize
        {
            get => _smallFontSize;
            set
            {
                if (_smallFontSize == value) return;
                _smallFontSize = value;
                OnChanged(nameof(SmallFontSize));
            }
        }
        /// <summary>
        /// Also the lower bound that UserControl_SizeChanged clamps to.
        /// </summary>
        private double _smallFontSize = 14;

        public Movies_Tab()
        {
            InitializeComponent();
            // The control is its own binding source, so XAML bindings read AllMovies,
            // CurrentMovie, SmallFontSize and ForceFilter from it.
            DataContext = this;
        }

        Random random;
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Any failure here is logged, and the steps after the failing one are skipped.
            try
            {
                random = new Random();
                AllMovies = new ObservableCollection<Movie_Files.DatabaseObjects.Movie>();

                movieDB = new Movie_Files.MovieDatabase();
                movieDB.Connect();
                // The converter gets the connection through a static property, so every converter
                // instance uses this tab's database.
                MovieInfoConverter.MovieDb = movieDB;
                infoDisplay.MovieDb = movieDB;

                bw = new BackgroundWorker();
                // The movies are added to AllMovies from the worker thread, not from the UI
                // thread.
                bw.DoWork += (sender, args) => movieDB.GetMoviesFilling(AllMovies);
                RefreshList();

                // Next and previous go through ShowMovie, which wraps past either end of the list.
                infoDisplay.ShowNextMovie += (object sender, EventArgs args) => ShowMovie(movieList.SelectedIndex + 1);
                infoDisplay.ShowPreviousMovie += (object sender, EventArgs args) => ShowMovie(movieList.SelectedIndex - 1);
                infoDisplay.MovieInfoUpdated += (object sender, EventArgs args) => {
                    // Update list view if 'Watched' is filtered
                    if (watchedBox.SelectedIndex <= 0)
                        return;
                    if (CollectionViewSource.GetDefaultView(AllMovies) is ListCollectionView collectionView)
                        collectionView.Refresh();
                };
            }
            catch (Exception ex)
            {
                HomeMedia_Main.logging.ErrorLogger.Log("Movies_Tab().OnInitialized; (W)An error occurred while trying to connect to the database", ex);
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // Uses 95% of the height. Example: with ActualHeight 600 and a LineSpacing of 1.2,
                // offset is 570, possibleLines is 475, and 475 / 20 = 23.75 becomes the font size;
                // results are clamped to the range 14 to 34.
                double offset = ActualHeight - ActualHeight * 0.05;
                double possibleLines = offset / FontFamily.LineSpacing;
                SmallFontSize = Math.Max(14, Math.Min(34, possibleLines / 20));
            }
        }

        private void searchBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // ForceFilter stays true only until the next key is pressed in the search box.
            if (e.Key == Key.Return)
                ForceFilter = true;
            else
                ForceFilter = false;
            OnChanged("ForceFilter");
        }

        #region popup commands
        /**
         * Watch movie command
         */
        private void WatchMovie_Executed(object sender, RoutedEventArgs e)
        {
            PlayMovie();
        }

        /**
         * Can watch movie when file exists
         */
        private void CanExecute_WatchMovie(object sender, CanExecuteRoutedEventArgs e)
        {
            // A movie with no files cannot be played, so the command is disabled for it as well as
            // when nothing is selected.
            e.CanExecute = CurrentMovie != null && CurrentMovie.Files.Count > 0;
        }

        /**
         * Show movie info command
         */
        private void MovieInfo_Executed(object sender, RoutedEventArgs e)
        {
            infoDisplay.CurrentMovie = CurrentMovie;
        }

        /**
         * Can Show info if there is a movie
         */
        private void CanExecute_CheckForNull(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentMovie != null;
        }

        /**
         * Show movie youtube trailer command
         */
        private void MovieTrailer_Executed(object sender, RoutedEventArgs e)
        {
            ShowTrailer();
        }

        /**
         * Mark movie as watched command
         */
        private void MarkMovieWatched_Executed(object sender, RoutedEventArgs e)
        {
            // Toggles the flag, so running the command twice restores the original state.
            infoDisplay.MarkMovie(CurrentMovie, !CurrentMovie.Watched);
        }

        /**
         * Random movie info command
         */
        private void RandomMovieInfo_Executed(object sender, RoutedEventArgs e)
        {
            ShowRandomMovieInfo();
        }

        /*
         * Movie rating updates
         */
        private void RateMovie10_Executed(object sender, RoutedEventArgs e) => UpdateMovieRating(10);
        private void RateMovie9_Executed(object sender, RoutedEventArgs e) => UpdateMovieRating(9);
        private void RateMovie8_Executed(object sender, RoutedEventArgs e) => UpdateMovieRating(8);
        private void RateMovie7_Executed(object sender, RoutedEventArgs e) => UpdateMovieRating(7);
        private void RateMovie6_Executed(object sender, RoutedEventArgs e) => UpdateMovieRating(6);
        private void RateMovie5_Executed(object sender, RoutedEventArgs e) => UpdateMovieRating(5);
        private void RateMovie4_Executed(object sender, RoutedEventArgs e) => UpdateMovieRating(4);
        private void RateMovie3_Executed(object sender, RoutedEventArgs e) => UpdateMovieRating(3);
        private void RateMovie2_Executed(object sender, RoutedEventArgs e) => UpdateMovieRating(2);
        private void RateMovie1_Executed(object sender, RoutedEventArgs e) => UpdateMovieRating(1);
        private void ClearMovieRating_Executed(object sender, RoutedEventArgs e) => UpdateMovieRating(0);


        #endregion

        #region Refresh logic

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            RefreshList();
        }

        private void RefreshList()
        {
            try
            {
                // A new worker is made for each refresh, so genre and language reloads do not
                // depend on whether the movie worker is busy.
                var genreBW = new BackgroundWorker();
                List<HomeMedia_Main.Common_Files.DatabaseObjects.Genre> genres = null;
                List<Movie_Files.DatabaseObjects.Language> languages = null;
                genreBW.DoWork += (sender, e) => {
                    genres = movieDB.GetGenres(true);
                    // An entry with id -1 at index 0 stands for "all genres"; selecting index 0
                    // afterwards resets the filter to it.
                    genres.Insert(0, new HomeMedia_Main.Common_Files.DatabaseObjects.Genre(-1, HomeMedia_Main.language.Internationalization.All_Genres));

                    languages = movieDB.GetLanguages(true);
                    languages.Insert(0, new Movie_Files.DatabaseObjects.Language(-1, HomeMedia_Main.language.Internationalization.All_Languages));
                };
                // RunWorkerCompleted runs back on the UI thread when the worker was started from
                // it, so the combo boxes can be set here.
                genreBW.RunWorkerCompleted += (sender, e) => {
                    // On error the combo boxes keep their previous items and selection.
                    if (e.Error != null)
                    {
                        HomeMedia_Main.logging.ErrorLogger.Log("Movies_Tab.RefreshLists();An error occurred while trying to load the genres and languages", e.Error);
                        return;
                    }
                    genreBox.ItemsSource = genres;
                    genreBox.SelectedIndex = 0;

                    langCombo.ItemsSource = languages;
                    langCombo.SelectedIndex = 0;
                };
                genreBW.RunWorkerAsync();

                // If a movie load is still running, this refresh skips the movie list and reloads
                // only genres and languages.
                if (!bw.IsBusy)
                {
                    AllMovies.Clear();
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                HomeMedia_Main.logging.ErrorLogger.Log("Movies_Tab.RefreshLists();An error occurred while trying to refresh the list of movies, genre and languages", ex);
            }
        }

        #endregion

        private void MovieInfo_VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the info display is hidden, the list is enabled again and focus returns to it;
            // while it is shown the list grid stays disabled.
            if (e.NewValue is bool && !(bool)e.NewValue)
            {
                contentGrid.IsEnabled = true;
                ReselectMovieListOrItem();
            }
            else
                contentGrid.IsEnabled = false;
        }
        
        /// <summary>
        /// Gets and displays the next/previous movie to the current selected movie
        /// <para>If an index is equal to 'movieList.Items.Count' the 'first item' will be displayed</para>
        /// <para>If an index is equal to '-1' the 'last item' will be displayed</para>
        /// </summary>
        /// <param name="index"></param>
        private void ShowMovie(int index)
        {
            // Wraps around: -1 becomes the last index and Count becomes 0. With an empty list both
            // paths give an index outside the range, and the guard below leaves everything
            // unchanged.
            if (index < 0)
                index = movieList.Items.Count - 1;
            else if (index >= movieList.Items.Count)
                index = 0;

            if (0 <= index && index < movieList.Items.Count)
            {
                // Items are read from movieList, so the order and filtering of the list's current
                // view decide which movie is next or previous.
                CurrentMovie = movieList.Items[index] as Movie_Files.DatabaseObjects.Movie;
                infoDisplay.CurrentMovie = CurrentMovie;
            }
        }

        /// <summary>
        /// Shows info for a random movie
        /// </summary>
        private void ShowRandomMovieInfo()
        {
            // Next(Count) returns a value from 0 to Count - 1; with an empty list it returns 0,
            // and ShowMovie then does nothing.
            ShowMovie(random.Next(movieList.Items.Count));
        }

        /// <summary>
        /// Plays the current selected movie if there is a file to play
        /// </summary>
        private void PlayMovie()
        {
            // With the info display hidden, an overlay is shown while the movie starts, and the
            // callback hides it and refocuses the list.
            if (!infoDisplay.IsVisible)
            {
                playMovieBlock.Visibility = Visibility.Visible;
                infoDisplay.PlayMovie(CurrentMovie, (sender, e) => {
                    playMovieBlock.Visibility = Visibility.Hidden;
                    ReselectMovieListOrItem();
                });
            }
            else // Suppress trying to show messagebox again
                infoDisplay.PlayMovie(CurrentMovie, null);
        }

        /// <summary>
        /// Displays a YouTube trailer of the movie in a browser
        /// </summary>
        private void ShowTrailer()
        {
            // Uses the same pattern as PlayMovie, but with the YouTube overlay.
            if (!infoDisplay.IsVisible)
            {
                youTubeBlock.Visibility = Visibility.Visible;
                infoDisplay.ShowTrailer(CurrentMovie, (sender, e) => {
                    youTubeBlock.Visibility = Visibility.Hidden;
                    ReselectMovieListOrItem();
                });
            }
            else // Suppress trying to show messagebox again
                infoDisplay.ShowTrailer(CurrentMovie, null);
        }

        /// <summary>
        /// Updates the current movie rating
        /// </summary>
        /// <param name="newRating"></param>
        public void UpdateMovieRating(double newRating)
        {
            // With no current movie the rating is not changed and nothing is saved.
            if (CurrentMovie == null)
                return;

            var bw = new BackgroundWorker();
            bw.DoWork += (sender, e) => {
                // The rating is set on the movie object and then saved through the database by id.
                CurrentMovie.Rating = newRating;
                movieDB.SaveMovie(CurrentMovie.Id, rating: CurrentMovie.Rating);
            };
            bw.RunWorkerCompleted += (sender, e) => {
                // When the list is sorted by rating, the movie is removed and put back at the same
                // index so the collection raises change events and the view can place it according
                // to its new rating.
                if ("Rating".Equals(sortBox.SelectedValue))
                {
                    var movie = CurrentMovie;
                    var index = AllMovies.IndexOf(movie);
                    AllMovies.Remove(movie);
                    AllMovies.Insert(index, movie);
                    CurrentMovie = AllMovies[index];
                }
            };
            bw.RunWorkerAsync();
        }

        #region Logic
        /// <summary>
        /// Starts with an empty handler, so OnChanged can raise the event without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        public void OnChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void HandleKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                #region Escape and clear filter
                case Key.Back:
                case Key.Escape:
                    // Backspace and Escape are left to a text box that has focus; elsewhere they
                    // close the info display.
                    if (Keyboard.FocusedElement is TextBox)
                        break;

                    infoDisplay.CurrentMovie = null;
                    break;
                #endregion
                #region Logic for search and clearing search filter
                case Key.Enter:
                case Key.I:
                    if (Keyboard.FocusedElement is ListBoxItem)
                        infoDisplay.CurrentMovie = CurrentMovie;
                    else if (infoDisplay.IsVisible && e.Key == Key.I)
                        infoDisplay.CurrentMovie = null;
                    break;
                case Key.F:
                    // Runs only for Ctrl+F while the info display is closed; a held right Alt key
                    // excludes it, since on Windows AltGr also reports Ctrl as pressed.
                    if (infoDisplay.IsVisible || !Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || Keyboard.IsKeyDown(Key.RightAlt))
                        break;

                    filterExpander.IsExpanded = true;
                    // After a 100 ms delay the search box is focused and its text selected. The
                    // timer fires off the UI thread, so the focus change goes through the
                    // dispatcher.
                    var focusTimer = new System.Timers.Timer(100);
                    focusTimer.Elapsed += (s, a) => {
                        focusTimer.Stop();
                        Dispatcher.Invoke(new Action(() => {
                            Keyboard.Focus(searchBox);
                            searchBox.SelectAll();
                        }));
                    };
                    focusTimer.Start();
                    break;
                #endregion
                #region First/last movie
                case Key.Home:
                    // Home, End and the arrow keys act only while the info display is open, and
                    // they mark the event handled so the list underneath does not also react.
                    if (!infoDisplay.IsVisible)
                        break;
                    ShowMovie(0);
                    e.Handled = true;
                    break;
                case Key.End:
                    if (!infoDisplay.IsVisible)
                        break;
                    ShowMovie(movieList.Items.Count - 1);
                    e.Handled = true;
                    break;
                #endregion
                #region Movie info navigation
                // Up and Down scroll the info text, and Left and Right move to the previous or
                // next movie with wraparound.
                case Key.Down:
                    if (!infoDisplay.IsVisible)
                        break;
                    infoDisplay.ScrollInfo(false);
                    e.Handled = true;
                    break;
                case Key.Left:
                    if (!infoDisplay.IsVisible)
                        break;
                    ShowMovie(movieList.SelectedIndex - 1);
                    e.Handled = true;
                    break;
                case Key.Right:
                    if (!infoDisplay.IsVisible)
                        break;
                    ShowMovie(movieList.SelectedIndex + 1);
                    e.Handled = true;
                    break;
                case Key.Up:
                    if (!infoDisplay.IsVisible)
                        break;
                    infoDisplay.ScrollInfo(true);
                    e.Handled = true;
                    break;
                #endregion
                #region Watch/Ramdom movie
                case Key.P:
                    // Play and trailer need either a focused list item or the open info display,
                    // so that CurrentMovie is the movie the user is looking at.
                    if (!(Keyboard.FocusedElement is ListBoxItem) && !infoDisplay.IsVisible)
                        break;
                    PlayMovie();
                    break;
                case Key.R:
                    if (Keyboard.FocusedElement is TextBox)
                        break;
                    ShowRandomMovieInfo();
                    break;
                #endregion
                #region Trailer
                case Key.T:
                    if (!(Keyboard.FocusedElement is ListBoxItem) && !infoDisplay.IsVisible)
                        break;
                    ShowTrailer();
                    break;
                #endregion
                #region Mark watched
                case Key.W:
                    // Only Ctrl+W toggles the watched flag, under the same focus rule as play and
                    // trailer.
                    if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || Keyboard.IsKeyDown(Key.RightAlt) || (!(Keyboard.FocusedElement is ListBoxItem) && !infoDisplay.IsVisible))
                        break;
                    infoDisplay.MarkMovie(CurrentMovie, !CurrentMovie.Watched);
                    break;
                #endregion
                #region Refresh
                case Key.F5:
                    RefreshList();
                    break;
                    #endregion
            }
        }

        public void HandleMouseDown(MouseButtonEventArgs e)
        {
            // A click anywhere outside the open info display closes it and is consumed, so it does
            // not also select anything.
            if (infoDisplay.IsVisible && !infoDisplay.IsMouseOver)
            {
                infoDisplay.CurrentMovie = null;
                e.Handled = true;
            }
            else if (e.ChangedButton == MouseButton.Left && !infoDisplay.IsVisible)
            {
                var inputElement = e.MouseDevice.DirectlyOver;
                if (inputElement == null)
                    return;
                else if (inputElement is ScrollViewer || inputElement is ListView)
                {
                    movieList.Focus();
                    CurrentMovie = null;
                }
                else
                {
                    var listItem = inputElement.GetVisualParent<ListBoxItem>();
                    if (listItem == null)
                        return;

                    if (_clickTimer == null)
                    {
                        // Created once and reused. Every click on an item restarts the 300 ms
                        // timer, so the info opens 300 ms after a single click on it; a double
                        // click plays the movie instead.
                        _clickTimer = new System.Timers.Timer(300);
                        _clickTimer.Elapsed += (s, a) => {
                            _clickTimer.Stop();
                            if (_clickCounter == 1)
                                Application.Current.Dispatcher.Invoke(new Action(() => {
                                    infoDisplay.CurrentMovie = CurrentMovie;
                                }));
                            _clickCounter = 0;
                        };
                    }

                    // A click on a different item resets the count to 1, so clicks on two
                    // different items within 300 ms still open the second item's info.
                    _clickTimer.Stop();
                    if (_lastClickedItem == listItem)
                        _clickCounter++;
                    else
                        _clickCounter = 1;
                    _lastClickedItem = listItem;
                    _clickTimer.Start();
                }
            }
            else if (Keyboard.FocusedElement == null)
                Application.Current.MainWindow.Focus();
        }

        public void HandleMouseUp(MouseButtonEventArgs e)
        {
            var inputElement = e.MouseDevice.DirectlyOver;
            if (inputElement != null)
            {
                var listItem = inputElement.GetVisualParent<ListBoxItem>();
                // This runs for any mouse button, so an item under a right click becomes
                // CurrentMovie before the menu's commands act on it.
                if (listItem != null && /* Context menu */ listItem.DataContext != CurrentMovie)
                {
                    // The item is scrolled fully into view before it becomes CurrentMovie.
                    movieList.ScrollIntoView(listItem.DataContext);
                    CurrentMovie = listItem.DataContext as Movie_Files.DatabaseObjects.Movie;
                }
            }
        }

        public void HandleMouseDoubleClick(MouseButtonEventArgs e)
        {
            // Only a left double click on a list item plays; the single-click timer in
            // HandleMouseDown still sees a count of 2 and does not open the info.
            if (e.ChangedButton != MouseButton.Left)
                return;

            var inputElement = e.MouseDevice.DirectlyOver;
            if (inputElement != null)
            {
                var listItem = inputElement.GetVisualParent<ListBoxItem>();
                if (listItem != null)
                    PlayMovie();
            }
        }

        private void ReselectMovieListOrItem()
        {
            if (CurrentMovie != null)
            {
                // ContainerFromItem returns null when the item has no generated container, for
                // example when it has been virtualized out of view; the list itself gets focus
                // then.
                if (movieList.ItemContainerGenerator.ContainerFromItem(CurrentMovie) is ListBoxItem listItem)
                    listItem.Focus();
                else
                    movieList.Focus();
            }
            else
                movieList.Focus();
        }
        #endregion
    }
}
