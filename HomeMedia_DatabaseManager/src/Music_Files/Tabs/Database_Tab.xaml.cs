/*
 * Backs a WPF tab that shows the music database as an artist-to-album tree with a track grid, and
 * lets the user edit, save, delete, merge and import artists, albums, tracks and genres. Selecting
 * a tree node sets SelectedValue, which fills CurrentArtist or CurrentAlbum and CurrentTracks; the
 * XAML binds to these through INotifyPropertyChanged because the control is its own DataContext.
 * Database writes run on BackgroundWorker or plain threads while the control is disabled, and most
 * changes to the bound collections from those threads are passed to the UI thread with
 * Dispatcher.Invoke. Completion handlers re-enable the control and reselect a tree node.
 * Genre.Count values are raised and lowered as albums come and go, and a genre is dropped from
 * AllGenres once its count reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Windows.Data;
using System.Data;
using System.Linq;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using HomeMedia_Main.Common_Files;
using HomeMedia_Main.Common_Files.DatabaseObjects;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.wpf;
using HomeMedia_Main.Music_Files;
using HomeMedia_Main.Music_Files.DatabaseObjects;

using Path = System.IO.Path;
using DirectoryInfo = System.IO.DirectoryInfo;
using Image = System.Windows.Controls.Image;
using BackgroundGrabWorker = HomeMedia_DatabaseManager.Common_Files.BackgroundGrabWorker;
using HomeMedia_Main;
using System.IO;
using HomeMedia_DatabaseManager.Music_Files.Grabber;
using HomeMedia_DatabaseManager.Dialogs;
using System.Windows.Media;
using HomeMedia_DatabaseManager.Properties;

namespace HomeMedia_DatabaseManager.Music_Files.Tabs
{
    /// <summary>
    /// Interaction logic for Database_Tab.xaml
    /// </summary>
    public partial class Database_Tab : UserControl, INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// Raw value chosen in the tree (an Artist, an Album, or null); its setter decides which
        /// editor is active and fills the Current* properties.
        /// </summary>
        private object _selectedValue;
        /// <summary>
        /// Backing list for the tree; it is filled in place by Do_UpdateList and changed by every
        /// add, save, merge and delete path below.
        /// </summary>
        private SortedObservableCollection<Artist> _allArtists;
        /// <summary>
        /// Cover image path for the selected artist or album; it may point to a temporary file
        /// extracted from tags, as flagged by _isTempCoverFile.
        /// </summary>
        private string _coverPath;
        private string _backdropPath;
        /// <summary>
        /// Object bound to the artist editor, taken from CopyShallow of _actualCurrentArtist, so
        /// typing changes this one and not the tree's instance.
        /// </summary>
        private Artist _currentArtist;
        /// <summary>
        /// The instance passed to CurrentArtist; Do_SaveArtist writes the edited name onto it and
        /// saves it, and drag and drop uses it as the dragged artist.
        /// </summary>
        private Artist _actualCurrentArtist;
        private SortedObservableCollection<Genre> _allGenres;
        /// <summary>
        /// Track list shown in the grid; it is a separate collection from the selected album's
        /// Tracks, so adds and removes here reach the album only on save.
        /// </summary>
        private ObservableCollection<Track> _currentTracks;
        /// <summary>
        /// Object bound to the album editor, produced by CopyShallow of _actualCurrentAlbum.
        /// </summary>
        private Album _currentAlbum;
        /// <summary>
        /// The album instance from the tree; saves copy the edited genre, title and year onto it,
        /// and merges point it at the album that received the tracks.
        /// </summary>
        private Album _actualCurrentAlbum;

        /// <summary>
        /// Set by TreeViewItem_Selected so NewAlbumButton_Click can clear the tree's highlight
        /// before showing a blank album.
        /// </summary>
        private TreeViewItem _lastSelectedTreeViewItem;
        /// <summary>
        /// Kept as a field because StartGenreDeleting reads the dialog's AvailableGenres after the
        /// dialog has closed.
        /// </summary>
        private ManageGenreDialog _mgGenre;
        /// <summary>
        /// Progress window for genre deletion; GenreDeletion_ProgressChanged updates it and
        /// GenreDeletion_Completed closes it and clears this field.
        /// </summary>
        private ProgressDialog _deleteGenreProgress;
        /// <summary>
        /// Set true by Do_GenreDeletion when it starts and false when the progress dialog closes;
        /// the worker checks it between genres and artists and stops once it turns false.
        /// </summary>
        private bool _isGenreDeleting;

        /// <summary>
        /// True from the moment a tree drag starts until the next left mouse press;
        /// TreeViewItem_DragOver offers a Move effect only while it is set.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Mouse position at the last left press, used to measure whether the pointer moved far
        /// enough to start a drag.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// Tree item last hovered during a drag, with _timesLast counting how many DragOver events
        /// in a row hit it before it auto-expands.
        /// </summary>
        private TreeViewItem _lastDragged;
        private int _timesLast;

        /// <summary>
        /// True when CoverPath names a temporary file; the CoverPath setter and the save paths
        /// delete that file once it is replaced or stored.
        /// </summary>
        private bool _isTempCoverFile;
        #endregion

        #region Properties

        public MusicDatabase MusicDatabase { get; private set; }

        /// <summary>
        /// Private setter raises the change notice so a replaced collection is re-read by the tree
        /// binding.
        /// </summary>
        public SortedObservableCollection<Artist> AllArtists
        {
            get { return _allArtists; }
            private set
            {
                _allArtists = value;
                OnChanged("AllArtists");
            }
        }

        /// <summary>
        /// Replaced as a whole by Do_UpdateList and changed item by item by the genre bookkeeping;
        /// the setter notifies so the genre combo rebinds.
        /// </summary>
        public SortedObservableCollection<Genre> AllGenres
        {
            get
            {
                return _allGenres;
            }
            private set
            {
                _allGenres = value;
                OnChanged("AllGenres");
            }
        }

        /// <summary>
        /// Entry point for every selection change: the tree, NewAlbumButton_Click, Update and the
        /// delete helpers all set this.
        /// </summary>
        public object SelectedValue
        {
            get { return _selectedValue; }
            // Both flags are cleared first and then exactly one is set, so the artist and album
            // editors never show together.
            set
            {
                _selectedValue = value;
                OnChanged("SelectedValue");
                IsArtistSelected = false;
                IsAlbumSelected = false;

                // Null counts as an artist selection: tracks and album are cleared and
                // CurrentArtist becomes a blank Artist, so the artist editor shows an empty form.
                if (_selectedValue == null || _selectedValue is Artist)
                {
                    CurrentTracks = null;
                    CurrentAlbum = null;
                    CurrentArtist = value as Artist;
                    IsArtistSelected = true;
                }
                else if (_selectedValue is Album)
                {
                    CurrentAlbum = value as Album;
                    IsAlbumSelected = true;
                }

                // IsArtistSelected and IsAlbumSelected are auto-properties with no notice of their
                // own, so their changes are announced here after both have their final value.
                OnChanged("IsArtistSelected");
                OnChanged("IsAlbumSelected");
            }
        }

        /// <summary>
        /// Reading gives the edit object; writing stores the given artist as the actual one and
        /// exposes its CopyShallow result for binding.
        /// </summary>
        public Artist CurrentArtist
        {
            get
            {
                return _currentArtist;
            }
            set
            {
                _actualCurrentArtist = value;
                // A null artist is replaced by a new Artist so the bindings and the path reads
                // below never meet null.
                if (_actualCurrentArtist == null)
                    _actualCurrentArtist = new Artist();
                _currentArtist = _actualCurrentArtist.CopyShallow();
                OnChanged("CurrentArtist");

                // Switching artists loads its stored images; the CoverPath setter first deletes
                // the previous temporary cover, if any.
                CoverPath = _currentArtist.PosterPath;
                BackdropPath = _currentArtist.BackdropPath;
            }
        }

        /// <summary>
        /// Same split as CurrentArtist: the given album is kept in _actualCurrentAlbum and the
        /// bound object comes from its CopyShallow.
        /// </summary>
        public Album CurrentAlbum
        {
            get
            {
                return _currentAlbum;
            }
            set
            {
                _actualCurrentAlbum = value;
                if (_actualCurrentAlbum == null)
                    _actualCurrentAlbum = new Album();
                _currentAlbum = _actualCurrentAlbum.CopyShallow();
                OnChanged("CurrentAlbum");

                // When the album has no track list, CurrentTracks keeps its previous value; the
                // SelectedValue setter clears it before an artist or null selection.
                if (_currentAlbum != null && _currentAlbum.Tracks != null)
                {
                    // A new collection holds the same Track objects, so editing a track's fields
                    // shows in both, while adding or removing rows changes only the grid's list.
                    CurrentTracks = new ObservableCollection<Track>(_currentAlbum.Tracks);
                }

                // An album has no backdrop, so only CoverPath changes and BackdropPath keeps the
                // last artist's value.
                CoverPath = _currentAlbum.CoverPath;
            }
        }

        public ObservableCollection<Track> CurrentTracks
        {
            get
            {
                return _currentTracks;
            }
            set
            {
                _currentTracks = value;
                OnChanged("CurrentTracks");
            }
        }

        /// <summary>
        /// Plain auto-properties: their change notices are raised only by the SelectedValue setter.
        /// </summary>
        public bool IsArtistSelected { get; set; }

        public bool IsAlbumSelected { get; set; }

        public string CoverPath
        {
            get { return _coverPath; }
            set
            {
                // The previous value is deleted only while the flag is set, and the flag is
                // cleared after the new path is stored, so callers that assign a temporary cover
                // must set _isTempCoverFile to true after assigning CoverPath.
                if (_isTempCoverFile && !FileUtil.DeleteTempFile(_coverPath))
                    ErrorLogger.LogWarning("Database_Tab.CoverPath_Set;\nCouldn't delete temporary file: " + _coverPath);

                _coverPath = value;
                OnChanged("CoverPath");
                _isTempCoverFile = false;
            }
        }

        /// <summary>
        /// Backdrop is chosen for artists only; there is no temporary-file handling here, unlike
        /// CoverPath.
        /// </summary>
        public string BackdropPath
        {
            get { return _backdropPath; }
            set
            {
                _backdropPath = value;
                OnChanged("BackdropPath");
            }
        }

        /// <summary>
        /// Written from outside and read only here, by SaveItem_Click and Do_InsertAlbum, when a
        /// new album has no existing artist and the typed artist name is used.
        /// </summary>
        public string NewAlbumEnteredArtist { private get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Any failure during set-up is logged and swallowed, so the control may exist with some of
        /// these members still unset.
        /// </summary>
        public Database_Tab()
        {
            try
            {
                InitializeComponent();
                MusicDatabase = new MusicDatabase();
                AllArtists = new SortedObservableCollection<Artist>();
                // The XAML bindings resolve against this control's own properties, which is why
                // OnChanged notices reach the view.
                this.DataContext = this;
                // Starts in the same state as SelectedValue null: the artist editor is active.
                IsArtistSelected = true;
            }
            catch (Exception e)
            {
                ErrorLogger.Log("Database_Tab() (Music)", e);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Handles Ctrl+S anywhere inside the tab as a save.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                //CTRL + S
                if ((Keyboard.Modifiers & ModifierKeys.Control) > 0 && !Keyboard.IsKeyDown(Key.RightAlt))
                {
                    // Right Alt is excluded because AltGr on many keyboard layouts is reported as
                    // Ctrl+Alt, and AltGr+S would otherwise save; SaveItem_Click is passed a null
                    // RoutedEventArgs, which it never reads.
                    switch (e.Key)
                    {
                        case Key.S:
                            SaveItem_Click(sender, null);
                            e.Handled = true;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.UserControl_KeyDown(s,e)", ex);
            }
        }

        /// <summary>
        /// Drops the database connection and reloads everything; Do_UpdateList reconnects because
        /// IsConnected is then false.
        /// </summary>
        public void Reconnect()
        {
            try
            {
                MusicDatabase.Disconnect();
                Update();
            }
            catch (Exception e)
            {
                ErrorLogger.Log("Database_Tab.Reconnect() (Music)", e);
                // Only the failure path re-enables here; on success UpdateList_Completed does it.
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reloads genres and artists on a worker thread while the control is disabled;
        /// UpdateList_Completed enables it again.
        /// </summary>
        public void Update()
        {
            try
            {
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(Do_UpdateList);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(UpdateList_Completed);

                this.IsEnabled = false;
                // Clearing the selection first resets the editors to a blank artist before the
                // artist list is emptied.
                SelectedValue = null;
                // AllArtists is cleared and not replaced, so the tree keeps the same bound
                // collection that Do_UpdateList then fills.
                AllArtists.Clear();

                bw.RunWorkerAsync();

            }
            catch (Exception e)
            {
                ErrorLogger.Log("Database_Tab.Update() (Music)", e);
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs on the worker thread; it connects on demand, so a first Update or a Reconnect needs
        /// no separate connect call.
        /// </summary>
        private void Do_UpdateList(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (!MusicDatabase.IsConnected)
                {
                    MusicDatabase.Connect();
                }

                // Genres get a new collection, which the AllGenres setter announces; artists are
                // filled into the existing collection by GetArtistsFilling.
                AllGenres = new SortedObservableCollection<Genre>(MusicDatabase.GetGenres(false, false));
                MusicDatabase.GetArtistsFilling(AllArtists);

            }
            catch (Exception ex)
            {
                // The exception is swallowed here, so the completion handler still runs and the
                // control is re-enabled even after a failed load.
                ErrorLogger.Log("Database_Tab.bw_DoUpdate() (Music)", ex);
            }
        }

        /// <summary>
        /// Fires on the UI thread once Do_UpdateList returns, whatever the outcome.
        /// </summary>
        private void UpdateList_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            this.IsEnabled = true;
        }

        /// <summary>
        /// Inserts an artist, album or track into the in-memory tree without a database call; any
        /// null argument makes it do nothing.
        /// </summary>
        public void AddTrack(Artist artist, Album album, Track track)
        {
            try
            {
                if (track == null || album == null || artist == null)
                    return;

                // The artist is found with IndexOf, so the outcome depends on how Artist defines
                // equality.
                int artistIndex = AllArtists.IndexOf(artist);
                if (0 <= artistIndex && artistIndex < AllArtists.Count)
                {
                    // When the artist exists, the album is looked up in that artist's Albums,
                    // bounded below by the artist's Count.
                    int albumIndex = AllArtists[artistIndex].Albums.IndexOf(album);
                    if (0 <= albumIndex && albumIndex < AllArtists[artistIndex].Count)
                    {
                        // Only when both artist and album are already listed does the track itself
                        // get added.
                        AllArtists[artistIndex].Albums[albumIndex].Tracks.Add(track);

                        // If that album is open in the grid the track is also added to
                        // CurrentTracks, which is a separate collection from the album's Tracks.
                        if (IsAlbumSelected && CurrentAlbum.Id == album.Id)
                        {
                            CurrentTracks.Add(track);
                        }
                    }
                    else
                    {
                        // An album not yet listed is added as given, and its genre's usage count
                        // goes up.
                        AllArtists[artistIndex].Albums.Add(album);

                        int genreIndex;
                        // An unknown genre is added and then counted on the added instance; a
                        // known one is counted on the stored instance. Example: "Jazz" absent
                        // gives a new entry with Count raised by one; "Jazz" present with Count 4
                        // becomes 5.
                        if ((genreIndex = AllGenres.IndexOf(album.Genre)) == -1)
                        {
                            AllGenres.Add(album.Genre);
                            album.Genre.Count++;
                        }
                        else
                            AllGenres[genreIndex].Count++;
                    }
                }
                else
                {
                    // A new artist is added whole, and only the given album's genre is counted.
                    AllArtists.Add(artist);

                    int genreIndex;
                    if ((genreIndex = AllGenres.IndexOf(album.Genre)) == -1)
                    {
                        AllGenres.Add(album.Genre);
                        album.Genre.Count++;
                    }
                    else
                        AllGenres[genreIndex].Count++;
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("Database_Tab.AddTrack(e)", e);
            }
        }

        /// <summary>
        /// Removes one track from the tree and cascades upward: an emptied album is removed and
        /// uncounted from its genre, and an emptied artist is removed.
        /// </summary>
        public void RemoveMusicPath(int artistId, Track track)
        {
            try
            {
                if (track == null)
                    return;

                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler((object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            // A probe Artist carrying only the Id is built for IndexOf to find the
                            // listed instance.
                            Artist artist = new Artist() { Id = artistId };
                            int artistIndex = AllArtists.IndexOf(artist);
                            if (0 <= artistIndex && artistIndex < AllArtists.Count)
                            {
                                artist = AllArtists[artistIndex];
                                int albumIndex = -1;
                                // The album is matched by comparing each album Id with the track's
                                // AlbumId.
                                for (int i = 0; i < artist.Count; i++)
                                {
                                    if (artist.Albums[i].Id.Equals(track.AlbumId))
                                    {
                                        albumIndex = i;
                                        break;
                                    }
                                }

                                if (0 <= albumIndex && albumIndex < artist.Count)
                                {
                                    Album album = artist.Albums[albumIndex];
                                    // This removes from the album's own Tracks on the worker
                                    // thread; only CurrentTracks, AllArtists and the Albums list
                                    // are changed through the dispatcher.
                                    album.Tracks.Remove(track);
                                    // CurrentTracks is a separate list, so the grid row is removed
                                    // only when that album is the one on show.
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (IsAlbumSelected && CurrentAlbum.Id == track.AlbumId)
                                        {
                                            CurrentTracks.Remove(track);
                                        }
                                    }));

                                    // An album left with no tracks is uncounted from its genre and
                                    // removed; Dispatcher.Invoke waits for the UI thread, so the
                                    // artist's Count read next already reflects that removal.
                                    if (album.Count <= 0)
                                    {
                                        CheckGenreList(album.Genre);
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            artist.Albums.Remove(album);
                                        }));

                                        if (artist.Count <= 0)
                                        {
                                            Dispatcher.Invoke(new Action(() =>
                                            {
                                                AllArtists.Remove(artist);
                                            }));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.Log("Database_Tab.RemoveMusicPath.DoWorkEventHandler(s,e)", ex);
                        }
                    });
                // Re-enables on the UI thread once the removal has finished or failed.
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object sender, RunWorkerCompletedEventArgs e) =>
                {
                    IsEnabled = true;
                });

                bw.RunWorkerAsync();
                // Disabling after RunWorkerAsync still comes first, because RunWorkerCompleted is
                // posted to this UI thread and cannot run until this handler returns.
                this.IsEnabled = false;
            }
            catch (Exception e)
            {
                ErrorLogger.Log("Database_Tab.RemoveMusicPath(e)", e);
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Mirrors the tree's selection into SelectedValue, which in turn fills the editors.
        /// </summary>
        private void MusicList_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                SelectedValue = ((TreeView)sender).SelectedValue;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.MusicList_SelectedItemChanged(s,e)", ex);
            }
        }

        /// <summary>
        /// The Delete key runs the same path as the delete button, including its confirmation box.
        /// </summary>
        private void musicList_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    DeleteItem_Click(sender, null);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.musicList_KeyUp(s,e)", ex);
            }
        }

        /// <summary>
        /// Switches the editor to a blank album; SaveItem_Click later inserts it through
        /// Do_InsertAlbum when its Id is negative.
        /// </summary>
        private void NewAlbumButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The last tree item is deselected so the tree no longer shows the previous item
                // as the one being edited.
                if (_lastSelectedTreeViewItem != null)
                    _lastSelectedTreeViewItem.IsSelected = false;
                SelectedValue = new Album();
                // The genre combo is set to its first entry so the new album starts with a genre
                // chosen.
                genreCombo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.NewArtistButton_Click(s,e)", ex);
            }
        }

        /// <summary>
        /// Lets the user pick a cover image file for the selected artist or album.
        /// </summary>
        private void ChangeCoverButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Proceeds when an artist is selected with a CurrentArtist, or else when an album
                // is selected with a CurrentAlbum.
                if (!IsArtistSelected || CurrentArtist == null)
                {
                    if (!IsAlbumSelected || CurrentAlbum == null)
                        return;
                }

                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                try
                {
                    // The filter text comes from translated strings; if a translation contains a
                    // stray '|', the filter's description and pattern pairs no longer match,
                    // OpenFileDialog.Filter throws ArgumentException, and the English filter below
                    // is used instead.
                    ofd.Filter = string.Format("{0} (*.jpg, *jpeg)|*.jpg; *.jpeg|{1} (*.*)|*.*", Internationalization.JPG_File_Filter, Internationalization.All_File_Filter);
                }
                catch (ArgumentException ex)
                {
                    ErrorLogger.Log("Internationalization.JPG_File_Filter; Not in correct format, see [language].xml file", ex);
                    ofd.Filter = "JPEG Image (*.jpg, *jpeg)|*.jpg; *.jpeg|All Files (*.*)|*.*";
                }

                // ShowDialog returns a nullable bool; null is treated like Cancel.
                if (ofd.ShowDialog() ?? false)
                {
                    // The new path replaces the old one through the setter, which deletes a
                    // previous temporary cover; the image is stored only when the item is saved.
                    CoverPath = ofd.FileName;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.ChangeCoverButton_Click(s,e)", ex);
            }
        }

        /// <summary>
        /// Starts an online image search for the selected artist or album, with the results handled
        /// by FetchPosters_Completed.
        /// </summary>
        private void SearchForCoverButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((IsArtistSelected && CurrentArtist != null) || (IsAlbumSelected && CurrentAlbum != null))
                {
                    StartGrabbingImages(Do_FetchPosters, FetchPosters_Completed);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.SearchForCoverButton_Click(s,e) MUSIC",ex);
            }
        }

        /// <summary>
        /// Backdrops exist only for artists, so nothing happens while an album is selected.
        /// </summary>
        private void ChangeBackdropButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsArtistSelected || CurrentArtist == null)
                    return;

                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                try
                {
                    ofd.Filter = string.Format("{0} (*.jpg, *jpeg)|*.jpg; *.jpeg|{1} (*.*)|*.*", Internationalization.JPG_File_Filter, Internationalization.All_File_Filter);
                }
                catch (ArgumentException ex)
                {
                    ErrorLogger.Log("Internationalization.JPG_File_Filter; Not in correct format, see [language].xml file", ex);
                    ofd.Filter = "JPEG Image (*.jpg, *jpeg)|*.jpg; *.jpeg|All Files (*.*)|*.*";
                }

                if (ofd.ShowDialog() ?? false)
                {
                    BackdropPath = ofd.FileName;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.ChangeBackdropButton_Click(s,e)", ex);
            }
        }

        /// <summary>
        /// Starts an online backdrop search for the selected artist, with the results handled by
        /// FetchBackdrop_Completed.
        /// </summary>
        private void SearchForBackdropButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsArtistSelected && CurrentArtist != null)
                {
                    StartGrabbingImages(Do_FetchBackdrop, FetchBackdrop_Completed);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.SearchForBackdropButton_Click(s,e) MUSIC", ex);
            }
        }

        /// <summary>
        /// Shared start-up for the image searches: a BackgroundGrabWorker limited by
        /// GRAB_IMAGE_TIMEOUT runs doWork and then finish.
        /// </summary>
        private void StartGrabbingImages(DoWorkEventHandler doWork, RunWorkerCompletedEventHandler finish)
        {
            BackgroundGrabWorker bw = new BackgroundGrabWorker(GlobalSettings.GRAB_IMAGE_TIMEOUT);
            bw.IsProgressIndeterminate = true;
            bw.ProgressTitle = Internationalization.Grabbing_Images;
            bw.ProgressLabel = Internationalization.Grabbing;
            bw.DoGrabbing += doWork;
            bw.GrabbingCompleted +=finish;

            // The control stays disabled until finish runs; both completion handlers re-enable it
            // in a finally block, so every exit path restores it.
            this.IsEnabled = false;
            bw.StartGrabbing();
        }

        /// <summary>
        /// Worker-side search: an artist is searched by name, an album by artist name plus title,
        /// and the PosterCoverResult is handed on through e.Result.
        /// </summary>
        private void Do_FetchPosters(object sender, DoWorkEventArgs e)
        {
            try
            {
                PosterCoverResult result;
                if (IsArtistSelected)
                {
                    result = Discogsv2.GetArtistImages(CurrentArtist.Name);
                }
                else
                {
                    // CurrentArtist still holds the last artist selected; if that isn't the
                    // album's owner, the owner is loaded from the database to get the right name
                    // for the search.
                    Artist currentDbArtist = CurrentArtist;
                    if (CurrentArtist.Id != CurrentAlbum.ArtistId)
                        currentDbArtist = MusicDatabase.GetArtist(CurrentAlbum.ArtistId);
                    result = Discogsv2.GetAlbumImages(currentDbArtist.Name, CurrentAlbum.Title);
                }

                // On an exception e.Result stays unset, so the completion handler reports that
                // nothing was found.
                e.Result = result;
            }
            catch (ThreadAbortException) { return; }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.Do_FetchPosters(s,e)", ex);
            }
        }

        /// <summary>
        /// Worker-side backdrop search; while no artist is selected the result stays null and the
        /// completion handler reports that nothing was found.
        /// </summary>
        private void Do_FetchBackdrop(object sender, DoWorkEventArgs e)
        {
            try
            {
                PosterCoverResult result = null;
                if (IsArtistSelected)
                {
                    result = Htbackdrops.FindBackdrops(CurrentArtist.Name);
                }

                e.Result = result;
            }
            catch (ThreadAbortException) { return; }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.Do_FetchPosters(s,e)", ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread: a cancelled search is silent, an empty one shows an info box, and
        /// otherwise the user picks an image in CoverDialog.
        /// </summary>
        private void FetchPosters_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                try
                {
                    if (e.Cancelled)
                        return;

                    PosterCoverResult result = e.Result as PosterCoverResult;
                    // A null result also covers a failed search, since Do_FetchPosters leaves
                    // e.Result unset when it catches an exception.
                    if (result == null || result.NormalImages.Count == 0)
                    {
                        WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Info_Nothing_Found + ".",
                            Internationalization.Info_Nothing_Found, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    // CoverDialog gets the full-size and the thumbnail lists; its ChosenCover
                    // becomes the new CoverPath.
                    CoverDialog cd = new CoverDialog(result.NormalImages, result.ThumbImages);
                    if (IsArtistSelected)
                    {
                        cd.Title = CurrentArtist.Name;
                    }
                    else
                    {
                        cd.Title = CurrentAlbum.Title;
                    }
                    cd.Owner = Application.Current.MainWindow;
                    // A failure while showing the dialog is logged on its own, so the outer
                    // finally still re-enables the control.
                    try
                    {
                        if (cd.ShowDialog() ?? false)
                        {
                            CoverPath = cd.ChosenCover;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.Log("Database_Tab.FetchPosters_Completed(s, e) MUSIC An error occurred while trying to show poster", ex);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("Database_Tab.Music_searchForCover_Completed(s,e)", ex);
                }
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same flow as FetchPosters_Completed, except the choice goes to BackdropPath and the
        /// dialog is always titled with the artist name.
        /// </summary>
        private void FetchBackdrop_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                try
                {
                    if (e.Cancelled)
                        return;

                    PosterCoverResult result = e.Result as PosterCoverResult;
                    if (result == null || result.NormalImages.Count == 0)
                    {
                        WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Info_Nothing_Found + ".",
                            Internationalization.Info_Nothing_Found, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    CoverDialog cd = new CoverDialog(result.NormalImages, result.ThumbImages);
                    cd.Title = CurrentArtist.Name;
                    cd.Owner = Application.Current.MainWindow;
                    try
                    {
                        if (cd.ShowDialog() ?? false)
                        {
                            BackdropPath = cd.ChosenCover;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.Log("Database_Tab.FetchBackdrop_Completed(s, e); An error occurred while trying to show backdrop", ex);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("Database_Tab.FetchFanart_Completed(s,e)", ex);
                }
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Validates the active editor and runs the matching save on a worker: Do_SaveArtist,
        /// Do_SaveAlbum, or Do_InsertAlbum for a new album.
        /// </summary>
        private void SaveItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With Ctrl+S the focused TextBox keeps focus, and TextBox.Text bindings update
                // their source only on lost focus by default, so the last typed text is pushed to
                // the model first.
                UpdateSource();

                // Stays false when nothing valid is selected, in which case no worker starts and
                // the control stays enabled.
                bool work = false;
                BackgroundWorker bw = new BackgroundWorker();
                if (IsArtistSelected && CurrentArtist != null)
                {
                    // An artist without a name is refused with a message and nothing is saved.
                    if (string.IsNullOrEmpty(CurrentArtist.Name))
                    {
                        WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Empty_Name_Msg,
                            Internationalization.Error_Empty_Name, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    bw.DoWork += new DoWorkEventHandler(Do_SaveArtist);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SaveArtist_Completed);
                    work = true;
                }
                else if (IsAlbumSelected && CurrentAlbum != null)
                {
                    if (string.IsNullOrEmpty(CurrentAlbum.Title))
                    {
                        WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Empty_Title_Msg,
                            Internationalization.Error_Empty_Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    // A new album that isn't tied to a stored artist needs a typed artist name,
                    // because Do_InsertAlbum creates the artist from NewAlbumEnteredArtist.
                    if (CurrentAlbum.Id < 0 && CurrentAlbum.ArtistId < 0 && string.IsNullOrWhiteSpace(NewAlbumEnteredArtist))
                    {
                        WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Empty_Artist_Msg,
                            Internationalization.Error_Empty_Artist, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    // Every track needs a path and there must be at least one; AllTracksHavePath
                    // returns false for a null list, so Count is never read on null.
                    if (!AllTracksHavePath() || CurrentTracks.Count == 0)
                    {
                        WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Track_Path,
                            Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    // Commits any open grid row edit so the worker sees the final values when it
                    // copies CurrentTracks.
                    trackDataList.CommitEdit(DataGridEditingUnit.Row, true);
                    // A negative album Id marks an album not yet stored, which is inserted; any
                    // other Id is updated in place.
                    if (CurrentAlbum.Id < 0)
                    {
                        bw.DoWork += new DoWorkEventHandler(Do_InsertAlbum);
                    }
                    else
                    {
                        bw.DoWork += new DoWorkEventHandler(Do_SaveAlbum);
                    }
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SaveAlbum_Completed);
                    work = true;
                }

                if (work)
                {
                    this.IsEnabled = false;
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.SaveItem_Click(s,e)", ex);
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Saves an edited artist; e.Result tells SaveArtist_Completed what happened: true means
        /// the name is unchanged, false means renamed in place, and an Artist means merged into
        /// that artist.
        /// </summary>
        private void Do_SaveArtist(object sender, DoWorkEventArgs e)
        {
            try
            {
                List<Artist> other = null;
                // The database is searched only when the name changed, looking for another artist
                // that already has the new name.
                if (!_actualCurrentArtist.Name.Equals(CurrentArtist.Name))
                    other = MusicDatabase.GetArtistsByName(false, CurrentArtist.Name);

                // Only the first match is checked: no match, or a match with this artist's own Id,
                // means a plain save.
                if (other == null || other.Count == 0 || other[0].Id.Equals(CurrentArtist.Id))
                {
                    e.Result = false;
                    if (_actualCurrentArtist.Name.Equals(CurrentArtist.Name))
                        e.Result = true;
                    // The edited name is copied onto the tree's instance, which is then stored
                    // together with the current cover and backdrop paths.
                    _actualCurrentArtist.Name = CurrentArtist.Name;
                    MusicDatabase.SaveArtist(_actualCurrentArtist, CoverPath, BackdropPath);

                    // The paths are read back from the saved artist so the editor shows what was
                    // stored.
                    CoverPath = _actualCurrentArtist.PosterPath;
                    BackdropPath = _actualCurrentArtist.BackdropPath;
                }
                else
                {
                    // Merge path: each of this artist's albums whose title matches one of the
                    // other artist's albums, ignoring case, has its tracks moved across and is
                    // removed. Example: "Live" and "Demo" against an existing "LIVE" moves Live's
                    // tracks into LIVE, removes Live at index 0, and i steps back so Demo, now at
                    // index 0, is checked next.
                    Artist artist = other[0];
                    for (int i = 0; i < CurrentArtist.Count; i++)
                    {
                        Album albumTmp = CurrentArtist.Albums[i];
                        foreach (Album album in artist.Albums)
                        {
                            if (album.Title.Equals(albumTmp.Title, StringComparison.OrdinalIgnoreCase))
                            {
                                MusicDatabase.MoveTracksToAlbum(albumTmp, album);
                                CheckGenreList(albumTmp.Genre);
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // Dispatcher.Invoke waits for the UI thread, so the lambda
                                    // reads i before the decrement below and the removal is
                                    // finished before the loop goes on.
                                    CurrentArtist.Albums.RemoveAt(i);
                                }));
                                i--;
                                break;
                            }
                        }
                    }
                    // Albums with no title match move to the other artist as a whole.
                    MusicDatabase.MoveAlbumsToArtist(CurrentArtist, artist);
                    e.Result = artist;
                }
            }
            catch (ThreadAbortException) { return; }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.Do_SaveArtist(s,e)", ex);
            }
        }

        /// <summary>
        /// Saves an edited album; e.Result is true when the title is unchanged, so
        /// SaveAlbum_Completed skips the tree refresh, and otherwise it is the owning artist.
        /// </summary>
        private void Do_SaveAlbum(object sender, DoWorkEventArgs e)
        {

            try
            {
                Artist currentArtist = null;
                // The owning artist is found in the tree by ArtistId; it becomes the result and is
                // the artist searched in the merge branch.
                foreach (Artist tmpArtist in AllArtists)
                {
                    if (tmpArtist.Id == CurrentAlbum.ArtistId)
                    {
                        currentArtist = tmpArtist;
                        break;
                    }
                }

                {
                    List<Album> other = null;
                    // The database is searched only when the title changed, looking for another
                    // album of the same artist that already has the new title.
                    if (!_actualCurrentAlbum.Title.Equals(CurrentAlbum.Title))
                        other = MusicDatabase.GetAlbumsForByTitle(false, CurrentAlbum.ArtistId, CurrentAlbum.Title);

                    // No match, or a match with this album's own Id, means an update in place;
                    // otherwise the album is merged into the one found.
                    if (other == null || other.Count == 0 || other[0].Id.Equals(CurrentAlbum.Id))
                    {
                        if (_actualCurrentAlbum.Title.Equals(CurrentAlbum.Title))
                            e.Result = true;

                        // Handle Genre
                        if (_actualCurrentAlbum.Genre.Id != CurrentAlbum.Genre.Id)
                        {
                            //remove old one, add new one!
                            int index = -1;
                            // newGenre receives the entry matching the newly chosen genre, and index
                            // the position of the previous genre. The first gains a use; the
                            // second loses one and is dropped at zero.
                            Genre newGenre = null;

                            // A single pass over AllGenres finds both entries and stops once both
                            // are known.
                            for (int i = 0; i < AllGenres.Count; i++)
                            {
                                Genre genre = AllGenres[i];
                                if (genre.Id == CurrentAlbum.Genre.Id)
                                    newGenre = genre;
                                else if (genre.Id == _actualCurrentAlbum.Genre.Id)
                                    index = i;

                                if (index != -1 && newGenre != null)
                                    break;
                            }

                            // Example: an album moving from a genre with Count 1 to one with Count
                            // 5 leaves 6 and 0, and the emptied genre is removed on the UI thread.
                            // If the new genre isn't listed, no count changes at all.
                            if (newGenre != null)
                            {
                                newGenre.Count++;
                                if (0 <= index && index < AllGenres.Count)
                                {
                                    AllGenres[index].Count--;
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (AllGenres[index].Count <= 0)
                                            AllGenres.RemoveAt(index);
                                    }));
                                }
                            }
                        }

                        // Only genre, title and year are copied onto the stored instance; track
                        // changes go to SaveAlbum as a separate list.
                        _actualCurrentAlbum.Genre = CurrentAlbum.Genre;
                        _actualCurrentAlbum.Title = CurrentAlbum.Title;
                        _actualCurrentAlbum.Year = CurrentAlbum.Year;
                        // A new List is passed so the database call gets a snapshot rather than
                        // the grid's bound collection.
                        MusicDatabase.SaveAlbum(_actualCurrentAlbum, new List<Track>(CurrentTracks), CoverPath);
                        if (_isTempCoverFile && !FileUtil.DeleteTempFile(CoverPath))
                            ErrorLogger.LogWarning("Database_Tab.Do_SaveAlbum(s,e);\nCouldn't delete temporary file: " + CoverPath);
                        // The editor's cover is reset to the path the saved album now holds.
                        CoverPath = _actualCurrentAlbum.CoverPath;
                        // Leaves the true set above in place, so an unchanged title still skips
                        // the tree refresh.
                        if (e.Result == null)
                            e.Result = currentArtist;
                    }
                    else
                    {
                        // Merge path: the existing album with the new title is found among the
                        // artist's albums and receives this album's tracks.
                        Album other_album = null;
                        foreach (Album album in currentArtist.Albums)
                        {
                            if (other[0].Id == album.Id)
                            {
                                other_album = album;
                                break;
                            }
                        }

                        CheckGenreList(CurrentAlbum.Genre);
                        MusicDatabase.MoveTracksToAlbum(CurrentAlbum, other_album);
                        // Pointing _actualCurrentAlbum at the target makes its Id differ from
                        // CurrentAlbum's, which tells SaveAlbum_Completed to drop the merged album
                        // from the tree.
                        _actualCurrentAlbum = other_album;
                        e.Result = currentArtist;
                    }
                }
            }
            catch (ThreadAbortException) { return; }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.Do_SaveAlbum(s,e)", ex);
            }
        }

        /// <summary>
        /// Stores a new album with its tracks, creating its artist first when needed, and selects
        /// the result in the tree itself.
        /// </summary>
        private void Do_InsertAlbum(object sender, DoWorkEventArgs e)
        {
            try
            {
                TreeViewItem artistItem = null;
                TreeViewItem albumItem = null;
                // A negative ArtistId means the album isn't tied to a stored artist, so a new
                // artist is created from NewAlbumEnteredArtist.
                if (CurrentAlbum.ArtistId < 0)
                {
                    Artist artist = new Artist(-1, NewAlbumEnteredArtist);
                    // The image search is started on the UI thread; its handler fills PosterPath
                    // and BackdropPath on the same artist object that is inserted below.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        BackgroundGrabWorker bw = new BackgroundGrabWorker(GlobalSettings.GRAB_IMAGE_TIMEOUT);
                        bw.IsProgressIndeterminate = true;
                        bw.ProgressTitle = Internationalization.Grabbing_Images;
                        bw.ProgressLabel = Internationalization.Grabbing;
                        bw.DoGrabbing += new DoWorkEventHandler((object s, DoWorkEventArgs args) =>
                        {
                            artist.PosterPath = Discogsv2.GetArtistImage(artist.Name);
                            artist.BackdropPath = Htbackdrops.FindBackdrop(artist.Name);
                        });
                        bw.StartGrabbing();
                    }));

                    MusicDatabase.InsertArtist(artist);

                    Dispatcher.Invoke(new Action(() =>
                    {
                        AllArtists.Add(artist);
                    }));

                    // The container can be null when the tree hasn't generated it; the selection
                    // step at the end then does nothing.
                    artistItem = artistTree.ItemContainerGenerator.ContainerFromItem(artist) as TreeViewItem;

                    // The album takes the Id the artist has after InsertArtist, and receives the
                    // grid's tracks and the current cover before it is stored.
                    CurrentAlbum.ArtistId = artist.Id;
                    CurrentAlbum.Tracks = CurrentTracks;
                    CurrentAlbum.CoverPath = CoverPath;
                    MusicDatabase.InsertAlbum(CurrentAlbum);
                    if (CurrentAlbum.Tracks != null)
                    {
                        foreach (Track track in CurrentAlbum.Tracks)
                        {
                            // Each track is given the Id the album has after InsertAlbum, so it is
                            // stored under that album.
                            track.AlbumId = CurrentAlbum.Id;
                            MusicDatabase.InsertTrack(track);
                        }
                    }
                    if (_isTempCoverFile && !FileUtil.DeleteTempFile(CoverPath))
                        ErrorLogger.LogWarning("Database_Tab.Do_InsertAlbum(s,e);\nCouldn't delete temporary file: " + CoverPath);
                    // From here on the inserted object is the actual album, so later saves and
                    // deletes address it.
                    _actualCurrentAlbum = CurrentAlbum;

                    Dispatcher.Invoke(new Action(() =>
                    {
                        artist.Albums.Add(_actualCurrentAlbum);
                    }));

                    // The new artist has exactly one album, so its container is at index 0.
                    if (artistItem != null)
                        albumItem = artistItem.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                }
                else
                {
                    // Existing artist path: the owner is found in the tree by ArtistId and may be
                    // missing, in which case only the database is updated.
                    Artist currentArtist = null;
                    foreach (Artist tmpArtist in AllArtists)
                    {
                        if (tmpArtist.Id == CurrentAlbum.ArtistId)
                        {
                            currentArtist = tmpArtist;
                            break;
                        }
                    }

                    if (currentArtist != null)
                        artistItem = artistTree.ItemContainerGenerator.ContainerFromItem(currentArtist) as TreeViewItem;

                    // The title is always checked here, since a new album may share its title with
                    // an album the artist already has.
                    List<Album> other = MusicDatabase.GetAlbumsForByTitle(false, CurrentAlbum.ArtistId, CurrentAlbum.Title);
                    if (other == null || other.Count == 0 || other[0].Id.Equals(CurrentAlbum.Id))
                    {
                        CurrentAlbum.Tracks = CurrentTracks;
                        CurrentAlbum.CoverPath = CoverPath;
                        MusicDatabase.InsertAlbum(CurrentAlbum);
                        if (CurrentAlbum.Tracks != null)
                        {
                            foreach (Track track in CurrentAlbum.Tracks)
                            {
                                track.AlbumId = CurrentAlbum.Id;
                                MusicDatabase.InsertTrack(track);
                            }
                        }
                        if (_isTempCoverFile && !FileUtil.DeleteTempFile(CoverPath))
                            ErrorLogger.LogWarning("Database_Tab.Do_InsertAlbum(s,e);\nCouldn't delete temporary file: " + CoverPath);
                        _actualCurrentAlbum = CurrentAlbum;

                        Dispatcher.Invoke(new Action(() =>
                        {
                            if (currentArtist != null)
                                currentArtist.Albums.Add(_actualCurrentAlbum);
                        }));
                    }
                    else
                    {
                        // Merge path: the existing album's tracks plus the grid's tracks are saved
                        // together under the existing album; if that album isn't in the tree, the
                        // list stays null.
                        Album other_album = null;
                        foreach (Album album in currentArtist.Albums)
                        {
                            if (other[0].Id == album.Id)
                            {
                                other_album = album;
                                break;
                            }
                        }

                        _actualCurrentAlbum = other_album;
                        List<Track> list = null;
                        if (other_album != null)
                        {
                            list = new List<Track>(other_album.Tracks);
                            list.AddRange(CurrentTracks);
                        }

                        MusicDatabase.SaveAlbum(_actualCurrentAlbum, list, CoverPath);
                        if (_isTempCoverFile && !FileUtil.DeleteTempFile(CoverPath))
                            ErrorLogger.LogWarning("Database_Tab.Do_InsertAlbum(s,e);\nCouldn't delete temporary file: " + CoverPath);
                    }

                    if (artistItem != null)
                        albumItem = artistItem.ItemContainerGenerator.ContainerFromItem(_actualCurrentAlbum) as TreeViewItem;
                }

                // Do_InsertAlbum sets no e.Result, so SaveAlbum_Completed returns at once and this
                // is the only tree refresh after an insert.
                Dispatcher.Invoke(new Action(() =>
                {
                    if (artistItem != null)
                    {
                        artistItem.IsExpanded = true;
                        if (albumItem != null)
                            albumItem.IsSelected = true;
                        else
                            artistItem.IsSelected = true;
                    }
                }));
            }
            catch (ThreadAbortException) { return; }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.Do_SaveAlbum(s,e)", ex);
            }
        }

        /// <summary>
        /// UI-side end of Do_SaveArtist: after a rename or a merge, the artist list is updated and
        /// the resulting artist is expanded and selected.
        /// </summary>
        private void SaveArtist_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                try
                {
                    // A true result means the name didn't change, so the tree needs no update.
                    if (e.Result is bool && (bool)e.Result)
                        return;

                    // A merge result is the target artist, which is taken out and put back;
                    // otherwise the renamed original is used.
                    Artist artist = e.Result as Artist;
                    if (artist == null)
                        artist = _actualCurrentArtist;
                    else
                        AllArtists.Remove(artist);

                    // Removing the edited artist and adding the result lets the collection place
                    // that artist afresh after the change.
                    AllArtists.Remove(CurrentArtist);
                    AllArtists.Add(artist);

                    TreeViewItem item = artistTree.ItemContainerGenerator.ContainerFromItem(artist) as TreeViewItem;
                    if (item != null)
                    {
                        item.IsSelected = true;
                        item.IsExpanded = true;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("Database_Tab.SaveArtist_Completed(s,e)", ex);
                }
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// UI-side end of Do_SaveAlbum: after a rename or a merge, the owning artist is expanded
        /// and the album, or else the artist, is selected.
        /// </summary>
        private void SaveAlbum_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                try
                {
                    // True means the title didn't change; a null result comes from Do_InsertAlbum
                    // or a failure, and both skip the refresh.
                    if (e.Result is bool && (bool)e.Result)
                        return;
                    Artist artist = e.Result as Artist;
                    if (artist == null)
                        return;

                    Album newCurAlbum = _actualCurrentAlbum;

                    int artistIndex = AllArtists.IndexOf(artist);
                    if (0 <= artistIndex && artistIndex < AllArtists.Count)
                    {
                        // Differing Ids mean the edited album was merged into another, so its
                        // entry is removed from the artist.
                        if (!_actualCurrentAlbum.Id.Equals(CurrentAlbum.Id))
                            AllArtists[artistIndex].Albums.Remove(CurrentAlbum);
                        TreeViewItem artistItem = artistTree.ItemContainerGenerator.ContainerFromItem(artist) as TreeViewItem;
                        if (artistItem != null)
                        {
                            artistItem.IsExpanded = true;
                            // virtualized, so container for album is not auto generated
                            TreeViewItem albumItem = artistItem.ItemContainerGenerator.ContainerFromItem(newCurAlbum) as TreeViewItem;
                            if (albumItem != null)
                                albumItem.IsSelected = true;
                            else
                                artistItem.IsSelected = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("Database_Tab.SaveAlbum_Completed(s,e)", ex);
                }
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Deletes the selected artist or album after a Yes in the confirmation box; declining
        /// leaves the worker unused.
        /// </summary>
        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool work = false;
                BackgroundWorker bw = new BackgroundWorker();
                if (IsArtistSelected && CurrentArtist != null)
                {
                    bw.DoWork += new DoWorkEventHandler(Do_DeleteArtist);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DeleteArtist_Completed);
                    work = true;
                }
                else if (IsAlbumSelected && CurrentAlbum != null)
                {
                    bw.DoWork += new DoWorkEventHandler(Do_DeleteAlbum);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DeleteAlbum_Completed);
                    work = true;
                }

                if (work && WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Warning_Delete_Item_Msg,
                    Internationalization.Warning_Delete_Item, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    this.IsEnabled = false;
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.DeleteItem_Click(s,e) MUSIC", ex);
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Deletes the artist on the worker; the tree index is taken before the deletion and passed
        /// on to DeleteArtist_Completed, which removes it at that index.
        /// </summary>
        private void Do_DeleteArtist(object sender, DoWorkEventArgs e)
        {
            try
            {
                int index = AllArtists.IndexOf(CurrentArtist);
                MusicDatabase.DeleteArtist(CurrentArtist.Id, true);
                e.Result = index;

                // Each of the artist's albums lowers its genre's count, and emptied genres are
                // removed.
                foreach (Album album in CurrentArtist.Albums)
                {
                    CheckGenreList(album.Genre);
                }
            }
            catch (ThreadAbortException) { return; }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.Do_DeleteArtist(s,e)", ex);
            }
        }

        private void Do_DeleteAlbum(object sender, DoWorkEventArgs e)
        {
            try
            {
                MusicDatabase.DeleteAlbum(CurrentAlbum.Id, CurrentAlbum.ArtistId, true);
                // A null result makes DeleteAlbum_Completed remove the whole artist node, false
                // (a failure) leaves the tree as it is; otherwise only the album goes.
                e.Result = MusicDatabase.GetArtist(_actualCurrentAlbum.ArtistId);
                // The genre count is lowered after the database delete, for both outcomes of the
                // artist lookup above.
                CheckGenreList(CurrentAlbum.Genre);
            }
            catch (ThreadAbortException) { return; }
            catch (Exception ex)
            {
                e.Result = false;
                ErrorLogger.Log("Database_Tab.Do_DeleteAlbum(s,e)", ex);
            }
        }

        /// <summary>
        /// A null result from a failed Do_DeleteArtist makes the cast throw; that exception is
        /// logged and the finally block still re-enables the control.
        /// </summary>
        private void DeleteArtist_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                try
                {
                    int index = (int)e.Result;
                    RemoveAndSelectNextArtist(index);
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("Database_Tab.DeleteArtist_Completed(s,e)", ex);
                }
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Chooses between removing the whole artist node (null result), only the album node (an
        /// Artist result), or nothing (false from a failure).
        /// </summary>
        private void DeleteAlbum_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                try
                {
                    if (e.Result is bool)
                        return;
                    // The artist is found by _actualCurrentAlbum's ArtistId, because the result
                    // object need not be the instance in the tree.
                    int artistIndex = -1;
                    for (int i = 0; i < AllArtists.Count; i++)
                    {
                        if (AllArtists[i].Id.Equals(_actualCurrentAlbum.ArtistId))
                        {
                            artistIndex = i;
                            break;
                        }
                    }

                    if (0 <= artistIndex && artistIndex < AllArtists.Count)
                    {
                        if (e.Result == null)
                        {
                            RemoveAndSelectNextArtist(artistIndex);
                        }
                        else
                        {
                            int albumIndex = AllArtists[artistIndex].Albums.IndexOf(_actualCurrentAlbum);
                            RemoveAndSelectNextAlbum(artistIndex, albumIndex);
                        }
                    }
                    else
                    {
                        // When the artist isn't in the tree, the selection is cleared so the
                        // editor stops showing the deleted album.
                        SelectedValue = null;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("Database_Tab.DeleteAlbum_Completed(s,e)", ex);
                }
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Removes the artist at artistIndex and selects the one that moves into its place, or the
        /// one before when the last was removed. Example with five artists: deleting index 1
        /// selects the new index 1; deleting index 4 selects index 3; deleting the only artist
        /// clears SelectedValue.
        /// </summary>
        private void RemoveAndSelectNextArtist(int artistIndex)
        {
            int index = artistIndex;
            if (index >= AllArtists.Count - 1)
                index--;
            AllArtists.RemoveAt(artistIndex);
            if (0 <= index && index < AllArtists.Count)
            {
                // Selecting the container raises the tree's selection change, which sets
                // SelectedValue; when no container exists the selection is cleared directly.
                TreeViewItem artistItem = artistTree.ItemContainerGenerator.ContainerFromIndex(index) as TreeViewItem;
                if (artistItem != null)
                    artistItem.IsSelected = true;
                else
                    SelectedValue = null;
            }
            else
                SelectedValue = null;
        }

        /// <summary>
        /// Same rule as RemoveAndSelectNextArtist one level down; a negative albumIndex does
        /// nothing, and removing an artist's last album removes the artist too.
        /// </summary>
        private void RemoveAndSelectNextAlbum(int artistIndex, int albumIndex)
        {
            if (albumIndex < 0)
                return;

            int index = albumIndex;
            // The neighbour index is worked out before removal against the old count. Example:
            // three albums, deleting index 2 gives index 1; deleting index 0 keeps index 0, which
            // after removal is the former second album.
            if (index >= AllArtists[artistIndex].Count - 1)
                index--;
            AllArtists[artistIndex].Albums.RemoveAt(albumIndex);
            if (AllArtists[artistIndex].Count == 0)
            {
                RemoveAndSelectNextArtist(artistIndex);
                return;
            }

            if (0 <= index && index < AllArtists[artistIndex].Count)
            {
                TreeViewItem artistItem = artistTree.ItemContainerGenerator.ContainerFromIndex(artistIndex) as TreeViewItem;
                if (artistItem != null)
                {
                    // An album container may not exist, since child containers are generated only
                    // as needed; the artist is selected instead.
                    TreeViewItem tvi = artistItem.ItemContainerGenerator.ContainerFromIndex(index) as TreeViewItem;
                    if (tvi != null)
                        tvi.IsSelected = true;
                    else
                        artistItem.IsSelected = true;
                }
                else
                    SelectedValue = null;
            }
            else
                SelectedValue = null;
        }

        /// <summary>
        /// Opens the genre manager with a copy of AllGenres, so the dialog's edits don't touch the
        /// bound list until it is confirmed.
        /// </summary>
        private void ManageGenreButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SortedObservableCollection<Genre> availableGenres = new SortedObservableCollection<Genre>();
                foreach (Genre g in AllGenres)
                    availableGenres.Add(g);

                _mgGenre = new ManageGenreDialog(availableGenres);
                _mgGenre.Owner = Application.Current.MainWindow;

                if (_mgGenre.ShowDialog() ?? false)
                {
                    // The progress dialog is built and the worker started before ShowDialog,
                    // because ShowDialog blocks here until GenreDeletion_Completed closes the
                    // dialog.
                    _deleteGenreProgress = new ProgressDialog();
                    _deleteGenreProgress.ProgressTitle = Internationalization.Manage_Genres;
                    _deleteGenreProgress.Owner = Application.Current.MainWindow;
                    _deleteGenreProgress.Closed += new EventHandler(DeletingGenre_Closed);
                    StartGenreDeleting();
                    _deleteGenreProgress.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.ManageGenreButton_Click(s,e) MUSIC",ex);
            }
        }

        /// <summary>
        /// Compares AllGenres with the dialog's list: listed genres the dialog dropped are deleted
        /// on the worker, and genres the dialog added are inserted right away. Example: AllGenres
        /// Rock, Pop, Jazz and dialog Rock, Jazz, Blues deletes Pop and inserts Blues.
        /// </summary>
        private void StartGenreDeleting()
        {
            try
            {
                List<Genre> genresToDelete = new List<Genre>(AllGenres);
                // Genres kept by the dialog are removed from both lists, and i steps back after
                // each removal so the next item isn't skipped.
                for (int i = 0; i < genresToDelete.Count; i++)
                {
                    Genre g = genresToDelete[i];
                    if (_mgGenre.AvailableGenres.Contains(g))
                    {
                        genresToDelete.Remove(g);
                        _mgGenre.AvailableGenres.Remove(g);
                        i--;
                    }
                }

                // What remains in AvailableGenres is new, so it is stored and added on the UI
                // thread.
                foreach (Genre g in _mgGenre.AvailableGenres)
                {
                    MusicDatabase.InsertGenre(g);
                    AllGenres.Add(g);
                }

                // The progress maximum is the sum of the doomed genres' album counts. Example: Pop
                // with Count 7 and Ska with Count 2 gives 9.
                int progressMax = 0;
                foreach (Genre g in genresToDelete)
                    progressMax += g.Count;
                _deleteGenreProgress.ProgressMaximum = progressMax;

                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;
                bw.DoWork += new DoWorkEventHandler(Do_GenreDeletion);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GenreDeletion_Completed);
                bw.ProgressChanged += new ProgressChangedEventHandler(GenreDeletion_ProgressChanged);
                // The list to delete travels as the worker argument rather than through a field.
                bw.RunWorkerAsync(genresToDelete);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.GenreDeletion_Starting(s,e) MUSIC", ex);
            }
        }

        /// <summary>
        /// Closing the progress dialog stops Do_GenreDeletion at its next check.
        /// </summary>
        private void DeletingGenre_Closed(object sender, EventArgs e)
        {
            _isGenreDeleting = false;
        }

        /// <summary>
        /// For each genre to delete, removes every album of that genre from the tree and the
        /// database, then artists left with no albums, then the genre itself.
        /// </summary>
        private void Do_GenreDeletion(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker bw = sender as BackgroundWorker;
                // Set here on the worker, so a dialog closed before this line runs does not stop
                // the deletion.
                _isGenreDeleting = true;
                int cnt = 0;
                int artistIndex = -1;
                List<Genre> list = e.Argument as List<Genre>;
                foreach (Genre genre in list)
                {
                    try
                    {
                        if (!_isGenreDeleting)
                            return;

                        // A snapshot of the artists that have an album in this genre, so removals
                        // from AllArtists during the loop don't disturb the enumeration.
                        List<Artist> artists = new List<Artist>(AllArtists.Where((Artist a) =>
                        {
                            return a.Albums.Where((Album al) => { return al.Genre != null && al.Genre.Id == genre.Id; })
                                .Select((Album al) => { return al.ArtistId; }).Contains(a.Id);
                        }));

                        foreach (Artist artist in artists)
                        {
                            if (!_isGenreDeleting)
                                return;

                            // Progress counts artists handled so far, reported before each
                            // artist's albums are processed.
                            bw.ReportProgress(cnt);

                            artistIndex = AllArtists.IndexOf(artist);
                            // If the artist album's were unknown, the artist wasn't added at all, so then skip this, although that shouldn't happen at all
                            if (artistIndex < 0)
                            {
                                cnt++;
                                continue;
                            }

                            // Starts from the artist's Count and goes down once per deleted album,
                            // to tell whether the artist ends up empty.
                            int albumsLeft = artist.Count;
                            for (int albumIndex = 0; albumIndex < artist.Albums.Count; albumIndex++)
                            {
                                Album album = artist.Albums[albumIndex];
                                if (album.Genre.Id == genre.Id)
                                {
                                    bw.ReportProgress(cnt, string.Format("{0}: {1} ({2})", Internationalization.Warning_Delete_Genre, genre.Name, album.Title));
                                    // Removal happens on the UI thread; if the album being deleted
                                    // is the one on show, RemoveAndSelectNextAlbum also moves the
                                    // selection to a neighbour.
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (IsAlbumSelected && CurrentAlbum != null && CurrentAlbum.Equals(album))
                                        {
                                            RemoveAndSelectNextAlbum(artistIndex, albumIndex);
                                        }
                                        else
                                        {
                                            AllArtists[artistIndex].Albums.RemoveAt(albumIndex);
                                        }
                                    }));

                                    // Database deletion follows the tree removal, with the same
                                    // call shape as Do_DeleteAlbum.
                                    MusicDatabase.DeleteAlbum(album.Id, album.ArtistId, true);
                                    albumsLeft--;
                                    albumIndex--; // after removing album, next one will have index of the current
                                }
                            }

                            // All albums of the artist were removed, so the artist is gone too
                            if (albumsLeft <= 0)
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    if (IsArtistSelected && CurrentArtist != null && CurrentArtist.Equals(artist))
                                    {
                                        RemoveAndSelectNextArtist(artistIndex);
                                    }
                                    else
                                    {
                                        // The removal of its last album may have taken the
                                        // artist already, so it is removed by itself, not by index.
                                        AllArtists.Remove(artist);
                                    }
                                }));
                                MusicDatabase.DeleteArtist(artist.Id, false);
                            }

                            cnt++;
                        }

                        // The genre leaves the bound list on the UI thread and then the database,
                        // once all of its albums are done.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            AllGenres.Remove(genre);
                        }));
                        MusicDatabase.DeleteGenre(genre.Id);
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged per genre, so the loop carries on with the next one.
                        ErrorLogger.Log("Database_Tab.Do_GenreDeletion(s, e); An error occurred while trying to delete music genre", ex);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.Do_GenreDeletion(s,e) MUSIC", ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread; the bar is shown one ahead of the count reported. Example: the
        /// first report of 0 shows 1.
        /// </summary>
        private void GenreDeletion_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                _deleteGenreProgress.ProgressValue = e.ProgressPercentage + 1;
                // Only reports that carry a string change the label; the plain count reports leave
                // it as it was.
                if (!string.IsNullOrEmpty(e.UserState as string))
                    _deleteGenreProgress.ProgressLabel = e.UserState.ToString();
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.GenreDeletion_ProgressChanged(s,e) MUSIC", ex);
            }
        }

        /// <summary>
        /// Closes the progress dialog if the user hasn't already, then repairs the album editor's
        /// genre choice.
        /// </summary>
        private void GenreDeletion_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (_deleteGenreProgress.Visibility == Visibility.Visible)
                {
                    _deleteGenreProgress.Close();
                }
                _deleteGenreProgress = null;

                if (IsAlbumSelected)
                {
                    // When the current album's genre is missing, has Id -1, or the combo has no
                    // selection (for example because the genre was just deleted), the first combo
                    // entry is chosen.
                    if (CurrentAlbum == null || CurrentAlbum.Genre == null || CurrentAlbum.Genre.Id == -1 || genreCombo.SelectedIndex == -1)
                    {
                        genreCombo.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.GenreDeletion_Completed(s,e) MUSIC", ex);
            }
        }

        /// <summary>
        /// Blocks any typed input containing a character that isn't a digit. Example: "12" passes,
        /// while "1a" or "-" is rejected.
        /// </summary>
        private void DecimalBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                e.Handled = false;
                foreach (char c in e.Text.ToCharArray())
                    e.Handled = e.Handled || !Char.IsDigit(c);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.DecimalBox_PreviewTextInput(s,e)", ex);
            }
        }

        /// <summary>
        /// Accepts input only if the resulting text parses as a number no greater than 10. The new
        /// text is built by removing the first occurrence of the selected text and appending the
        /// input at the end. Example: "7.5" with "5" selected plus "8" gives "7.8", which is
        /// accepted; "10" plus "1" gives "101", which is rejected.
        /// </summary>
        private void DoubleBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                TextBox tb = sender as TextBox;
                int index = tb.Text.IndexOf(tb.SelectedText);
                string text = tb.Text;
                // With nothing selected, SelectedText is empty, IndexOf returns 0 and the removal
                // of zero characters changes nothing.
                if (index >= 0)
                    text = text.Remove(index, tb.SelectedText.Length);
                text += e.Text;

                double d;
                // "." is replaced by the current culture's decimal separator so a dot is accepted
                // under cultures that use a comma.
                e.Handled = !double.TryParse(text.Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out d) || d > 10;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.DoubleBox_PreviewTextInput(s,e)", ex);
            }
        }

        /// <summary>
        /// False for a null list or any track with an empty path; an empty list counts as true,
        /// which is why SaveItem_Click also checks Count. A caught exception also yields true.
        /// </summary>
        private bool AllTracksHavePath()
        {
            try
            {
                if (CurrentTracks == null)
                    return false;
                else
                {
                    foreach (Track track in CurrentTracks)
                    {
                        if (string.IsNullOrEmpty(track.Path))
                            return false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.AllTracksHavePath()", ex);
            }
            return true;
        }

        /// <summary>
        /// Case-insensitive search of the grid's tracks for a path; tracks with no path are
        /// skipped, and a null list gives false.
        /// </summary>
        private bool IsInTrackList(string path)
        {
            try
            {
                if (CurrentTracks == null)
                    return false;
                else
                {
                    foreach (Track track in CurrentTracks)
                    {
                        if (!string.IsNullOrEmpty(track.Path) && track.Path.ToLower().Equals(path.ToLower()))
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.IsInTrackList(p)", ex);
            }
            return false;
        }

        /// <summary>
        /// Looks in the album's own Tracks, which hold the saved tracks while the grid holds its
        /// own copy; a null list or null path throws, is logged, and gives false.
        /// </summary>
        private bool WasInTrackList(string path)
        {
            try
            {
                foreach (Track track in CurrentAlbum.Tracks)
                {
                    if (track.Path.ToLower().Equals(path.ToLower()))
                        return true;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.WasInTrackList(p)", ex);
            }
            return false;
        }

        /// <summary>
        /// The path column has no text editing; once its edit is prepared the row is committed, and
        /// TrackList_BeginningEdit has already set the path from a file dialog.
        /// </summary>
        private void TrackList_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            try
            {
                if (track_path.Equals(e.Column))
                {
                    ((DataGrid)sender).CommitEdit(DataGridEditingUnit.Row, true);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.TrackList_PreparingCellForEdit(s,e)", ex);
            }
        }

        /// <summary>
        /// Editing a path cell opens a file dialog instead of a text editor; cancelling the dialog
        /// cancels the edit.
        /// </summary>
        private void TrackList_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            try
            {
                if (track_path.Equals(e.Column))
                {
                    Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                    string audioFormats = "";
                    // The filter pattern joins the configured extensions. Example: "*.mp3" and
                    // "*.flac" give "*.mp3; *.flac; ".
                    foreach (string ext in Settings.Default.AUDIO_EXTENSIONS)
                        audioFormats += ext + "; ";
                    try
                    {
                        ofd.Filter = (audioFormats != "" ? string.Format("{0}|{1}|", Internationalization.Audio_File_Filter, audioFormats) : "")
                            + string.Format("{0} (*.*)|*.*", Internationalization.All_File_Filter);
                    }
                    catch (ArgumentException ex)
                    {
                        ErrorLogger.Log("Internationalization.Audio_File_Filter; Not in correct format, see [language].xml file", ex);
                        ofd.Filter = (audioFormats != "" ? string.Format("Common Audio Files|{0}|", audioFormats) : "")
                            + "All Files (*.*)|*.*";
                    }

                    if (ofd.ShowDialog() ?? false)
                    {
                        string path = ofd.FileName;
                        Track track = (Track)e.Row.Item;

                        // A file is refused if it is already in the grid, or if it is stored in
                        // the database without having been one of this album's saved tracks;
                        // re-picking a file the album had before is allowed.
                        if (IsInTrackList(path) || (!WasInTrackList(path) && MusicDatabase.IsTrackInDB(path)))
                        {
                            WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Info_Track_Exists + ".", Internationalization.Info_Track_Exists,
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            track.Path = path;

                            if (Settings.Default.GRAB_TAGS)
                            {
                                FileModeMusicPath mp = new FileModeMusicPath(path);
                                mp.Parse();

                                track.Disc = mp.ParsedDisc;
                                track.Duration = mp.ParsedDuration;
                                track.Number = mp.ParsedTrack;
                                track.Title = mp.ParsedTrackTitle;

                                // A cover from the tags replaces the current one only when no
                                // cover is set or its file no longer exists.
                                bool replaceCover = (string.IsNullOrWhiteSpace(CoverPath) || !File.Exists(CoverPath));
                                string portableImgPath;
                                bool isTmp = mp.GetParsedCover(out portableImgPath);
                                if (replaceCover && !string.IsNullOrWhiteSpace(portableImgPath))
                                {
                                    CoverPath = portableImgPath;
                                    // Set after CoverPath, because the CoverPath setter resets the
                                    // flag to false.
                                    _isTempCoverFile = isTmp;
                                }

                                // Resetting the row item to null and back makes the row show the
                                // track fields just filled from the tags.
                                e.Row.Item = null;
                                e.Row.Item = track;
                            }
                        }
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.TrackList_BeginningEdit(s,e)", ex);
            }
        }

        /// <summary>
        /// New rows that still have AlbumId 0 are tied to the album being edited when a cell edit
        /// ends.
        /// </summary>
        private void TrackList_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            Track track = e.Row.Item as Track;
            if (CurrentAlbum == null || track == null)
                return;

            if (track.AlbumId == 0)
            {
                track.AlbumId = CurrentAlbum.Id;
            }
        }

        /// <summary>
        /// Auto-scrolls the grid near its edges and accepts only file drops, shown as a Copy
        /// effect.
        /// </summary>
        private void TrackList_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                e.Handled = true;
                e.Effects = DragDropEffects.None;

                try
                {
                    DataGrid trackList = sender as DataGrid;
                    if(trackList == null)
                        return;

                    Point point = e.GetPosition(trackList);

                    IInputElement scrollbar = trackList.ItemContainerGenerator.ContainerFromIndex(0) as IInputElement;
                    // The edge zone is the system scrollbar size plus 10 pixels; the scroll
                    // commands are executed with the first row container as target so they route
                    // up to the enclosing scroll viewer.
                    double hsh = SystemParameters.HorizontalScrollBarHeight + 10;
                    double hsw = SystemParameters.VerticalScrollBarWidth + 10;
                    if (scrollbar != null)
                    {
                        if (point.Y < hsh)
                            System.Windows.Controls.Primitives.ScrollBar.LineUpCommand.Execute(null, scrollbar);
                        else if (point.Y > trackList.ActualHeight - hsh)
                            System.Windows.Controls.Primitives.ScrollBar.LineDownCommand.Execute(null, scrollbar);
                        if (point.X < hsw)
                            System.Windows.Controls.Primitives.ScrollBar.LineLeftCommand.Execute(null, scrollbar);
                        else if (point.X > trackList.ActualWidth - hsw)
                            System.Windows.Controls.Primitives.ScrollBar.LineRightCommand.Execute(null, scrollbar);
                    }
                }
                catch { }

                object data = e.Data.GetData(DataFormats.FileDrop);
                if (data == null)
                    return;

                e.Effects = DragDropEffects.Copy;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.TrackList_DragOver(s,e)", ex);
            }
        }

        /// <summary>
        /// Adds dropped audio files to the grid on a worker, with a modal progress dialog; closing
        /// the dialog requests cancellation.
        /// </summary>
        private void TrackList_Drop(object sender, DragEventArgs e)
        {
            try
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;

                DataGrid trackList = sender as DataGrid;
                if(trackList == null)
                    return;

                object data = null;
                if ((data = e.Data.GetData(DataFormats.FileDrop)) != null)
                {
                    string[] files = data as string[];
                    if(files == null)
                        return;

                    BackgroundWorker bw = new BackgroundWorker();
                    bw.WorkerReportsProgress = true;
                    bw.WorkerSupportsCancellation = true;
                    ProgressDialog dialog = new ProgressDialog();
                    dialog.ProgressTitle = Internationalization.Grabbing_Track_Info;
                    dialog.ProgressLabel = Internationalization.Grabbing;
                    dialog.Owner = Application.Current.MainWindow;
                    // One progress step per dropped file, counting files that are skipped.
                    dialog.ProgressMaximum = files.Length;
                    
                    dialog.Closed += new EventHandler((object s, EventArgs args) =>
                    {
                        if(bw != null && bw.IsBusy)
                            bw.CancelAsync();
                    });

                    bw.DoWork += new DoWorkEventHandler((object s, DoWorkEventArgs args) =>
                    {
                        try
                        {
                            int cnt = 0;
                            StringCollection filesInList = new StringCollection();

                            foreach (string file in files)
                            {
                                if (bw.CancellationPending)
                                {
                                    args.Cancel = true;
                                    return;
                                }

                                string extension = Path.GetExtension(file);
                                // Extensions are compared as "*" plus the lowercase extension.
                                // Example: "Song.MP3" becomes "*.mp3" and must be in
                                // AUDIO_EXTENSIONS.
                                if (Settings.Default.AUDIO_EXTENSIONS.Contains("*" + extension.ToLower()))
                                {
                                    // Same duplicate rule as TrackList_BeginningEdit; refused
                                    // files are collected and listed once at the end.
                                    if (IsInTrackList(file) || (!WasInTrackList(file) && MusicDatabase.IsTrackInDB(file)))
                                    {
                                        filesInList.Add(file);
                                    }
                                    else
                                    {
                                        FileModeMusicPath mp = new FileModeMusicPath(file);
                                        mp.Parse();

                                        // New tracks get Id -1 and the current album's Id, and are
                                        // added to the grid only; they are stored when the album
                                        // is saved.
                                        Track track = new Track(-1, mp.ParsedTrackTitle, mp.Path);
                                        track.AlbumId = CurrentAlbum.Id;
                                        track.Disc = mp.ParsedDisc;
                                        track.Duration = mp.ParsedDuration;
                                        track.Number = mp.ParsedTrack;
                                        track.Title = mp.ParsedTrackTitle;

                                        string coverFile;
                                        bool replaceCover = (string.IsNullOrWhiteSpace(CoverPath) || !File.Exists(CoverPath));
                                        bool isTmp = mp.GetParsedCover(out coverFile);

                                        // Dispatcher.Invoke waits for the UI thread, so once a
                                        // cover file has been set, later files find an existing
                                        // CoverPath and don't replace it.
                                        Dispatcher.Invoke(new Action(() =>
                                            {
                                                CurrentTracks.Add(track);
                                                trackList.ScrollIntoView(track);
                                                if (replaceCover && !string.IsNullOrWhiteSpace(coverFile))
                                                {
                                                    CoverPath = coverFile;
                                                    // Set after CoverPath, because the setter clears the
                                                    // flag.
                                                    _isTempCoverFile = isTmp;
                                                }
                                            }));
                                    }
                                }

                                bw.ReportProgress(++cnt);
                            }

                            // Duplicates are reported once after the loop, through the dispatcher.
                            PrintErrorFilesExist(filesInList);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.Log("Database_Tab.TrackList_Drop.DoWorkEventHandler(s,e)", ex);
                        }
                    });
                    bw.ProgressChanged += new ProgressChangedEventHandler((object s, ProgressChangedEventArgs args) =>
                        {
                            dialog.ProgressValue = args.ProgressPercentage;
                        });
                    // Runs on the UI thread; it closes the dialog if it is still open, which ends
                    // the blocking ShowDialog below, and re-enables the control.
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object s, RunWorkerCompletedEventArgs args) =>
                        {
                            if(dialog.IsVisible)
                                dialog.Close();
                            this.IsEnabled = true;
                        });

                    this.IsEnabled = false;
                    e.Effects = DragDropEffects.Copy;
                    bw.RunWorkerAsync(files);
                    // ShowDialog blocks until the completion handler closes it; the worker was
                    // started first so it runs during that time.
                    dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.TrackList_Drop(s,e)", ex);
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Records where a possible tree drag starts and resets the drag flag for the new gesture.
        /// </summary>
        private void TreeViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _isDragging = false;
                _startPoint = e.GetPosition(null);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.TreeViewItem_PreviewMouseLeftButtonDown(s,e)", ex);
            }
        }

        /// <summary>
        /// Starts a tree drag of the selected artist or album once the pointer has moved beyond the
        /// system minimum drag distance while the left button is held.
        /// </summary>
        private void TreeViewItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (SelectedValue == null)
                    return;

                if (e.LeftButton == MouseButtonState.Pressed && !_isDragging)
                {
                    Point position = e.GetPosition(null);

                    if (Math.Abs(position.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(position.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        _isDragging = true;
                        _timesLast = 0;
                        _lastDragged = null;
                        // The data is keyed by the selected value's runtime type, and the drop
                        // handlers look it up under the same type.
                        DataObject dragData = new DataObject(SelectedValue.GetType(), SelectedValue);
                        // DoDragDrop returns only when the drag ends; _isDragging stays true until
                        // the next left button press.
                        DragDrop.DoDragDrop(artistTree, dragData, DragDropEffects.Move);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.TreeViewItem_PreviewMouseMove(s,e)", ex);
            }
        }

        /// <summary>
        /// Decides whether the hovered tree item can take the drop and auto-expands an item hovered
        /// long enough.
        /// </summary>
        private void TreeViewItem_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                e.Handled = true;
                e.Effects = DragDropEffects.None;

                TreeViewItem tvi = sender as TreeViewItem;
                if (tvi == null)
                    return;

                try
                {
                    Point point = e.GetPosition(artistTree);

                    IInputElement scrollbar = artistTree.ItemContainerGenerator.ContainerFromIndex(0) as IInputElement;
                    double hsh = SystemParameters.HorizontalScrollBarHeight + 10;
                    double hsw = SystemParameters.VerticalScrollBarWidth + 10;
                    if (scrollbar != null)
                    {
                        if (point.Y < hsh)
                            System.Windows.Controls.Primitives.ScrollBar.LineUpCommand.Execute(null, scrollbar);
                        else if (point.Y > artistTree.ActualHeight - hsh)
                            System.Windows.Controls.Primitives.ScrollBar.LineDownCommand.Execute(null, scrollbar);
                        if (point.X < hsw)
                            System.Windows.Controls.Primitives.ScrollBar.LineLeftCommand.Execute(null, scrollbar);
                        else if (point.X > artistTree.ActualWidth - hsw)
                            System.Windows.Controls.Primitives.ScrollBar.LineRightCommand.Execute(null, scrollbar);
                    }
                }
                catch { }

                bool file = false;
                object data = null;
                // Data that isn't of the selected value's type is accepted only as files, which
                // are offered as a copy.
                if (SelectedValue == null || (data = e.Data.GetData(SelectedValue.GetType())) == null)
                {
                    data = e.Data.GetData(DataFormats.FileDrop);
                    if (data == null)
                        return;
                    
                    e.Effects = DragDropEffects.Copy;
                    file = true;
                }

                // Dropping an item onto itself is refused.
                if (tvi.DataContext == SelectedValue)
                    return;

                // An album dropped onto its own artist, or an artist dropped onto an album, is
                // refused.
                if (IsAlbumSelected && tvi.DataContext is Artist && ((Artist)tvi.DataContext).Id == CurrentAlbum.ArtistId)
                    return;
                if (IsArtistSelected && tvi.DataContext is Album)
                    return;

                // More than 25 DragOver events in a row over the same item with children expand
                // it; this applies to file drops and album drags, but not to artist drags.
                if (_lastDragged == tvi && tvi.HasItems && (file || !IsArtistSelected))
                {
                    if (_timesLast > 25)
                    {
                        tvi.IsExpanded = true;
                    }
                    else
                        _timesLast++;
                }
                else
                    _timesLast = 0;

                _lastDragged = tvi;

                // A move is offered only for a drag that started in this tree.
                if (!file && _isDragging)
                {
                    e.Effects = DragDropEffects.Move;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.TreeViewItem_DragOver(s,e)", ex);
            }
        }

        /// <summary>
        /// Routes a drop on a tree item: files are imported under that item, an album goes to an
        /// artist or is merged into another album, and an artist is merged into another artist.
        /// </summary>
        private void TreeViewItem_Drop(object sender, DragEventArgs e)
        {
            try
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                TreeViewItem droppedItem = sender as TreeViewItem;
                if(droppedItem == null)
                    return;

                object data = null;
                if ((data = e.Data.GetData(DataFormats.FileDrop)) != null)
                {
                    string[] files = data as string[];
                    if(files == null)
                        return;

                    // allow for music files drag
                    HandleFileDrop(files, droppedItem);

                    e.Effects = DragDropEffects.Copy;
                }
                else if ((data = e.Data.GetData(SelectedValue.GetType())) != null)
                {
                    Artist droppedArtist;
                    if (IsAlbumSelected)
                    {
                        // The instance from the tree is dragged, not the editor object.
                        Album draggedAlbum = _actualCurrentAlbum;
                        if (draggedAlbum == null)
                            return;

                        if ((droppedArtist = droppedItem.DataContext as Artist) != null)
                        {
                            HandleAlbumAdd(draggedAlbum, droppedArtist, droppedItem);
                        }
                        else if (droppedItem.DataContext is Album)
                        {
                            Album droppedAlbum = droppedItem.DataContext as Album;
                            HandleAlbumMerge(draggedAlbum, droppedAlbum, droppedItem);
                        }
                        else
                            return;
                    }
                    else if (IsArtistSelected)
                    {
                        Artist draggedArtist = _actualCurrentArtist;
                        if (draggedArtist == null)
                            return;
                        if ((droppedArtist = droppedItem.DataContext as Artist) != null)
                        {
                            HandleArtistMerge(draggedArtist, droppedArtist, droppedItem);
                        }
                        else
                            return;
                    }

                    e.Effects = DragDropEffects.Move;
                }
                
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.TreeViewItem_Drop(s,e)",ex);
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Imports dropped files under an artist or album node on a worker, with a modal progress
        /// dialog that can request cancellation.
        /// </summary>
        private void HandleFileDrop(string[] files, TreeViewItem droppedItem)
        {
            try
            {
                if (files == null)
                    return;
                Artist droppedArtist = droppedItem.DataContext as Artist;
                Album droppedAlbum = droppedItem.DataContext as Album;

                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;
                bw.WorkerSupportsCancellation = true;
                ProgressDialog dialog = new ProgressDialog();
                dialog.ProgressTitle = Internationalization.Grabbing_Track_Info;
                dialog.ProgressLabel = Internationalization.Grabbing;
                dialog.Owner = Application.Current.MainWindow;
                // Two steps per file, because Do_TreeViewItemFileDrop reports progress before and
                // after each one.
                dialog.ProgressMaximum = (2 * files.Length);
                // Closing is refused while the worker runs and is turned into a cancel request;
                // the completion handler then closes the dialog.
                dialog.Closing += new System.ComponentModel.CancelEventHandler((object s, System.ComponentModel.CancelEventArgs args) =>
                {
                    if (bw != null && bw.IsBusy)
                    {
                        bw.CancelAsync();
                        args.Cancel = true;
                    }
                });

                bw.DoWork += new DoWorkEventHandler((object sender, DoWorkEventArgs e) =>
                {
                    Do_TreeViewItemFileDrop(bw, e, droppedArtist, droppedAlbum);
                });
                bw.ProgressChanged += new ProgressChangedEventHandler((object s, ProgressChangedEventArgs args) =>
                {
                    dialog.ProgressValue = args.ProgressPercentage;
                });
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object sender, RunWorkerCompletedEventArgs e) =>
                {
                    try
                    {
                        if(dialog.IsVisible)
                            dialog.Close();
                        // Refresh visual
                        droppedItem.IsSelected = false;
                        droppedItem.IsSelected = true;
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.Log("Database_Tab.HandleFileDrop.RunWorkerCompletedEventHandler(s,e)", ex);
                    }
                    finally
                    {
                        this.IsEnabled = true;
                    }
                });

                this.IsEnabled = false;
                bw.RunWorkerAsync(files);
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.HandleFileDrop(f,d)", ex);
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Worker loop for a drop on a tree item: each audio file is parsed, and stored files and
        /// parse failures are collected while the rest are added to the dropped artist or album.
        /// </summary>
        private void Do_TreeViewItemFileDrop(BackgroundWorker bw, DoWorkEventArgs e, Artist droppedArtist, Album droppedAlbum)
        {
            try
            {
                string[] files = e.Argument as string[];
                if (files == null)
                    return;
                FileModeMusicPath mp;
                int cnt = 0;
                StringCollection filesInList = new StringCollection();
                StringCollection filesFailed = new StringCollection();

                foreach (string file in files)
                {
                    if (bw.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    bw.ReportProgress(++cnt);

                    string extension = Path.GetExtension(file);
                    if (Settings.Default.AUDIO_EXTENSIONS.Contains("*" + extension.ToLower()))
                    {
                        mp = new FileModeMusicPath(file);
                        mp.Parse();

                        // Any file already stored is refused here, unlike the grid drop, which
                        // allows the album's own former tracks.
                        if (MusicDatabase.IsTrackInDB(file))
                        {
                            filesInList.Add(file);
                        }
                        else if (mp.HasParseFailed)
                        {
                            filesFailed.Add(file);
                        }
                        else if (droppedArtist != null)
                        {
                            AddFileToArtist(mp, droppedArtist);
                        }
                        else if (droppedAlbum != null)
                        {
                            AddFiletoAlbum(mp, droppedAlbum);
                        }
                    }

                    bw.ReportProgress(++cnt);
                }

                PrintErrorFilesExist(filesInList);
                PrintErrorParseFailed(filesFailed);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.Do_TreeViewItemFileDrop(s,e)", ex);
            }
        }

        /// <summary>
        /// Adds a parsed file under an artist, creating and storing its album first when the artist
        /// has none with that title; returns the album or null.
        /// </summary>
        private Album AddFileToArtist(FileModeMusicPath mp, Artist artist)
        {
            try
            {
                // Only stored artists, with a non-negative Id, can receive albums.
                if (artist == null || artist.Id < 0)
                    return null;

                int index = -1;
                // A probe album carrying the parsed title is matched with IndexOf against the
                // artist's albums.
                Album album = new Album(-1, mp.ParsedAlbum);
                if ((index = artist.Albums.IndexOf(album)) != -1)
                {
                    album = artist.Albums[index];
                }
                else
                {
                    album.Year = mp.ParsedYear;
                    album.ArtistId = artist.Id;
                    album.Genre = GetGenre(mp.ParsedGenres);
                    // The new album takes a genre from the tags through GetGenre and counts as one
                    // more use of it.
                    album.Genre.Count++;
                    string newCover;
                    bool isTmp = mp.GetParsedCover(out newCover);
                    album.CoverPath = newCover;
                    
                    if (string.IsNullOrEmpty(album.CoverPath))
                    {
                        // With no cover in the tags, an online search runs on its own thread; a
                        // timer fires after GRAB_IMAGE_TIMEOUT, and whichever of the two sets the
                        // signal first ends the wait.
                        bool grabbingFinished = false;
                        // True once the signal is closed; a later Set is skipped.
                        bool signalClosed = false;
                        AutoResetEvent signal = new AutoResetEvent(false);
                        Thread worker = new Thread(new ThreadStart(() =>
                        {                        
                            try
                            {
                                OnlineAlbum onlineAlbum = Discogsv2.GetAlbum(artist.Name, album.Title);
                                if (onlineAlbum != null && onlineAlbum.Covers.Count > 0)
                                {
                                    album.CoverPath = onlineAlbum.Covers[0];
                                    // The online year is used only when the tags gave none, that
                                    // is 0.
                                    if (album.Year == 0)
                                    {
                                        album.Year = onlineAlbum.Year;
                                    }
                                }
                                grabbingFinished = true;
                            }
                            catch (ThreadAbortException) { return; }
                            catch (Exception ex)
                            {
                                ErrorLogger.Log("Database_Track.AddFileToArtist(m); An error occurred while trying to find album cover online", ex);
                            }
                            finally
                            {
                                // The lock and the flag stop a late thread or timer from calling
                                // Set on a closed handle.
                                lock (signal) { if (!signalClosed) signal.Set(); }
                            }
                        }));
                        worker.IsBackground = true;

                        Timer t = new Timer(new TimerCallback((object o) =>
                        {
                            lock (signal) { if (!signalClosed) signal.Set(); }
                        }), null, GlobalSettings.GRAB_IMAGE_TIMEOUT, Timeout.Infinite);

                        worker.Start();
                        signal.WaitOne();
                        t.Dispose();
                        // A search still running after the timeout is aborted, and the album is
                        // stored with whatever it has.
                        if (!grabbingFinished && worker != null && worker.IsAlive)
                            worker.Abort();
                        lock (signal) { signalClosed = true; signal.Close(); }
                    }

                    MusicDatabase.InsertAlbum(album);
                    // The temporary file that came from the tags is deleted after the insert, even
                    // if an online cover replaced it in the album.
                    if (isTmp && !FileUtil.DeleteTempFile(newCover))
                        ErrorLogger.LogWarning("Database_Tab.AddFileToArtist(m,a);\nCouldn't delete temporary file: " + newCover);
                    Dispatcher.Invoke(new Action(() =>
                        {
                            artist.Albums.Add(album);
                        }));
                }

                // The track is added both when the album was found and when it was just created.
                AddFiletoAlbum(mp, album);
                return album;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.AddFileToArtist(m,a)", ex);
            }
            return null;
        }

        /// <summary>
        /// Stores one track under a stored album (Id not negative) and adds it to the album's list
        /// on the UI thread.
        /// </summary>
        private void AddFiletoAlbum(FileModeMusicPath mp, Album album)
        {
            try
            {
                if (album == null || album.Id < 0)
                    return;

                Track track = new Track(-1, mp.ParsedTrackTitle, mp.Path);
                track.Disc = mp.ParsedDisc;
                track.Duration = mp.ParsedDuration;
                track.Number = mp.ParsedTrack;
                track.AlbumId = album.Id;
                MusicDatabase.InsertTrack(track);
                Dispatcher.Invoke(new Action(() =>
                    {
                        album.Tracks.Add(track);
                    }));
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.AddFiletoAlbum(m,a)", ex);
            }
        }

        /// <summary>
        /// Asks for confirmation, then moves the dragged album's tracks into the target album and
        /// lowers the dragged album's genre count.
        /// </summary>
        private void HandleAlbumMerge(Album draggedAlbum, Album droppedAlbum, TreeViewItem droppedItem)
        {
            try
            {
                string message = string.Empty;
                try
                {
                    // Translated text is formatted with the two albums; a malformed translation
                    // throws FormatException and the English text is used.
                    message = string.Format(Internationalization.Info_Merge_Album, draggedAlbum, droppedAlbum);
                }
                catch (FormatException ex)
                {
                    ErrorLogger.Log("Internationalization.Info_Merge_Album; Not in correct format, see [language].xml file", ex);
                    message = string.Format("Do you want to merge album '{0}' with album '{1}'?", draggedAlbum, droppedAlbum);
                }  

                Do_DraggedAlbum(message, draggedAlbum, droppedItem, new DoWorkEventHandler((object s, DoWorkEventArgs e) =>
                {
                    try
                    {
                        Artist sourceArtist = MusicDatabase.GetArtist(draggedAlbum.ArtistId);
                        MusicDatabase.MoveTracksToAlbum(draggedAlbum, droppedAlbum);
                        CheckGenreList(draggedAlbum.Genre);
                        // The source artist becomes the result so DraggedAlbum_Completed can
                        // remove the emptied album and perhaps the artist from the tree.
                        e.Result = sourceArtist;
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.Log("Database_Tab.HandleAlbumMerge.DoWorkEventHandler(s,e)", ex);
                    }
                }));
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.HandleAlbumMerge(d,d,d)", ex);
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Asks for confirmation, then either merges the dragged album into a same-titled album of
        /// the target artist, ignoring case, or moves the album over whole.
        /// </summary>
        private void HandleAlbumAdd(Album draggedAlbum, Artist droppedArtist, TreeViewItem droppedItem)
        {
            try
            {
                string message = string.Empty;
                try
                {
                    message = string.Format(Internationalization.Info_Add_Album, draggedAlbum, droppedArtist);
                }
                catch (FormatException ex)
                {
                    ErrorLogger.Log("Internationalization.Info_Add_Album; Not in correct format, see [language].xml file", ex);
                    message = string.Format("Do you want to add album '{0}' to artist '{1}'?", draggedAlbum, droppedArtist);
                }

                Do_DraggedAlbum(message, draggedAlbum, droppedItem, new DoWorkEventHandler((object s, DoWorkEventArgs e) =>
                {
                    try
                    {
                        Album other = null; // Check artist if he has an album with same name as dragged album
                        foreach (Album album in droppedArtist.Albums)
                        {
                            if (album.Title.Equals(draggedAlbum.Title, StringComparison.OrdinalIgnoreCase))
                            {
                                other = album; // found album after drop with same title as dragged album
                                break;
                            }
                        }

                        // Loaded before the move so its album count still includes the dragged
                        // album.
                        Artist toDelete = MusicDatabase.GetArtist(draggedAlbum.ArtistId);
                        if (other != null)
                        {
                            MusicDatabase.MoveTracksToAlbum(draggedAlbum, other);
                            CheckGenreList(draggedAlbum.Genre);
                        }
                        else
                        {
                            // Moving whole album
                            Dispatcher.Invoke(new Action(() =>
                            {
                                // The album is added under the target on the UI thread;
                                // DraggedAlbum_Completed then removes it from its old artist in
                                // the tree.
                                droppedArtist.Albums.Add(draggedAlbum);
                            }));
                            MusicDatabase.MoveAlbumToArtist(ref draggedAlbum, droppedArtist.Id);

                            // A source artist whose only album was this one is deleted from the
                            // database.
                            if (toDelete.Count <= 1)
                            {
                                MusicDatabase.DeleteArtist(toDelete.Id, false);
                            }
                        }

                        e.Result = toDelete;
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.Log("Database_Tab.HandleAlbumMerge.DoWorkEventHandler(d,d,p)", ex);
                    }
                }));
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.HandleAlbumAdd(d,d)", ex);
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shared runner for album drops: after an OK, doWork runs on a worker under a modal
        /// progress dialog that cannot be closed while the worker is busy.
        /// </summary>
        private void Do_DraggedAlbum(string messageTxt, Album draggedAlbum, TreeViewItem droppedItem, DoWorkEventHandler doWork)
        {
            if (WPFMessageBox.Show(Application.Current.MainWindow, messageTxt,
                Internationalization.Info_Drag_Drop, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
            {
                BackgroundWorker bw = new BackgroundWorker();
                ProgressDialog dialog = new ProgressDialog();
                dialog.ProgressTitle = Internationalization.Updating_Database;
                dialog.ProgressLabel = Internationalization.Updating;
                dialog.Owner = Application.Current.MainWindow;
                dialog.IsProgressIndeterminate = true;
                dialog.Closing += new System.ComponentModel.CancelEventHandler((object s, System.ComponentModel.CancelEventArgs args) =>
                {
                    if (bw != null && bw.IsBusy)
                        args.Cancel = true;
                });
                bw.DoWork += doWork;                
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object sender, RunWorkerCompletedEventArgs e) =>
                {
                    if(dialog.IsVisible)
                        dialog.Close();
                    // doWork's result is expected to be the source artist; anything else makes
                    // DraggedAlbum_Completed only re-enable the control.
                    DraggedAlbum_Completed(e.Result as Artist, draggedAlbum, droppedItem);
                });

                this.IsEnabled = false;
                bw.RunWorkerAsync();
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Removes the dragged album from its source artist in the tree, removes that artist if it
        /// is left empty, and selects the drop target.
        /// </summary>
        private void DraggedAlbum_Completed(Artist artist, Album draggedAlbum, TreeViewItem droppedItem)
        {
            try
            {
                try
                {
                    if (artist == null)
                        return;

                    int artistIndex = AllArtists.IndexOf(artist);
                    if (0 <= artistIndex && artistIndex < AllArtists.Count)
                    {
                        AllArtists[artistIndex].Albums.Remove(draggedAlbum);
                        if (AllArtists[artistIndex].Count == 0)
                        {
                            AllArtists.RemoveAt(artistIndex);
                        }
                    }
                    droppedItem.IsSelected = true;
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("Database_Tab.DraggedAlbum_Completed(s,e)", ex);
                }
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Merges one artist into another after confirmation: albums with matching titles, ignoring
        /// case, get their tracks moved and are removed, and the rest move over whole, as in
        /// Do_SaveArtist's merge path.
        /// </summary>
        private void HandleArtistMerge(Artist draggedArtist, Artist droppedArtist, TreeViewItem droppedItem)
        {
            try
            {
                string message = string.Empty;
                try
                {
                    message = string.Format(Internationalization.Info_Merge_Artist, draggedArtist, droppedArtist);
                }
                catch (FormatException ex)
                {
                    ErrorLogger.Log("Internationalization.Info_Merge_Artist; Not in correct format, see [language].xml file", ex);
                    message = string.Format("Do you want to merge the artist '{0}' with artist '{1}'?", draggedArtist, droppedArtist);
                }

                if (WPFMessageBox.Show(Application.Current.MainWindow, message, Internationalization.Info_Drag_Drop,
                        MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                {
                    BackgroundWorker bw = new BackgroundWorker();
                    ProgressDialog dialog = new ProgressDialog();
                    dialog.Title = Internationalization.Updating_Database;
                    dialog.ProgressLabel = Internationalization.Updating;
                    dialog.Owner = Application.Current.MainWindow;
                    dialog.IsProgressIndeterminate = true;
                    dialog.Closing += new System.ComponentModel.CancelEventHandler((object s, System.ComponentModel.CancelEventArgs args) =>
                        {
                            if (bw != null && bw.IsBusy)
                                args.Cancel = true;
                        });
                    bw.DoWork += new DoWorkEventHandler((object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            for (int i = 0; i < draggedArtist.Count; i++)
                            {
                                Album draggedAlbum = draggedArtist.Albums[i];
                                foreach (Album album in droppedArtist.Albums)
                                {
                                    if (album.Title.Equals(draggedAlbum.Title, StringComparison.OrdinalIgnoreCase))
                                    {
                                        MusicDatabase.MoveTracksToAlbum(draggedAlbum, album);
                                        CheckGenreList(draggedAlbum.Genre);
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            // Dispatcher.Invoke waits for the UI thread, so the
                                            // removal is done before i steps back and the next
                                            // album is checked at the same index.
                                            draggedArtist.Albums.RemoveAt(i);
                                        }));
                                        i--;
                                        break;
                                    }
                                }
                            }
                            MusicDatabase.MoveAlbumsToArtist(draggedArtist, droppedArtist);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.Log("Database_Tab.HandleArtistMerge.DoWorkEventHandler(s,e)", ex);
                        }
                    });
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object sender, RunWorkerCompletedEventArgs e) =>
                        {
                            try
                            {
                                if(dialog.IsVisible)
                                    dialog.Close();
                                // Runs on the UI thread after the merge; the dragged artist leaves
                                // the tree and the target is selected.
                                AllArtists.Remove(draggedArtist);
                                droppedItem.IsSelected = true;
                            }
                            catch (Exception ex)
                            {
                                ErrorLogger.Log("Database_Tab.HandleArtistMerge.RunWorkerCompletedEventHandler(s,e)", ex);
                            }
                            finally
                            {
                                this.IsEnabled = true;
                            }
                        });

                    this.IsEnabled = false;
                    bw.RunWorkerAsync();
                    dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.HandleArtistMerge(d,d)", ex);
                this.IsEnabled = true;
            }
        }
        
        /// <summary>
        /// Drag-over on the tree's empty area: it auto-scrolls like the item handler but offers
        /// only a copy, for files.
        /// </summary>
        private void TreeView_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                e.Handled = true;
                e.Effects = DragDropEffects.None;

                try
                {
                    Point point = e.GetPosition(artistTree);

                    IInputElement scrollbar = artistTree.ItemContainerGenerator.ContainerFromIndex(0) as IInputElement;
                    double hsh = SystemParameters.HorizontalScrollBarHeight + 10;
                    double hsw = SystemParameters.VerticalScrollBarWidth + 10;
                    if (scrollbar != null)
                    {
                        if (point.Y < hsh)
                            System.Windows.Controls.Primitives.ScrollBar.LineUpCommand.Execute(null, scrollbar);
                        else if (point.Y > artistTree.ActualHeight - hsh)
                            System.Windows.Controls.Primitives.ScrollBar.LineDownCommand.Execute(null, scrollbar);
                        if (point.X < hsw)
                            System.Windows.Controls.Primitives.ScrollBar.LineLeftCommand.Execute(null, scrollbar);
                        else if (point.X > artistTree.ActualWidth - hsw)
                            System.Windows.Controls.Primitives.ScrollBar.LineRightCommand.Execute(null, scrollbar);
                    }
                }
                catch { }

                object data = null;
                if (SelectedValue == null || (data = e.Data.GetData(SelectedValue.GetType())) == null)
                {
                    data = e.Data.GetData(DataFormats.FileDrop);
                    if (data == null)
                        return;

                    // Tree-internal drags keep the None effect here, since moves are only allowed
                    // onto items.
                    e.Effects = DragDropEffects.Copy;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.TreeView_DragOver(s,e)", ex);
            }
        }

        /// <summary>
        /// Files dropped on the tree's empty area are imported by Do_TreeFileDrop, which creates or
        /// finds the artist and album from their tags.
        /// </summary>
        private void TreeView_Drop(object sender, DragEventArgs e)
        {
            try
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                object data = null;
                if ((data = e.Data.GetData(DataFormats.FileDrop)) != null)
                {
                    string[] files = data as string[];
                    if(files == null)
                        return;

                    BackgroundWorker bw = new BackgroundWorker();
                    bw.WorkerReportsProgress = true;
                    bw.WorkerSupportsCancellation = true;
                    ProgressDialog dialog = new ProgressDialog();
                    dialog.ProgressTitle = Internationalization.Grabbing_Track_Info;
                    dialog.ProgressLabel = Internationalization.Grabbing;
                    dialog.Owner = Application.Current.MainWindow;
                    dialog.ProgressMaximum = (2 * files.Length);
                    dialog.Closing += new System.ComponentModel.CancelEventHandler((object s, System.ComponentModel.CancelEventArgs args) =>
                    {
                        if (bw != null && bw.IsBusy)
                        {
                            bw.CancelAsync();
                            args.Cancel = true;
                        }
                    });

                    bw.DoWork += new DoWorkEventHandler(Do_TreeFileDrop);
                    bw.ProgressChanged += new ProgressChangedEventHandler((object s, ProgressChangedEventArgs args) =>
                    {
                        dialog.ProgressValue = args.ProgressPercentage;
                    });
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object s, RunWorkerCompletedEventArgs args) =>
                    {
                        try
                        {
                            if(dialog.IsVisible)
                                dialog.Close();
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.Log("Database_Tab.TreeView_Drop.RunWorkerCompletedEventHandler(s,e)", ex);
                        }
                        finally
                        {
                            this.IsEnabled = true;
                        }
                    });

                    this.IsEnabled = false;
                    e.Effects = DragDropEffects.Copy;
                    bw.RunWorkerAsync(files);
                    dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.TreeView_Drop(s,e)", ex);
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Worker loop like Do_TreeViewItemFileDrop, but each file's artist and album come from its
        /// tags through the private AddTrack.
        /// </summary>
        private void Do_TreeFileDrop(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker bw = sender as BackgroundWorker;
                string[] files = e.Argument as string[];
                if (files == null || bw == null)
                    return;

                FileModeMusicPath mp;
                int cnt = 0;
                StringCollection filesInList = new StringCollection();
                StringCollection filesFailed = new StringCollection();

                foreach (string file in files)
                {
                    if (bw.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    bw.ReportProgress(++cnt);

                    string extension = Path.GetExtension(file);
                    if (Settings.Default.AUDIO_EXTENSIONS.Contains("*" + extension.ToLower()))
                    {
                        mp = new FileModeMusicPath(file);
                        mp.Parse();

                        if (MusicDatabase.IsTrackInDB(file))
                        {
                            filesInList.Add(file);
                        }
                        else if (mp.HasParseFailed)
                        {
                            filesFailed.Add(file);
                        }
                        else
                        {
                            Artist artist;
                            Album album;
                            AddTrack(mp, out artist, out album);
                            // Only a stored artist, with a non-negative Id, is recorded; a later
                            // file overwrites the earlier result.
                            if (artist.Id >= 0)
                                e.Result = new object[] { artist, album };
                        }
                    }

                    bw.ReportProgress(++cnt);
                }

                PrintErrorFilesExist(filesInList);
                PrintErrorParseFailed(filesFailed);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.DoFileDrop_TreeView(s,e)", ex);
            }
        }

        /// <summary>
        /// Differs from the public AddTrack by taking parsed file data: it finds or creates the
        /// artist by parsed name, then adds the file through AddFileToArtist and selects the album.
        /// </summary>
        private void AddTrack(FileModeMusicPath mp, out Artist artist, out Album album)
        {
            int index;

            // A probe artist carrying only the parsed name is matched with IndexOf against the
            // listed artists.
            Artist tmpArtist = new Artist(-1, mp.ParsedArtist);
            if ((index = AllArtists.IndexOf(tmpArtist)) == -1)
            {
                // A new artist's images are searched online under the same timeout scheme as in
                // AddFileToArtist: worker and timer race to set one signal.
                bool grabbingFinished = false;
                // True once the signal is closed; a later Set is skipped.
                bool signalClosed = false;
                AutoResetEvent signal = new AutoResetEvent(false);
                Thread worker = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        tmpArtist.PosterPath = Discogsv2.GetArtistImage(tmpArtist.Name);
                        tmpArtist.BackdropPath = Htbackdrops.FindBackdrop(mp.ParsedArtist);
                        grabbingFinished = true;
                    }
                    catch (ThreadAbortException) { return; }
                    catch (Exception ex)
                    {
                        ErrorLogger.Log("Database_Track.AddTrack(m); An error occurred while trying to find artist images online", ex);
                    }
                    finally
                    {
                        lock (signal) { if (!signalClosed) signal.Set(); }
                    }
                }));
                worker.IsBackground = true;

                Timer t = new Timer(new TimerCallback((object o) =>
                    {
                        lock (signal) { if (!signalClosed) signal.Set(); }
                    }), null, GlobalSettings.GRAB_IMAGE_TIMEOUT, Timeout.Infinite);

                worker.Start();
                signal.WaitOne();
                t.Dispose();
                if (!grabbingFinished && worker != null && worker.IsAlive)
                    worker.Abort();
                lock (signal) { signalClosed = true; signal.Close(); }

                // The artist is stored even if the image search timed out or failed.
                MusicDatabase.InsertArtist(tmpArtist);
                Dispatcher.Invoke(new Action(() =>
                    {
                        AllArtists.Add(tmpArtist);
                    }));
            }
            else
            {
                tmpArtist = AllArtists[index];
            }

            artist = tmpArtist;
            album = AddFileToArtist(mp, artist);
            SelectAlbum(artist, album);
        }

        /// <summary>
        /// Called from worker threads; it expands the artist and selects the album node, or the
        /// artist when no album container exists.
        /// </summary>
        private void SelectAlbum(Artist artist, Album album)
        {
            try
            {
                if (artist == null || album == null)
                    return;

                int index = AllArtists.IndexOf(artist);
                if (0 <= index && index < AllArtists.Count)
                {
                    TreeViewItem artistItem = artistTree.ItemContainerGenerator.ContainerFromIndex(index) as TreeViewItem;
                    if (artistItem != null)
                    {
                        Dispatcher.Invoke(new Action(() =>
                            {
                                artistItem.IsExpanded = true;
                            }));
                        TreeViewItem albumItem = artistItem.ItemContainerGenerator.ContainerFromItem(album) as TreeViewItem;
                        Dispatcher.Invoke(new Action(() =>
                        {
                            if (albumItem != null)
                            {
                                albumItem.IsSelected = false;
                                // Deselecting first makes the selection change fire even if the
                                // album was already selected, so the editor reloads.
                                albumItem.IsSelected = true;
                            }
                            else
                                artistItem.IsSelected = true;
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.SelectAlbum(s,e)", ex);
            }
        }

        /// <summary>
        /// Keeps the newly selected item visible and remembers it for NewAlbumButton_Click.
        /// </summary>
        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem tvi = sender as TreeViewItem;
                if (tvi == null)
                    return;

                tvi.BringIntoView();
                if (tvi.IsSelected)
                    _lastSelectedTreeViewItem = tvi;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.TreeViewItem_Selected(s,e) MUSIC",ex);
            }
        }

        /// <summary>
        /// After expanding, the item's last visual child is brought into view so the newly shown
        /// children are visible.
        /// </summary>
        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem tvi = sender as TreeViewItem;
                if (tvi == null)
                    return;

                int cnt = VisualTreeHelper.GetChildrenCount(tvi);
                if (cnt <= 0)
                    return;

                FrameworkElement last = VisualTreeHelper.GetChild(tvi, cnt - 1) as FrameworkElement;
                if (last == null)
                    return;

                last.BringIntoView();
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.TreeViewItem_Expanded(s,e) MUSIC",ex);
            }
        }

        /// <summary>
        /// Lowers a genre's usage count by one and removes the genre once the count reaches zero; a
        /// genre not listed is ignored. Example: Count 1 goes to 0 and the entry is removed on the
        /// UI thread.
        /// </summary>
        private void CheckGenreList(Genre genre)
        {
            int index = AllGenres.IndexOf(genre);
            if (index != -1)
            {
                AllGenres[index].Count--;
                // The index is captured before the dispatcher call, which also rechecks the count
                // on the UI thread.
                Dispatcher.Invoke(new Action(() =>
                {
                    if (AllGenres[index].Count <= 0)
                        AllGenres.RemoveAt(index);
                }));
            }
        }

        /// <summary>
        /// Maps tag genre names to a listed genre: the first name that matches is returned, and
        /// otherwise a genre named after the first entry is stored and added. Example: "Ambient",
        /// "Rock" with Rock listed returns Rock; "Ambient", "Drone" with neither listed stores
        /// Ambient.
        /// </summary>
        private Genre GetGenre(string[] parsedGenres)
        {
            Genre tmp = new Genre();
            try
            {
                // No tag genres at all are treated as the single name "Unknown".
                if (parsedGenres == null || parsedGenres.Length == 0)
                    parsedGenres = new string[] { "Unknown" };

                int index = -1;
                foreach (string genre in parsedGenres)
                {
                    tmp.Name = genre;
                    if ((index = AllGenres.IndexOf(tmp)) != -1)
                    {
                        return AllGenres[index];
                    }
                }

                // A blank first name is stored as 'Unknown', unless 'Unknown' exists already.
                tmp.Name = parsedGenres[0];
                if (string.IsNullOrWhiteSpace(tmp.Name))
                {
                    tmp.Name = "Unknown";
                    if ((index = AllGenres.IndexOf(tmp)) != -1)
                        return AllGenres[index];
                }
                MusicDatabase.InsertGenre(tmp);
                Dispatcher.Invoke(new Action(() =>
                    {
                        AllGenres.Add(tmp);
                    }));
                
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Database_Tab.GetGenre(p)", ex);
            }
            // On an exception the probe genre is returned whether or not it was stored.
            return tmp;
        }

        /// <summary>
        /// Shows one message listing already-stored files; at most eleven paths are printed, and a
        /// line with "..." is added once the counter passes ten. Example: 15 files print 11 paths
        /// plus "...".
        /// </summary>
        private void PrintErrorFilesExist(StringCollection filesInList)
        {   
            if (filesInList.Count != 0)
            {
                StringBuilder missedFiles = new StringBuilder();
                int cnt = 0;
                foreach (string filePath in filesInList)
                {
                    if(cnt++ > 10)
                        break;
                    missedFiles.AppendLine(filePath);
                }

                Dispatcher.Invoke(new Action(() =>
                    {
                        WPFMessageBox.Show(Application.Current.MainWindow, string.Format("{0}:\n{1}{2}",
                                Internationalization.Info_Track_Exists, missedFiles.ToString(), cnt > 10 ? "\n..." : ""),
                                Internationalization.Info_Track_Exists, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }));
            }
        }

        /// <summary>
        /// Same listing rule as PrintErrorFilesExist, for files whose tags couldn't be parsed.
        /// </summary>
        private void PrintErrorParseFailed(StringCollection filesFailed)
        {   
            if (filesFailed.Count != 0)
            {
                StringBuilder missedFiles = new StringBuilder();
                int cnt = 0;
                foreach (string filePath in filesFailed)
                {
                    if(cnt++ > 10)
                        break;
                    missedFiles.AppendLine(filePath);
                }

                Dispatcher.Invoke(new Action(() =>
                    {
                        WPFMessageBox.Show(Application.Current.MainWindow, string.Format("{0}:\n{1}{2}",
                                Internationalization.Error_Parse_Failed, missedFiles.ToString(), cnt > 10 ? "\n..." : ""),
                                Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }));
            }
        }
        #endregion

        #region PropertyChanged
        /// <summary>
        /// Raised by OnChanged for the bindable properties of this control.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// On changed = property changed
        /// </summary>
        /// <param name="propertyName"></param>
        public void OnChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Pushes the focused TextBox's Text binding to its source; other focused controls, or
        /// none, leave the bindings as they are.
        /// </summary>
        public void UpdateSource()
        {
            TextBox tb = (FocusManager.GetFocusedElement(Application.Current.MainWindow)) as TextBox;
            if (tb == null)
                return;

            BindingExpression be = tb.GetBindingExpression(TextBox.TextProperty);
            if (be != null)
                be.UpdateSource();
        }
    }
}
