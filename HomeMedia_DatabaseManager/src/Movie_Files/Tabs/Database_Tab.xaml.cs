/*
 * Provides the WPF tab for editing the movie database: a list of all movies, the genres and
 * languages, and a form for one movie with its files, directors, actors, cover and backdrop.
 * Update loads everything on a BackgroundWorker. Saving, deleting, file removal, genre management
 * and file drops also run workers, which push changes to bound collections back through
 * Dispatcher.Invoke. The form edits a copy of the selected movie, and a save writes the edited
 * fields back into the listed instance. Genre counts are adjusted by hand, and a genre whose count
 * reaches zero is dropped. IsEnabled is off while a worker runs.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using HomeMedia_Main;
using HomeMedia_Main.Common_Files;
using HomeMedia_Main.Common_Files.DatabaseObjects;
using HomeMedia_Main.Movie_Files;
using HomeMedia_Main.Movie_Files.DatabaseObjects;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.wpf;
using HomeMedia_DatabaseManager.Common_Files;
using HomeMedia_DatabaseManager.Dialogs;
using HomeMedia_DatabaseManager.Movie_Files.Grabber;
using Microsoft.Win32;
using File = HomeMedia_Main.Movie_Files.DatabaseObjects.File;
using Person = HomeMedia_Main.Movie_Files.DatabaseObjects.Person;

#endregion

namespace HomeMedia_DatabaseManager.Movie_Files.Tabs {
    public partial class Database_Tab : INotifyPropertyChanged {
        #region Properties

        /// <summary>
        /// Created once in the constructor and used by every worker below; Reconnect disconnects
        /// it, and the Update worker connects it again whenever IsConnected reports false.
        /// </summary>
        public MovieDatabase MovieDatabase { get; private set; }

        // All movies
        private SortedObservableCollection < Movie > _allMovies;
        /// <summary>
        /// Replaced only in the constructor; later loads clear and refill this same collection, so
        /// bindings to it stay attached and the change notice matters only once.
        /// </summary>
        public SortedObservableCollection < Movie > AllMovies {
            get { return _allMovies; }
            private set {
                _allMovies = value;
                OnChanged("AllMovies");
            }
        }

        // All genres
        private SortedObservableCollection < Genre > _allGenres;
        /// <summary>
        /// Null until the first Update worker has run. Each Genre carries a Count of its movies,
        /// which the save, delete and removal paths adjust themselves instead of reloading from the
        /// database.
        /// </summary>
        public SortedObservableCollection < Genre > AllGenres {
            get { return _allGenres; }
            private set {
                _allGenres = value;
                OnChanged("AllGenres");
            }
        }

        // All languages
        private ObservableCollection < Language > _allLanguages;
        /// <summary>
        /// Null until the first Update worker has run; the worker replaces it on every load.
        /// </summary>
        public ObservableCollection < Language > AllLanguages {
            get { return _allLanguages; }
            private set {
                _allLanguages = value;
                OnChanged("AllLanguages");
            }
        }

        // Current movie
        private Movie _currentMovie;
        /// <summary>
        /// The instance held in AllMovies, or a fresh Movie, while _currentMovie is the copy bound
        /// to the form; edits stay on the copy until a save writes them back into this instance.
        /// </summary>
        private Movie _actualCurrentMovie;
        /// <summary>
        /// Setting null still yields a blank Movie, so the form never binds to null. The file,
        /// director and actor lists are rebuilt as new collections from the copy, so adding or
        /// removing entries changes only these collections; a list that is null on the copy leaves
        /// the previous collection in place.
        /// </summary>
        public Movie CurrentMovie {
            get { return _currentMovie; }
            set {
                _actualCurrentMovie = value;
                if (_actualCurrentMovie == null) _actualCurrentMovie = new Movie();
                _currentMovie = _actualCurrentMovie.Copy();
                OnChanged("CurrentMovie");
                // If Copy returns null, the three lists keep their previous contents.
                if (_currentMovie == null) return;
                if (_currentMovie.Files != null)
                    CurrentFiles = new ObservableCollection < File >(_currentMovie.Files);
                if (_currentMovie.Director != null)
                    CurrentDirectorList = new ObservableCollection < Person >(_currentMovie.Director);
                if (_currentMovie.Actors != null)
                    CurrentActorList = new ObservableCollection < Person >(_currentMovie.Actors);
            }
        }

        // Paths of current movie
        private ObservableCollection < File > _currentFiles;

        /// <summary>
        /// Edited by the file buttons and drag-and-drop, and passed as a snapshot to SaveMovie as
        /// the movie's file list. It can be null until a movie with a file list is selected, hence
        /// the null checks in the drop code.
        /// </summary>
        public ObservableCollection < File > CurrentFiles {
            get { return _currentFiles; }
            set {
                _currentFiles = value;
                OnChanged("CurrentFiles");
            }
        }

        // Director of current movie
        private ObservableCollection < Person > _currentDirectorList;

        /// <summary>
        /// Rebuilt from the selected movie, or replaced by the grabbed directors; passed as a
        /// snapshot to SaveMovie.
        /// </summary>
        public ObservableCollection < Person > CurrentDirectorList {
            get { return _currentDirectorList; }
            set {
                _currentDirectorList = value;
                OnChanged("CurrentDirectorList");
            }
        }

        // Actors of current movie
        private ObservableCollection < Person > _currentActorList;

        /// <summary>
        /// Rebuilt from the selected movie, or replaced by the grabbed cast; passed as a snapshot
        /// to SaveMovie.
        /// </summary>
        public ObservableCollection < Person > CurrentActorList {
            get { return _currentActorList; }
            set {
                _currentActorList = value;
                OnChanged("CurrentActorList");
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public Database_Tab() {
            try {
                InitializeComponent();

                MovieDatabase = new MovieDatabase();
                AllMovies = new SortedObservableCollection < Movie >();
                // The XAML bindings resolve against this control's own properties; the movie list
                // stays empty until Update is called.
                DataContext = this;
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab() (Movie)", ex);
            }
        }

        #endregion

        #region Events

        #region Key events

        /// <summary>
        /// Ctrl+N opens a blank form and Ctrl+S saves. Right Alt is excluded because Windows
        /// reports AltGr as Ctrl plus Alt, so AltGr+N or AltGr+S typed as text would otherwise fire
        /// the shortcuts.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e) {
            try {
                // Local keystrokes
                if((Keyboard.Modifiers & ModifierKeys.Control) > 0 &&
                   !Keyboard.IsKeyDown(Key.RightAlt)) {
                    switch(e.Key) {
                        case Key.N:
                            NewMovieButton_Click(sender, e);
                            e.Handled = true;
                            break;
                        case Key.S:
                            SaveMovieButton_Click(sender, e);
                            e.Handled = true;
                            break;
                    }
                }
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.UserControl_KeyDown(s,e)", ex);
            }
        }

        #endregion

        /// <summary>
        /// Clears the form first so that no half-edited movie is left on screen, then disconnects
        /// and calls Update, whose worker connects again.
        /// </summary>
        public void Reconnect() {
            try {
                // Reset GUI
                NewMovieButton_Click(this, null);

                // Reconnect
                MovieDatabase.Disconnect();
                Update();
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.Reconnect() (Movie)", ex);
                IsEnabled = true;
            }
        }

        /// <summary>
        /// The tab is disabled and AllMovies emptied on the UI thread before the worker starts;
        /// UpdateList_Completed re-enables the tab whether or not the load succeeded.
        /// </summary>
        public void Update() {
            try {
                var backWorker = new BackgroundWorker();
                backWorker.DoWork += Do_UpdateList;
                backWorker.RunWorkerCompleted += UpdateList_Completed;

                IsEnabled = false;
                // Clearing here, before the worker refills the same collection, keeps the old
                // entries from mixing with the newly loaded ones.
                AllMovies.Clear();
                // Add new
                backWorker.RunWorkerAsync();
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.Update() (Movie)", ex);
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs on the worker thread: it connects if needed, replaces the genre and language
        /// collections and refills AllMovies in place. An exception is only logged, so the
        /// completion handler still runs and re-enables the tab.
        /// </summary>
        private void Do_UpdateList(object sender, DoWorkEventArgs e) {
            try {
                if (!MovieDatabase.IsConnected) {
                    MovieDatabase.Connect();
                }

                AllGenres = new SortedObservableCollection < Genre >(MovieDatabase.GetGenres(false));
                AllLanguages = new ObservableCollection < Language >(MovieDatabase.GetLanguages(false));
                MovieDatabase.GetMoviesFilling(AllMovies);
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.bw_DoUpdate(s,e) (Movie)", ex);
            }
        }

        /// <summary>
        /// Called when the database update was completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateList_Completed(object sender, RunWorkerCompletedEventArgs e) {
            try {
                // Set default language if needed (i.e. set previous default language, that is now deleted)
                if (HomeMedia_Main.Properties.Settings.Default.DEFAULT_LANGUAGE_ID <= 0) {
                    HomeMedia_Main.Properties.Settings.Default.DEFAULT_LANGUAGE_ID = MovieDatabase.GetDefaultLanguageId();
                    HomeMedia_Main.Properties.Settings.Default.Save();
                }

                // After a load the form always starts from a blank movie.
                NewMovieButton_Click(this, null);
                IsEnabled = true;
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.backWorker_UpdateCompleted(s,e)", ex);
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Removes one file from a listed movie and, if the movie is then left without files,
        /// removes the movie from the list and decrements its genre's count. An ID of -1 for either
        /// argument means nothing is removed. The tab stays disabled until the worker completes.
        /// </summary>
        public void RemoveMoviePath(int movieId, int fileId) {
            try {
                if (movieId == -1 || fileId == -1) {
                    return;
                }

                var backWorker = new BackgroundWorker();
                backWorker.DoWork += delegate(object sender, DoWorkEventArgs e) {
                    try {
                        // A probe Movie carrying only the Id is looked up with IndexOf, so the
                        // match depends on how Movie defines equality.
                        var movie = new Movie {
                                              Id = movieId
                                              };
                        // Get index
                        int index = AllMovies.IndexOf(movie);
                        if (index >= 0 && index < AllMovies.Count) {
                            movie = AllMovies[index];
                            // Look for the file
                            foreach (File file in movie.Files) {
                                // Delete from GUI
                                if (file.Id == fileId) {
                                    // Removing inside the foreach works only because the loop
                                    // breaks right after; carrying on would enumerate a changed
                                    // collection.
                                    movie.Files.Remove(file);
                                    // CurrentFiles is bound to the form, so its entry is removed
                                    // on the UI thread, and only when the form is showing this
                                    // movie.
                                    Dispatcher.Invoke(
                                              (Action) delegate {
                                                  // Update current movie if necessary
                                                  if (CurrentMovie != null && CurrentMovie.Id == movieId) {
                                                      CurrentFiles.Remove(file);
                                                  }
                                              });
                                    break;
                                }
                            }

                            // Check if movie still has files
                            if (movie.Files.Count > 0) {
                                return;
                            }

                            // Get index of genre
                            int genreIndex = -1;
                            foreach (Genre genre in AllGenres) {
                                genreIndex++;

                                if (genre.Id == movie.GenreId) {
                                    break;
                                }
                            }

                            // Decrease genre count, when the loop found the movie's genre
                            bool genreFound = genreIndex >= 0 && genreIndex < AllGenres.Count && AllGenres[genreIndex].Id == movie.GenreId;
                            if (genreFound) {
                                AllGenres[genreIndex].Count--;
                            }

                            // Both collections are bound, so the genre and the movie are removed
                            // on the UI thread; the genre goes once no movies count against it.
                            Dispatcher.Invoke(
                                (Action) delegate {
                                    // Remove genre if necessary
                                    if (genreFound && AllGenres[genreIndex].Count <= 0) {
                                        AllGenres.RemoveAt(genreIndex);
                                    }

                                    // Remove movie from list
                                    AllMovies.Remove(movie);
                                });
                        }
                    }
                    catch(Exception ex) {
                        ErrorLogger.Log("Database_Tab.RemoveMoviePath.DoWorkEventHandler(s,e)", ex);
                    }
                };
                // Re-enables the tab whether the worker succeeded or only logged an error.
                backWorker.RunWorkerCompleted += delegate
                                                 { IsEnabled = true; };
                backWorker.RunWorkerAsync();
                IsEnabled = false;
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.RemoveMoviePath(e)", ex);
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Any non-digit character in the input sets Handled, which stops the whole input from
        /// reaching the box; "12a" arriving as one input is rejected entirely.
        /// </summary>
        private void DigitTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            try {
                e.Handled = false;
                foreach(char character in e.Text.ToCharArray()) {
                    e.Handled |= !char.IsDigit(character);
                }
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.DigitTextBox_PreviewTextInput(s,e)", ex);
            }
        }

        /// <summary>
        /// Accepts digits and one decimal separator, and rejects input that would make the value
        /// greater than 10. The resulting text is predicted by removing the current selection and
        /// appending the input at the end.
        /// </summary>
        private void DoubleTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            try {
                e.Handled = false;
                var tb = e.OriginalSource as TextBox;
                if (tb == null) return;

                // IndexOf finds the first occurrence of the selected text, and that is where the
                // selection is removed; an empty selection gives index 0 and removes nothing.
                var index = tb.Text.IndexOf(tb.SelectedText);
                var text = tb.Text;
                if (index >= 0) text = text.Remove(index, tb.SelectedText.Length);

                // Both the current culture's currency decimal separator and "." count as
                // separators; a separator is refused when the remaining text already contains that
                // same character.
                if (e.Text == NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator ||
                    e.Text == ".") {
                    e.Handled = text.Contains(e.Text);
                }
                else {
                    foreach(char character in e.Text.ToCharArray()) {
                        e.Handled |= !char.IsDigit(character);
                    }
                }

                if (!e.Handled) {
                    text = text + e.Text;

                    double num;
                    // Example: text "9" and input "5" give "95", which is over 10 and rejected;
                    // "1" and "0" give "10", which is not greater than 10 and is accepted. Text
                    // that does not parse is let through.
                    e.Handled = double.TryParse(text, out num) && num > 10;
                }
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.DoubleTextBox_PreviewTextInput(s,e)", ex);
            }
        }

        private void MovieList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                var listBox = sender as ListBox;
                if (listBox == null) return;

                // Keeps the selected movie visible, for example after a save inserts it at the top
                // or a delete moves to a neighbour.
                listBox.ScrollIntoView(listBox.SelectedItem);
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.MovieList_SelectionChanged(s,e)", ex);
            }
        }

        private void NewMovieButton_Click(object sender, RoutedEventArgs e) {
            try {
                // Also used with null event args after loading, reconnecting, deleting the last
                // movie and finishing a genre deletion, to show an empty form.
                CurrentMovie = new Movie();
                // Preselects the first genre, so a new movie passes the genre check in
                // SaveMovieButton_Click without the user choosing one.
                genreCombo.SelectedIndex = 0;
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.NewMovieButton_Click(s,e)", ex);
            }
        }

        /// <summary>
        /// Fills the form from a parsed file path. The parsed title and the single file become a
        /// new unsaved movie with ID -1, the type follows the file size, and grab starts an online
        /// lookup for that title at once.
        /// </summary>
        public void UpdateMovieForm(FileModeMoviePath m, bool grab) {
            try {
                if (m == null) return;

                CurrentMovie = new Movie(-1, m.ParsedMovieTitle, // Title
                                         new List < File > { new File(-1, m.Path) }, null, null); //Path

                try {
                    // The byte length is divided down to gigabytes, for example 3,221,225,472
                    // bytes give 3.0. Below SD_MINIMUM the type is ld, at or above SD_MAXIMUM it
                    // is hd, and in between sd; a file that cannot be read also falls back to sd.
                    double size = new FileInfo(m.Path).Length / 1024f / 1024f / 1024f;
                    if (size < HomeMedia_Main.Properties.Settings.Default.SD_MINIMUM) {
                        CurrentMovie.Type = "ld";
                    }
                    else if (size >= HomeMedia_Main.Properties.Settings.Default.SD_MAXIMUM) {
                        CurrentMovie.Type = "hd";
                    }
                    else {
                        CurrentMovie.Type = "sd";
                    }
                }
                catch {
                    CurrentMovie.Type = "sd";
                }

                genreCombo.SelectedIndex = 0;

                if (grab)
                    FindMovieButton_Click(this, null);
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.UpdateMovieForm(m,g)", ex);
            }
        }

        /// <summary>
        /// Find MovieProperty
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FindMovieButton_Click(object sender, RoutedEventArgs e) {
            try {
                // Pushes text still pending in the focused box into the bound movie, so a title
                // typed just before the click is the one searched.
                UpdateSource();

                if (string.IsNullOrEmpty(CurrentMovie.Title)) {
                    WPFMessageBox.Show(Application.Current.MainWindow,
                                Internationalization.Error_Empty_Title_Msg,
                                Internationalization.Error_Empty_Title,
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                    return;
                }

                // The tab stays disabled during the lookup; the finally block re-enables it and
                // focuses the title box on every exit, including the early returns below.
                IsEnabled = false;
                var grabbingDia = new MovieGrabberDialog();
                grabbingDia.Owner = Application.Current.MainWindow;
                grabbingDia.ShowGrabbingDialog(CurrentMovie.Title);
                // A null ChosenMovie ends without a message; a chosen result with IsSet false
                // reports that nothing was found.
                if (grabbingDia.ChosenMovie != null) {
                    if (!grabbingDia.ChosenMovie.IsSet) {
                        WPFMessageBox.Show(Application.Current.MainWindow,
                                    Internationalization.Info_Nothing_Found + ".",
                                    Internationalization.Info_Nothing_Found,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                        return;
                    }
                    var chosenMovie = grabbingDia.ChosenMovie;

                    // Set movie
                    CurrentMovie.Title = chosenMovie.Title;
                    CurrentMovie.Tagline = chosenMovie.Tagline;
                    CurrentMovie.Plot = chosenMovie.Plot;
                    CurrentMovie.Year = chosenMovie.Year;
                    CurrentMovie.Runtime = chosenMovie.Runtime;
                    CurrentMovie.Rating = chosenMovie.Rating;
                    CurrentMovie.Certification = chosenMovie.Certification;

                    // Directors
                    CurrentDirectorList = new ObservableCollection < Person >();
                    if (chosenMovie.Director != null) {
                        foreach (PersonResult director in chosenMovie.Director) {
                            if (string.IsNullOrWhiteSpace(director.Name)) continue;

                            if (IndexOfName(CurrentDirectorList, director.Name) == -1)
                                CurrentDirectorList.Add(new Person(-1, director.Name));
                        }
                    }

                    // Actors
                    CurrentActorList = new ObservableCollection < Person >();
                    if (chosenMovie.Cast != null) {
                        foreach (PersonResult actor in chosenMovie.Cast) {
                            if (string.IsNullOrWhiteSpace(actor.Name)) continue;

                            if (IndexOfName(CurrentActorList, actor.Name) == -1)
                                CurrentActorList.Add(new Person(-1, actor.Name));
                        }
                    }

                    // Adding genres
                    bool genreFound = false;
                    if (chosenMovie.Genres != null) {
                        // Look for that genre in GUI
                        for (int u = 0; u < chosenMovie.Genres.Count; u++) {
                            int indexOf = -1;
                            if ((indexOf =
                                 AllGenres.IndexOf(new Genre(-1, chosenMovie.Genres[u]))) != -1) {
                                CurrentMovie.GenreId = AllGenres[indexOf].Id;
                                genreFound = true;
                                break;
                            }
                        }

                        if (!genreFound) {
                            // Genre not in db
                            // Add only first genre
                            for (var i = 0; i < chosenMovie.Genres.Count; i++) {
                                if (!string.IsNullOrWhiteSpace(chosenMovie.Genres[i])) {
                                    var genre = new Genre(-1, chosenMovie.Genres[i]);
                                    // The Genre returned by AddGenre replaces the probe, so the
                                    // movie gets the stored ID; it is inserted at the top of
                                    // AllGenres.
                                    genre = MovieDatabase.AddGenre(genre);
                                    AllGenres.Insert(0, genre);
                                    CurrentMovie.GenreId = genre.Id;
                                    break;
                                }
                            }
                        }
                    }

                    // Cover and backdrop paths stay on the copy and reach the database only as
                    // separate SaveMovie arguments.
                    CurrentMovie.CoverPath = chosenMovie.CoverPath;
                    CurrentMovie.BackdropPath = chosenMovie.BackdropPath;

                    // Save
                    if (Properties.Settings.Default.MOVIE_AUTOSAVE) {
                        // With autosave on, the filled form goes through the same validation and
                        // worker as the save button.
                        SaveMovieButton_Click(sender, e);
                    }
                }
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.FindMovieButton_Click(s,e)", ex);
            }
            finally {
                IsEnabled = true;
                titleBox.Focus();
            }
        }

        /// <summary>
        /// Requires a title and a genre selection, then saves on a worker and replaces the listed
        /// movie with the one the database returns.
        /// </summary>
        private void SaveMovieButton_Click(object sender, RoutedEventArgs e) {
            try {
                UpdateSource();

                //Check validity
                if (string.IsNullOrEmpty(CurrentMovie.Title)) {
                    WPFMessageBox.Show(Application.Current.MainWindow,
                                Internationalization.Error_Empty_Title_Msg,
                                Internationalization.Error_Empty_Title,
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                    return;
                }
                if (genreCombo.SelectedIndex == -1) {
                    WPFMessageBox.Show(Application.Current.MainWindow,
                                Internationalization.Error_Empty_Genre_Msg,
                                Internationalization.Error_Empty_Genre,
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                    return;
                }

                var backWorker = new BackgroundWorker();
                backWorker.DoWork += delegate(object s, DoWorkEventArgs args) {
                    try {
                        // Update genre count
                        if (_actualCurrentMovie.GenreId != CurrentMovie.GenreId) {
                            Genre newGenre = null, currentGenre;
                            int oldIndex = -1;
                            for (int i = 0; i < AllGenres.Count; i++) {
                                currentGenre = AllGenres[i];
                                // Increase new count
                                if (currentGenre.Id == CurrentMovie.GenreId) {
                                    newGenre = currentGenre;
                                }
                                // Decrease old count
                                else if (currentGenre.Id == _actualCurrentMovie.GenreId) {
                                    oldIndex = i;
                                }

                                if (oldIndex != -1 && newGenre != null) break;
                            }

                            if (newGenre != null) {
                                newGenre.Count++;
                                
                                // The old genre is decremented only when the new genre was found
                                // in the list; otherwise neither count changes.
                                if (0 <= oldIndex && oldIndex < AllGenres.Count) {
                                    AllGenres[oldIndex].Count--;
                                    
                                    Dispatcher.Invoke(
                                        (Action) delegate {
                                            // Remove genre if necessary
                                            if (AllGenres[oldIndex].Count <= 0) {
                                                AllGenres.RemoveAt(oldIndex);
                                            }
                                        });
                                }
                            }
                        }

                        // Prevent null reference, update cached movie
                        _actualCurrentMovie.Certification = CurrentMovie.Certification;
                        _actualCurrentMovie.GenreId = CurrentMovie.GenreId;
                        _actualCurrentMovie.LangId = CurrentMovie.LangId;
                        _actualCurrentMovie.Plot = CurrentMovie.Plot;
                        _actualCurrentMovie.Rating = CurrentMovie.Rating;
                        _actualCurrentMovie.Runtime = CurrentMovie.Runtime;
                        _actualCurrentMovie.Tagline = CurrentMovie.Tagline;
                        _actualCurrentMovie.Title = CurrentMovie.Title;
                        _actualCurrentMovie.Type = CurrentMovie.Type;
                        _actualCurrentMovie.Watched = CurrentMovie.Watched;
                        _actualCurrentMovie.Year = CurrentMovie.Year;

                        // Only the scalar fields above are written back to the cached movie;
                        // files, people, cover and backdrop are passed separately. The lists are
                        // copied so that SaveMovie gets a fixed snapshot, and Result stays null if
                        // saving throws.
                        args.Result = MovieDatabase.SaveMovie(_actualCurrentMovie,
                                                new List < File >(CurrentFiles),
                                                new List < Person >(CurrentDirectorList),
                                                new List < Person >(CurrentActorList),
                                                CurrentMovie.CoverPath,
                                                CurrentMovie.BackdropPath);
                    }
                    catch(Exception ex) {
                        ErrorLogger.Log("Database_Tab.SaveMovieButton_Click.DoWorkEventHandler(s,e)", ex);
                    }
                };
                backWorker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args) {
                    try {
                        // A failed save (logged by the worker) leaves the list and the form as they
                        // are.
                        if (args.Result == null) {
                            WPFMessageBox.Show(Application.Current.MainWindow,
                                        Internationalization.Error_Occurred + ".",
                                        Internationalization.Error_Occurred,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);
                            IsEnabled = true;
                            return;
                        }
                        //Update list with movie from DB
                        AllMovies.Remove(CurrentMovie);
                        // The saved movie goes to the top of the list, and assigning it to
                        // CurrentMovie gives the form a fresh copy, so further edits start from
                        // the stored state.
                        AllMovies.Insert(0, (Movie) args.Result);
                        //Set current movie to new movie from DB
                        CurrentMovie = (Movie) args.Result;

                        IsEnabled = true;
                    }
                    catch(Exception ex) {
                        ErrorLogger.Log("Database_Tab.SaveMovieButton_Click.RunWorkerCompletedEventHandler(s,e)", ex);
                        IsEnabled = true;
                    }
                };
                backWorker.RunWorkerAsync();
                IsEnabled = false;
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.SaveMovieButton_Click(s,e)", ex);
                IsEnabled = true;
            }
        }

        private void DeleteMovieButton_Click(object sender, RoutedEventArgs e) {
            try {
                // Only movies already stored, meaning an ID other than -1, can be deleted, and
                // only after the user confirms.
                if (CurrentMovie.Id != -1 &&
                    WPFMessageBox.Show(Application.Current.MainWindow,
                                Internationalization.Warning_Delete_Item_Msg,
                                Internationalization.Warning_Delete_Item,
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Warning) == MessageBoxResult.Yes) {
                    //Prepare background worker
                    var nextIndex = AllMovies.IndexOf(CurrentMovie);
                    // nextIndex chooses the movie to show afterwards: the one that moves into the
                    // deleted slot, or the previous one when the last entry is deleted. Example:
                    // with 5 movies, deleting index 2 keeps 2, deleting index 4 gives 3, and
                    // deleting the only movie gives -1, which leads to a blank form.
                    if (nextIndex >= (AllMovies.Count - 1)) nextIndex--;

                    var backWorker = new BackgroundWorker();
                    backWorker.DoWork += delegate(object s, DoWorkEventArgs args) {
                        try {
                            MovieDatabase.DeleteMovie(CurrentMovie);
                            // Result is set right after the database delete, so an error while
                            // adjusting the genre afterwards still lets the movie leave the list.
                            args.Result = true;

                            // Get index of genre and decrease genre count in gui
                            int index = -1;
                            foreach (Genre genre in AllGenres) {
                                index++;
                                if (genre.Id == CurrentMovie.GenreId) {
                                    break;
                                }
                            }
                            // A genre that is not listed leaves the index on the last genre.
                            if (0 <= index && index < AllGenres.Count && AllGenres[index].Id == CurrentMovie.GenreId) {
                                AllGenres[index].Count--;

                                Dispatcher.Invoke(
                                    (Action) delegate {
                                        // Remove genre if necessary
                                        if (AllGenres[index].Count <= 0) {
                                            AllGenres.RemoveAt(index);
                                        }
                                    });
                            }
                        }
                        catch(Exception ex) {
                            ErrorLogger.Log("Database_Tab.DeleteMovieButton_Click.DoWorkEventHandler(s,e)", ex);
                        }
                    };
                    backWorker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args) {
                        try {
                            // A failed delete (logged by the worker) keeps the movie in the list.
                            if (args.Result == null) {
                                IsEnabled = true;
                                return;
                            }
                            // Remove movie from list
                            AllMovies.Remove(CurrentMovie);
                            //Set current movie to a movie from the list
                            if (0 <= nextIndex && nextIndex < AllMovies.Count) {
                                CurrentMovie = AllMovies[nextIndex];
                            }
                            else {
                                NewMovieButton_Click(sender, e);
                            }

                            IsEnabled = true;
                        }
                        catch(Exception ex) {
                            ErrorLogger.Log("Database_Tab.DeleteMovieButton_Click.RunWorkerCompletedEventHandler(s,e)", ex);
                            IsEnabled = true;
                        }
                    };
                    backWorker.RunWorkerAsync();
                    IsEnabled = false;
                }
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.DeleteMovieButton_Click(s,e)", ex);
                IsEnabled = true;
            }
        }

        private void movieList_KeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.Delete) {
                // The Delete key goes through the same confirmation as the button; focus is then
                // returned to the list, since the message box takes it.
                DeleteMovieButton_Click(sender, null);

                var lb = sender as ListBox;
                if (lb != null) {
                    lb.Focus();
                }
            }
        }

        private void TypeBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (CurrentMovie == null) return;

            var typeBox = sender as ComboBox;
            if (typeBox == null) return;

            var cbi = typeBox.SelectedItem as ComboBoxItem;
            if (cbi == null) return;
            // The selected ComboBoxItem's Name becomes the movie type, so the item names act as
            // the type codes; the codes this class assigns are ld, sd and hd.
            CurrentMovie.Type = cbi.Name;
        }

        private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e) {
            // Don't accept duplicates of names and accept only non-empty strings

            var dataGrid = sender as DataGrid;
            if (dataGrid == null) return;

            // An explicit cancel reverts the whole row.
            if (e.EditAction == DataGridEditAction.Cancel) {
                CancelDataGridRowEdit(dataGrid);
                return;
            }

            // Check if empty
            var tb = e.EditingElement as TextBox;
            if (tb == null) return;
            // A blank name reverts the row instead of leaving an empty entry.
            if (string.IsNullOrWhiteSpace(tb.Text)) {
                CancelDataGridRowEdit(dataGrid);
                return;
            }

            // Check if duplicate
            int index = IndexOfName(dataGrid.ItemsSource as ObservableCollection < Person >, tb.Text); 
            // A duplicate is a matching name on a row other than the one being edited; the edited
            // row is excluded by comparing its item with the TextBox's DataContext.
            if (index >= 0 && index < dataGrid.Items.Count &&
                tb.DataContext != dataGrid.Items[index]) {
                // If the current cell has already moved to another row, the edit is reverted
                // without a message; otherwise the user is told, the text is selected, and
                // e.Cancel keeps the cell in edit mode for correction.
                if (dataGrid.CurrentCell.Item != e.Row.Item)
                {
                    CancelDataGridRowEdit(dataGrid);
                    return;
                }

                WPFMessageBox.Show(Application.Current.MainWindow,
                            Internationalization.Info_Name_In_List + ".",
                            Internationalization.Info_Name_In_List,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                tb.SelectAll();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// CancelEdit can raise CellEditEnding again, which calls back into this method;
        /// _isEditCanceled makes that nested call do nothing.
        /// </summary>
        private void CancelDataGridRowEdit(DataGrid dataGrid) {
            if (dataGrid == null) return;

            if (!_isEditCanceled) {
                _isEditCanceled = true;
                dataGrid.CancelEdit(DataGridEditingUnit.Row);
                _isEditCanceled = false;
            }
        }

        /// <summary>
        /// Returns the position of the first person that Person.Equals reports equal to the name,
        /// or -1; the comparison rule itself belongs to Person.
        /// </summary>
        private int IndexOfName(ObservableCollection<Person> persons, string name) {
            int index = 0;
            foreach (Person person in persons) {
                if (person.Equals(name)) return index;
                index++;
            }
            return -1;
        }

        #endregion
        
        #region Manager related

        /// <summary>
        /// Holds the dialog from ManageGenreButton_Click until StartGenreDeleting has read its
        /// AvailableGenres.
        /// </summary>
        private ManageGenreDialog _mgGenre;
        /// <summary>
        /// True only while CancelDataGridRowEdit is cancelling a row.
        /// </summary>
        private bool _isEditCanceled;

        /// <summary>
        /// Progress window for the genre deletion; set to null once the deletion completes.
        /// </summary>
        private ProgressDialog _deleteGenreProgress;
        /// <summary>
        /// True while the deletion worker should go on; closing the progress window sets it to
        /// false, and the worker checks it before each genre and each movie.
        /// </summary>
        private bool _isGenreDeleting;

        private void ManageGenreButton_Click(object sender, RoutedEventArgs e) {
            try {
                // The dialog gets a separate collection holding the same Genre objects, so adding
                // or removing entries there leaves AllGenres unchanged until StartGenreDeleting
                // applies the result.
                var genres = new SortedObservableCollection < Genre >();
                foreach (Genre genre in AllGenres) genres.Add(genre);

                _mgGenre = new ManageGenreDialog(genres);
                _mgGenre.Owner = Application.Current.MainWindow;
                if (_mgGenre.ShowDialog() == true) {
                    _deleteGenreProgress = new ProgressDialog();
                    _deleteGenreProgress.ProgressTitle = Internationalization.Manage_Genres;
                    _deleteGenreProgress.Owner = Application.Current.MainWindow;
                    _deleteGenreProgress.Closed += DeletingGenre_Closed;
                    // The worker is started before ShowDialog, which then blocks until the window
                    // is closed by the user or by GenreDeletion_Completed.
                    StartGenreDeleting();
                    _deleteGenreProgress.ShowDialog();
                }
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.ManageGenreButton_Click(s,e) MOVIE", ex);
            }
        }

        /// <summary>
        /// Compares AllGenres with the dialog's list. Genres in both are kept, genres only in the
        /// dialog are added to the database and to the list, and genres only in AllGenres are
        /// deleted together with their movies.
        /// </summary>
        private void StartGenreDeleting() {
            try {
                // Get deleted genres
                List<Genre> deletedGenres = new List<Genre>(AllGenres);
                for (int i = 0; i < deletedGenres.Count; i++) {
                    Genre genre = deletedGenres[i];
                    // If in available genres, remove from delete, add for every one
                    if (_mgGenre.AvailableGenres.Contains(genre)) {
                        deletedGenres.Remove(genre);
                        _mgGenre.AvailableGenres.Remove(genre);
                        i--;
                    }
                }
                // Add available genres
                foreach (Genre genre in _mgGenre.AvailableGenres) {
                    MovieDatabase.AddGenre(genre);
                    AllGenres.Add(genre);
                }

                // Get number of movies to delete
                int count = 0;
                // The progress maximum is the total number of movies in the genres to delete,
                // summed from their counts.
                foreach (Genre genre in deletedGenres) {
                    count += genre.Count;
                }
                _deleteGenreProgress.ProgressMaximum = count;

                // Delete remaining genres
                var backWorker = new BackgroundWorker();
                backWorker.WorkerReportsProgress = true;
                backWorker.DoWork += Do_GenreDeletion;
                backWorker.RunWorkerCompleted += GenreDeletion_Completed;
                backWorker.ProgressChanged += GenreDeletion_ProgressChanged;
                // The list of genres to delete is passed as the worker argument.
                backWorker.RunWorkerAsync(deletedGenres);
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.GenreDeletion_Starting(s,e) MOVIE", ex);
            }
        }

        private void DeletingGenre_Closed(object sender, EventArgs e) {
            // Closing the progress window stops the worker at its next check.
            _isGenreDeleting = false;
        }

        /// <summary>
        /// For each genre to delete, removes each of its movies from the list and the database,
        /// then the genre itself. Each genre has its own try block, so a failure is logged and the
        /// next genre still runs.
        /// </summary>
        private void Do_GenreDeletion(object sender, DoWorkEventArgs e) {
            try {
                var bw = sender as BackgroundWorker;

                _isGenreDeleting = true;
                int deletedCount = 0;
                int movieIndex = -1;
                var deletedGenres = e.Argument as List<Genre>;
                foreach (Genre genre in deletedGenres) {
                    try {
                        if (!_isGenreDeleting) {
                            // Canceled
                            return;
                        }

                        // A snapshot of the genre's movies is taken, so removals from AllMovies do
                        // not disturb this loop.
                        var movies = new List<Movie>(AllMovies.Where(m => m.GenreId == genre.Id));
                        foreach (Movie movie in movies) {
                            if (!_isGenreDeleting) {
                                // Canceled
                                return;
                            }

                            // Update progress
                            movieIndex = AllMovies.IndexOf(movie);
                            // A movie that is no longer listed still counts as done, which keeps
                            // the progress in step with the total.
                            if (movieIndex < 0) {
                                deletedCount++;
                                continue;
                            }
                            // The value passed is the number of movies finished so far, not a
                            // percentage.
                            bw.ReportProgress(deletedCount, string.Format("{0}: {1} ({2})", Internationalization.Warning_Delete_Genre, genre.Name, movie.Title));
                            // Update GUI
                            Dispatcher.Invoke((Action) delegate {
                                     // Update current movie if necessary
                                     if (CurrentMovie != null && CurrentMovie.Equals(movie)) {
                                         // Reset movie
                                         AllMovies.RemoveAt(movieIndex);
                                         // When the form shows the removed movie, it moves to the
                                         // movie now at that position, or to the previous one when
                                         // the last entry was removed; if none is left,
                                         // GenreDeletion_Completed resets the form.
                                         if (movieIndex >= AllMovies.Count) movieIndex--;
                                         
                                         if (0 <= movieIndex && movieIndex < AllMovies.Count)
                                             CurrentMovie = AllMovies[movieIndex];
                                     }
                                     else if(movieIndex < AllMovies.Count) {
                                         // The bounds check covers a list that has shrunk since
                                         // movieIndex was read on the worker thread.
                                         AllMovies.RemoveAt(movieIndex); 
                                     }
                                 });

                            // The database delete follows the list update on the UI thread.
                            MovieDatabase.DeleteMovie(movie);

                            deletedCount++;
                        }

                        Dispatcher.Invoke((Action)delegate {
                                                      AllGenres.Remove(genre);
                                            }); // Removed from GUI
                        MovieDatabase.DeleteGenre(genre.Id); // Remove from database
                    }
                    catch (Exception ex) {
                        ErrorLogger.Log("Database_Tab.Do_GenreDeletion(s, e); An error occurred while trying to delete movie genre", ex);
                    }
                }
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.Do_GenreDeletion(s,e) MOVIE", ex);
            }
        }

        /// <summary>
        /// The reported count is shown plus one, so the movie being deleted is included. Example:
        /// for three movies the values shown are 1, 2 and 3. The label is the genre and movie text
        /// built by the worker.
        /// </summary>
        private void GenreDeletion_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            try {
                _deleteGenreProgress.ProgressValue = e.ProgressPercentage + 1;
                _deleteGenreProgress.ProgressLabel = e.UserState.ToString();
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.GenreDeletion_ProgressChanged(s,e) MOVIE", ex);
            }
        }

        /// <summary>
        /// Closes the progress window if the worker ended on its own, restores a genre selection
        /// when the form lacks a valid one, and resets to a blank movie when no movies remain.
        /// </summary>
        private void GenreDeletion_Completed(object sender, RunWorkerCompletedEventArgs e) {
            try {
                if (_deleteGenreProgress.Visibility == Visibility.Visible) {
                    _deleteGenreProgress.Close();
                }
                _deleteGenreProgress = null;

                // Update GUI
                if (CurrentMovie == null || CurrentMovie.GenreId == -1 || genreCombo.SelectedIndex == -1) {
                    genreCombo.SelectedIndex = 0;
                }
                if (AllMovies.Count == 0) {
                    NewMovieButton_Click(sender, null);
                } 
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.GenreDeletion_Completed(s,e) MOVIE", ex);
            }
        }

        private void AddFileButton_Click(object sender, RoutedEventArgs e) {
            try {
                var dlg = new OpenFileDialog();
                dlg.Multiselect = true;
                string videoExtensions = "";
                // The configured extensions are joined with "; ", so entries *.avi and *.mkv give
                // "*.avi; *.mkv; ". With no extensions only the all-files filter is offered.
                foreach (string ext in Properties.Settings.Default.VIDEO_EXTENSIONS) {
                    videoExtensions += ext + "; ";
                }
                try {
                    dlg.Filter = (videoExtensions != "" ? String.Format("{0}|{1}|", Internationalization.Video_File_Filter, videoExtensions) : "") +
                                         String.Format("{0} (*.*)|*.*", Internationalization.All_File_Filter);
                }
                catch(ArgumentException exc) {
                    // The Filter setter throws ArgumentException when its bar-separated parts do
                    // not pair up as label and pattern, which a translated label containing a bar
                    // causes; the fallback uses fixed English labels.
                    ErrorLogger.Log("Internationalization.Video_File_Filter; Not in correct format, see [language].xml file", exc);
                    dlg.Filter = (videoExtensions != "" ? String.Format("Common Video Files|{0}|", videoExtensions) : "") +
                                 "All Files (*.*)|*.*";
                }
                if (dlg.ShowDialog() == true) {
                    // Files chosen here are added on the UI thread, whereas dropped files are
                    // added on a worker.
                    AddFilesToList(dlg.FileNames);
                }
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.AddFileButton_Click(s,e)", ex);
            }
        }

        private void RemoveFileButton_Click(object sender, RoutedEventArgs e) {
            try {
                // Removing the selected file makes the next selected file the SelectedItem, so the
                // loop removes every selected entry and stops when nothing is selected.
                while (movieFileList.SelectedItem != null) {
                    CurrentFiles.Remove(movieFileList.SelectedItem as File);
                }
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.RemoveFileButton_Click(s,e)", ex);
            }
        }

        private void fileList_DragOver(object sender, DragEventArgs e) {
            try {
                // Shows the copy cursor only for file drops, and scrolls the list while the
                // pointer is near one of its edges.
                e.Handled = true;
                e.Effects = DragDropEffects.None;

                // Scroll automatically
                try {
                    var lb = sender as ListBox;
                    if (lb == null) return;

                    Point p = e.GetPosition(lb);
                    // The scroll commands are sent from the first item container, so they route up
                    // to the list's ScrollViewer; an empty list has no container and does not
                    // scroll.
                    IInputElement inputElement = lb.ItemContainerGenerator.ContainerFromIndex(0) as IInputElement;
                    // The edge zone is the system scroll bar size plus 10 pixels; if the bar
                    // height were 17 pixels, a pointer within 27 pixels of the top would scroll
                    // one line up.
                    var distanceVertical = SystemParameters.HorizontalScrollBarHeight + 10;
                    var distanceHorizontal = SystemParameters.VerticalScrollBarWidth + 10;
                    if (inputElement != null) {                        
                        // Vertical
                        if (p.Y < distanceVertical) {
                            ScrollBar.LineUpCommand.Execute(null, inputElement);
                        }
                        else if (p.Y > lb.ActualHeight - distanceVertical) {
                            ScrollBar.LineDownCommand.Execute(null, inputElement);
                        }
                        // Horizontal
                        if (p.X < distanceHorizontal) {
                            ScrollBar.LineLeftCommand.Execute(null, inputElement);
                        }
                        else if (p.X > lb.ActualWidth - distanceHorizontal) {
                            ScrollBar.LineRightCommand.Execute(null, inputElement);
                        }
                    }
                }
                catch {;}

                // Scrolling errors are swallowed, so they never keep the drop effect below from
                // being set.
                object data = e.Data.GetData(DataFormats.FileDrop);
                if (data == null) return;

                e.Effects = DragDropEffects.Copy;
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.fileList_DragOver(s,e)", ex);
            }
        }

        private void fileList_Drop(object sender, DragEventArgs e) {
            try {
                e.Effects = DragDropEffects.None;
                e.Handled = true;

                var lb = sender as ListBox;
                if (lb == null) return;

                object data = null;
                // Dropped paths are added on a worker, and the tab stays disabled until it
                // completes; AddFilesToList sends its own UI updates and messages through the
                // Dispatcher.
                if ((data = e.Data.GetData(DataFormats.FileDrop)) != null) {
                    var files = data as string[];
                    if (files == null) return;

                    // Needed if not opened first tab, after starting the application
                    if (CurrentFiles == null) {
                        CurrentFiles = new ObservableCollection < File >();
                    }

                    var backWorker = new BackgroundWorker();
                    backWorker.DoWork += delegate(object s, DoWorkEventArgs args) {
                        try {
                            AddFilesToList(files);
                        }
                        catch(ThreadAbortException) { }
                        catch(Exception ex) {
                            ErrorLogger.Log("Database_Tab.fileList_Drop.DoWorkEventHandler(s,e)", ex);
                        }
                    };
                    backWorker.RunWorkerCompleted += delegate
                                                     { IsEnabled = true; };
                    backWorker.RunWorkerAsync(files);
                    IsEnabled = false;

                    e.Effects = DragDropEffects.Copy;
                }
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.fileList_Drop(s,e)", ex);
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs on the UI thread for the file dialog and on a worker for drops. Dispatcher.Invoke
        /// works from either and waits for the delegate, so the captured file and size belong to
        /// the current iteration.
        /// </summary>
        private void AddFilesToList(string[] files) {
            // Needed if not opened first tab, after starting the application
            if (CurrentFiles == null) {
                CurrentFiles = new ObservableCollection < File >();
            }

            File file = null;
            for (int j = 0; j < files.Length; j++) {
                string path = files[j];
                file = new File(-1, path);
                // A file is refused when it is already in the form, or when the database knows it
                // and it is not among the current movie's saved files; the movie's own file can
                // therefore be added back after being removed from the list. Each refusal shows
                // its own message.
                if (CurrentFiles.Contains(file) ||
                    (!CurrentMovie.Files.Contains(file) && MovieDatabase.IsFileInDB(file))) {
                    Dispatcher.Invoke((Action)(() =>
                                        WPFMessageBox.Show(Application.Current.MainWindow,
                                                           string.Format("{0}: {1}",
                                                                         Internationalization.Error_File_In_DB,
                                                                         path),
                                                           Internationalization.Error_File_In_DB,
                                                           MessageBoxButton.OK,
                                                           MessageBoxImage.Warning)));
                }
                else {
                    // Each accepted file sets the type from its size with the same thresholds as
                    // UpdateMovieForm, so when several files are added the last one decides.
                    double size = new FileInfo(path).Length / 1024f / 1024f / 1024f;
                    // Add to GUI
                    Dispatcher.Invoke((Action)(() =>
                                        {
                                            CurrentFiles.Add(file);
                                            // Update type if not set manually
                                            if (size < HomeMedia_Main.Properties.Settings.Default.SD_MINIMUM) {
                                                CurrentMovie.Type = "ld";
                                            }
                                            else if (size >= HomeMedia_Main.Properties.Settings.Default.SD_MAXIMUM) {
                                                CurrentMovie.Type = "hd";
                                            }
                                            else {
                                                CurrentMovie.Type = "sd";
                                            }
                                        }));
                }
            }
        }

        private void ChangeCoverButton_Click(object sender, RoutedEventArgs e) {
            // A cancelled or failed choice leaves the cover path unchanged.
            string imagePath = ChooseImageFile();
            if (imagePath != null) {
                CurrentMovie.CoverPath = imagePath;
            }
        }

        private void ChangeBackdropButton_Click(object sender, RoutedEventArgs e) {
            // A cancelled or failed choice leaves the backdrop path unchanged.
            string imagePath = ChooseImageFile();
            if (imagePath != null) {
                CurrentMovie.BackdropPath = imagePath;
            }
        }

        /// <summary>
        /// Opens in the folder of the movie's first file when there is one, and returns the chosen
        /// path, or null when the dialog is cancelled or an error occurs.
        /// </summary>
        private string ChooseImageFile() {
            try {
                var dlg = new OpenFileDialog();
                if (CurrentFiles != null && CurrentFiles.Count > 0) {
                    dlg.InitialDirectory = Path.GetDirectoryName(CurrentFiles[0].Path);
                }
                try {
                    dlg.Filter = String.Format("{0} (*.jpg, *jpeg)|*.jpg; *.jpeg",
                                               Internationalization.JPG_File_Filter) +
                                 String.Format("|{0} (*.*)|*.*", Internationalization.All_File_Filter);
                }
                catch(ArgumentException exc) {
                    ErrorLogger.Log("Internationalization.JPG_File_Filter; Not in correct format, see [language].xml file", exc);
                    dlg.Filter = "JPEG Image (*.jpg, *jpeg)|*.jpg; *.jpeg|All Files (*.*)|*.*";
                }
                if (dlg.ShowDialog() == true) {
                    return dlg.FileName;
                }
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.ChooseImageFile() MOVIE", ex);
            }
            
            return null;
        }

        private void SearchForCoverButton_Click(object sender, RoutedEventArgs e) {
            // Cover search uses the shared image grab with the poster handler below.
            GrabImagesInBackground(false, new RunWorkerCompletedEventHandler(MoviePosterGrabbing_Completed));
        }

        /// <summary>
        /// A cancelled grab ends without a message. The result holds two string collections,
        /// full-size URLs first and thumbnails second; nothing found is reported only when both are
        /// null or empty.
        /// </summary>
        private void MoviePosterGrabbing_Completed(object sender, RunWorkerCompletedEventArgs e) {
            try {
                StringCollection[] urls = null;
                if (!e.Cancelled) {
                    urls = e.Result as StringCollection[];
                }
                else {
                    return;
                }

                if (urls == null || (((urls[0] == null || urls[0].Count == 0) && (urls[1] == null || urls[1].Count == 0)))) {
                    WPFMessageBox.Show(Application.Current.MainWindow,
                                Internationalization.Info_Nothing_Found + ".",
                                Internationalization.Info_Nothing_Found,
                                MessageBoxButton.OK,
                                MessageBoxImage.Information);
                }
                else {
                    var coverDialog = new CoverDialog(urls[0], urls[1]);
                    coverDialog.Title = CurrentMovie.Title;
                    coverDialog.Owner = Application.Current.MainWindow;
                    // Only a confirmed choice replaces the cover path.
                    if (coverDialog.ShowDialog() == true)
                        CurrentMovie.CoverPath = coverDialog.ChosenCover;
                }
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.MoviePosterGrabbing_Completed(s, e); An error occurred while trying to show poster", ex);
            }
        }

        private void SearchForBackdropButton_Click(object sender, RoutedEventArgs e) {
            GrabImagesInBackground(true, new RunWorkerCompletedEventHandler(MovieBackdropGrabbing_Completed));
        }

        /// <summary>
        /// Unlike the cover handler, a cancelled grab here shows the nothing-found message, while a
        /// result that is not a string collection array ends without one.
        /// </summary>
        private void MovieBackdropGrabbing_Completed(object sender, RunWorkerCompletedEventArgs e) {
            try
            {
                StringCollection[] urls = null;
                if (!e.Cancelled)
                {
                    urls = e.Result as StringCollection[];
                    if (urls == null) return;
                }

                if (e.Cancelled || (((urls[0] == null || urls[0].Count == 0) && (urls[1] == null || urls[1].Count == 0))))
                {
                    WPFMessageBox.Show(Application.Current.MainWindow,
                                Internationalization.Info_Nothing_Found + ".",
                                Internationalization.Info_Nothing_Found,
                                MessageBoxButton.OK,
                                MessageBoxImage.Information);
                }
                else
                {
                    var coverDialog = new CoverDialog(urls[0], urls[1]);
                    coverDialog.Title = CurrentMovie.Title;
                    coverDialog.Owner = Application.Current.MainWindow;
                    if (coverDialog.ShowDialog() == true)
                        CurrentMovie.BackdropPath = coverDialog.ChosenCover;
                }
            }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.MovieBackdropGrabbing_Completed(s, e); An error occurred while trying to show backdrop", ex);
            }
        }

        /// <summary>
        /// Requires a title, then runs the configured grabber through BackgroundGrabWorker with the
        /// image timeout; the given handler receives the result.
        /// </summary>
        private void GrabImagesInBackground(bool isBackdrop, RunWorkerCompletedEventHandler handler) {
            try {
                if (string.IsNullOrEmpty(CurrentMovie.Title)) {
                    WPFMessageBox.Show(Application.Current.MainWindow,
                                       Internationalization.Error_Empty_Title_Msg,
                                       Internationalization.Error_Empty_Title,
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Warning);
                    return;
                }

                var grabWorker = new BackgroundGrabWorker(GlobalSettings.GRAB_IMAGE_TIMEOUT);
                grabWorker.IsProgressIndeterminate = true;
                grabWorker.ProgressTitle = Internationalization.Grabbing_Images;
                grabWorker.ProgressLabel = Internationalization.Grabbing;
                grabWorker.DoGrabbing += delegate(object s, DoWorkEventArgs args) {
                    IGrabber grabber = AvailableGrabbers.GetGrabber(Properties.Settings.Default.GRABBER);
                    CoverResult covers;
                    if (isBackdrop) {
                        covers = grabber.FindBackdrops(CurrentMovie.Title);
                    }
                    else {
                        covers = grabber.FindCovers(CurrentMovie.Title);
                    }
                    // The result is set only when the worker was not cancelled, as a two-element
                    // array of normal and thumbnail URLs in the order both handlers read.
                    if (args != null && !args.Cancel)
                        args.Result = new StringCollection[] {covers.NormalCovers, covers.ThumbCovers};
                };
                grabWorker.GrabbingCompleted += handler;
                grabWorker.StartGrabbing();
            }
            catch(ThreadAbortException) { }
            catch(Exception ex) {
                ErrorLogger.Log("Database_Tab.SearchForCoverButton_Click(s,e) MOVIE", ex);
            }
        }

        /// <summary>
        /// TextBox.Text bindings update their source on lost focus by default, and Ctrl+S or a
        /// button that does not take focus would otherwise act on stale values, so the focused box
        /// is pushed explicitly.
        /// </summary>
        public void UpdateSource() {
            var textBox = FocusManager.GetFocusedElement(Application.Current.MainWindow) as TextBox;
            if (textBox != null) textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The property setters call this with their own name, so bindings refresh when a
        /// collection or the current movie is replaced.
        /// </summary>
        public void OnChanged(string propertyName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
