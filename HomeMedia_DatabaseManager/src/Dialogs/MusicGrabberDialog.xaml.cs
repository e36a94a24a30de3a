/*
 * Lets the user confirm or correct the artist, album, genre and track details parsed from one
 * music file before it is added to the music database. ShowGrabbingDialog stores the path and
 * starts a grab worker. Its work handler loads artists and genres from the database and
 * pre-selects matches for the parsed values. Its completion handler shows the window modally
 * unless the work was cancelled. OkButton_Click validates the entries and packs them into Result
 * as one artist holding one album holding the track.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using HomeMedia_Main;
using HomeMedia_Main.Music_Files;
using HomeMedia_Main.Common_Files.DatabaseObjects;
using HomeMedia_Main.Music_Files.DatabaseObjects;
using HomeMedia_Main.wpf;
using HomeMedia_Main.logging;
using HomeMedia_Main.language;
using System.Globalization;
using HomeMedia_DatabaseManager.Common_Files;

namespace HomeMedia_DatabaseManager.Dialogs
{
    /// <summary>
    /// Interaction logic for MusicGrabberDialog.xaml
    /// </summary>
    public partial class MusicGrabberDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by OkButton_Click: a single artist (id -1 when none was picked) with one album
        /// that holds SelectedTrack.
        /// </summary>
        public Artist Result { get; private set; }

        /// <summary>
        /// Empty after OK unless a new album's cover came from GetParsedCover returning true; then
        /// it holds that cover file path.
        /// </summary>
        public string TemporaryCoverFile { get; private set; }

        #region Available Properties

        private FileModeMusicPath _musicPath;

        private MusicDatabase _musicDatabase;

        private ObservableCollection<Artist> _availableArtists;
        public ObservableCollection<Artist> AvailableArtists
        {
            get { return this._availableArtists; }
            private set
            {
                if (_availableArtists != value)
                {
                    _availableArtists = value;
                    OnChanged("AvailableArtists");
                }
            }
        }

        private List<Genre> _availableGenres;
        public List<Genre> AvailableGenres
        {
            get { return this._availableGenres; }
            private set
            {
                if (_availableGenres != value)
                {
                    _availableGenres = value;
                    OnChanged("AvailableGenres");
                }
            }
        }

        #endregion

        #region Artist

        private Artist _selectedArtist;
        public Artist SelectedArtist
        {
            get { return this._selectedArtist; }
            set
            {
                if (_selectedArtist != value)
                {
                    _selectedArtist = value;
                    OnChanged("SelectedArtist");
                }
            }
        }

        private string _enteredArtistName;
        public string EnteredArtistName
        {
            get { return this._enteredArtistName; }
            set
            {
                if (_enteredArtistName != value)
                {
                    _enteredArtistName = value;
                    OnChanged("EnteredArtistName");
                }
            }
        }

        #endregion

        #region Album

        private Album _selectedAlbum;
        public Album SelectedAlbum
        {
            get { return this._selectedAlbum; }
            set
            {
                if (_selectedAlbum != value)
                {
                    // A null value does not clear the selection: a new unsaved Album is built from
                    // the typed album name plus the previous album's year and genre, so those
                    // survive when the selection is cleared.
                    if (value == null)
                    {
                        _selectedAlbum = new Album() { Title = EnteredAlbumName, Year = _selectedAlbum.Year, Genre = _selectedAlbum.Genre };
                    }
                    else
                    {
                        _selectedAlbum = value;
                    }
                    OnChanged("SelectedAlbum");
                }
            }
        }

        private string _enteredAlbumName;
        public string EnteredAlbumName
        {
            get { return _enteredAlbumName; }
            set
            {
                if (_enteredAlbumName != value)
                {
                    _enteredAlbumName = value;
                    OnChanged("EnteredAlbumName");
                }
            }
        }
        #endregion

        #region Genre

        private string _enteredGenreName;
        public string EnteredGenreName
        {
            get { return _enteredGenreName; }
            set
            {
                if (_enteredGenreName != value)
                {
                    _enteredGenreName = value;
                    OnChanged("EnteredGenreName");
                }
            }
        }

        #endregion

        #region Track

        public Track SelectedTrack { get; private set; }

        #endregion

        public MusicGrabberDialog(MusicDatabase db)
        {
            InitializeComponent();

            // The collection must exist here because it is passed to GetArtistsFilling rather than
            // being replaced by the load.
            AvailableArtists = new ObservableCollection<Artist>();
            SelectedTrack = new Track();
            _musicDatabase = db;

            DataContext = this;
        }

        public void ShowGrabbingDialog(FileModeMusicPath path)
        {
            _musicPath = path;
            Title = path.Path;

            // The worker runs Do_LoadArtistsFromDB and then LoadArtistsFromDB_Completed; the
            // window itself is shown only from that completion handler.
            BackgroundGrabWorker bw = new BackgroundGrabWorker(GlobalSettings.GRAB_INFO_TIMEOUT);
            bw.IsProgressIndeterminate = true;
            bw.ProgressTitle = Internationalization.Loading_Artists;
            bw.ProgressLabel = Internationalization.Loading;
            bw.DoGrabbing += Do_LoadArtistsFromDB;
            bw.GrabbingCompleted += LoadArtistsFromDB_Completed;
            bw.StartGrabbing();
        }

        void Do_LoadArtistsFromDB(object sender, DoWorkEventArgs e)
        {
            _musicDatabase.GetArtistsFilling(AvailableArtists);
            AvailableGenres = _musicDatabase.GetGenres(false);

            if (_musicPath != null)
            {
                if (!string.IsNullOrEmpty(_musicPath.ParsedArtist))
                {
                    // The probe artist has id -1, so IndexOf finds a stored artist only if Artist
                    // equality matches it on the name; on a miss the parsed name just goes into
                    // the editable artist text.
                    Artist artist = new Artist(-1, _musicPath.ParsedArtist);
                    int index = AvailableArtists.IndexOf(artist);
                    if (index >= 0 && index < AvailableArtists.Count)
                        SelectedArtist = AvailableArtists[index];
                    else
                        EnteredArtistName = _musicPath.ParsedArtist;
                }

                if (!string.IsNullOrEmpty(_musicPath.ParsedAlbum))
                {
                    // The album lookup is tried only when an existing artist was matched;
                    // otherwise, or on no match, a fresh album with the parsed title and year is
                    // selected and the title is copied into the entry text.
                    if (SelectedArtist != null) {
                        Album album = new Album(-1, _musicPath.ParsedAlbum);
                        int index = SelectedArtist.Albums.IndexOf(album);
                        if (index >= 0 && index < SelectedArtist.Count)
                            SelectedAlbum = SelectedArtist.Albums[index];
                    }
                    if (SelectedAlbum == null) {
                        EnteredAlbumName = _musicPath.ParsedAlbum;
                        SelectedAlbum = new Album() { Year = _musicPath.ParsedYear, Title = _musicPath.ParsedAlbum };
                    }
                }

                // SelectGenre runs after the album step because it writes the genre onto
                // SelectedAlbum, creating an album if none was parsed.
                SelectGenre();

                SelectedTrack.Disc = _musicPath.ParsedDisc;
                SelectedTrack.Number = _musicPath.ParsedTrack;
                SelectedTrack.Title = _musicPath.ParsedTrackTitle;
                SelectedTrack.Path = _musicPath.Path;
            }
        }

        void LoadArtistsFromDB_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // When the grab was cancelled the dialog is never shown and Result stays null.
            if (!e.Cancelled)
            {
                // Track does not notify its fields, so the values read from the tags are shown
                OnChanged("SelectedTrack");
                ShowDialog();
            }
        }

        private void SelectGenre()
        {
            if (SelectedAlbum == null)
                SelectedAlbum = new Album();

            // One Genre instance is reused as the IndexOf probe, with only its name changed for
            // each candidate.
            Genre g = new Genre();
            string[] genres = _musicPath.ParsedGenres;
            // With no parsed genres the single name Unknown is used, and it is selected only if a
            // genre by that name exists.
            if (genres == null || genres.Length == 0)
                genres = new string[] { "Unknown" };

            int index = -1;
            // Every parsed genre is tried and a later match overwrites an earlier one: with Rock
            // and Jazz parsed and both known, the album ends with Jazz, while the entry text still
            // shows the first name, Rock.
            foreach (string s in genres)
            {
                g.Name = s;
                if ((index = AvailableGenres.IndexOf(g)) != -1)
                    SelectedAlbum.Genre = AvailableGenres[index];
            }
            EnteredGenreName = genres[0];
        }

        private void DecimalBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Handled becomes true if any typed character is not a digit, which blocks the
                // whole input: 12a is rejected, 12 passes.
                e.Handled = false;
                foreach (char c in e.Text.ToCharArray())
                    e.Handled |= !Char.IsDigit(c);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("MusicGrabberDialog.DecimalBox_PreviewTextInput(s,e)", ex);
            }
        }

        private void DoubleBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Value check
                // Create new string to get the next input as string
                var tb = (sender as System.Windows.Controls.TextBox);
                // Builds the text the box would hold after this keystroke: the first occurrence of
                // the selected text is removed and the typed text is appended at the end.
                int index = tb.Text.IndexOf(tb.SelectedText);
                string text = tb.Text;
                if (index >= 0)
                    text = text.Remove(index, tb.SelectedText.Length);
                text += e.Text;
                Double d;
                // Dots become the current culture's decimal separator before parsing, and input is
                // blocked if it fails to parse or exceeds 10: with 7.5 entered, typing 1 gives
                // 7.51 and passes; 9 then 9 gives 99 and is blocked.
                e.Handled = !Double.TryParse(text.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out d) || d > 10.0;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("MusicGrabberDialog.DoubleBox_PreviewTextInput(s,e)", ex);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Track title, album name, artist name and genre name must all be non-empty; otherwise
            // a warning appears and the dialog stays open.
            if (SelectedTrack == null ||
                string.IsNullOrEmpty(SelectedTrack.Title) ||
                string.IsNullOrEmpty(EnteredAlbumName) ||
                string.IsNullOrEmpty(EnteredArtistName) ||
                string.IsNullOrEmpty(EnteredGenreName))
            {
                WPFMessageBox.Show(this,
                Internationalization.Error_Track_Contain,
                Internationalization.Error_Track_Invalid,
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
                return;
            }

            // An artist id of -1 marks an artist not yet in the database, and the album carries
            // the same value as its ArtistId.
            int artistId = -1;
            if (SelectedArtist != null) {
                artistId = SelectedArtist.Id;
            }

            Result = new Artist(artistId, EnteredArtistName);
            Album newAlbum = new Album(-1, EnteredAlbumName);
            newAlbum.ArtistId = artistId;
            // Id, year and genre come from SelectedAlbum; when it has no genre, a new unsaved
            // genre with id -1 is built from the typed genre name.
            if (SelectedAlbum != null) {
                newAlbum.Id = SelectedAlbum.Id;
                newAlbum.Year = SelectedAlbum.Year;
                if (SelectedAlbum.Genre == null) {
                    newAlbum.Genre = new Genre(-1, EnteredGenreName);
                }
                else {
                    newAlbum.Genre = SelectedAlbum.Genre;
                }
            }
            TemporaryCoverFile = string.Empty;
            // A cover is fetched only for an album still at id -1, meaning no existing album was
            // chosen.
            if (newAlbum.Id == -1)
            {
                string coverFile;
                bool hasCleanup = _musicPath.GetParsedCover(out coverFile);
                newAlbum.CoverPath = coverFile;
                if (hasCleanup)
                    TemporaryCoverFile = coverFile;
            }
            newAlbum.Tracks.Add(SelectedTrack);

            Result.Albums.Add(newAlbum);

            // Setting DialogResult to true closes the modal window and makes ShowDialog return
            // true.
            this.DialogResult = true;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The property setters call this only when the value actually changes, so the bindings
        /// refresh without redundant events.
        /// </summary>
        public void OnChanged (string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
