/*
 * Shows a music library from a MusicDatabase in one of two views: an artist list that opens into
 * the chosen artist's albums and tracks, or a flat album list. The user can play a track or an
 * album, rate single tracks and rate whole albums. RefreshList loads genres and starts the
 * long-lived artist or album BackgroundWorker that matches ViewKind, and these fill AllArtists or
 * AllAlbums. Selection is held in CurrentArtist, CurrentAlbum and CurrentTrack, which tree
 * selection, commands and the key and mouse input passed in through IWatcherTab all change. Rating
 * changes on the current track are saved and turn into a new album average. When albums are sorted
 * by "Rating", a rated album is removed and reinserted so the sorted view places it again.
 */
namespace HomeMedia_Watcher.Tabs {
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Diagnostics;
	using System.Timers;
	using HomeMedia_Main.Common_Files.DatabaseObjects;
	using HomeMedia_Main.language;
	using HomeMedia_Main.logging;
	using HomeMedia_Main.Music_Files;
	using HomeMedia_Main.Music_Files.DatabaseObjects;
	using HomeMedia_Main.wpf;
	using HomeMedia_Watcher.Interfaces;
    using HomeMedia_Watcher.Properties;

	public partial class Music_Tab : UserControl, INotifyPropertyChanged, IWatcherTab {
		#region Commands
		/// <summary>
		/// Routed commands bound in the markup; each has an *_Executed handler below and, where
		/// shown, a CanExecute handler that checks for null selection.
		/// </summary>
		public static RoutedCommand ArtistInfoCommand = new RoutedCommand();
		public static RoutedCommand PlayTrackCommand = new RoutedCommand();
		public static RoutedCommand ClearTrackRatingCommand = new RoutedCommand();
		public static RoutedCommand PlayAlbumCommand = new RoutedCommand();
		/// <summary>
		/// The five album-rating commands map stars to doubled values: five stars pass 10, one star
		/// passes 2, and clearing passes 0.
		/// </summary>
		public static RoutedCommand RateAlbum5Command = new RoutedCommand();
		public static RoutedCommand RateAlbum4Command = new RoutedCommand();
		public static RoutedCommand RateAlbum3Command = new RoutedCommand();
		public static RoutedCommand RateAlbum2Command = new RoutedCommand();
		public static RoutedCommand RateAlbum1Command = new RoutedCommand();
		public static RoutedCommand ClearAlbumRatingCommand = new RoutedCommand();
		#endregion

		#region Data binding Properties
		/// <summary>
		/// Bound lists for the artist view and the album view. RefreshList clears the one for the
		/// current view before its worker refills it.
		/// </summary>
		public ObservableCollection<Artist> AllArtists { get; set; }
		public ObservableCollection<Album> AllAlbums { get; set; }

		/// <summary>
		/// Backs the visible pane: false shows the artist list, true shows the album tree.
		/// </summary>
		bool _showAlbumList;
		/// <summary>
		/// Acts only on a real change. Going back to the artist list resets the album filters
		/// (search text, first genre, first sort) and focuses the artist list; going forward
		/// focuses the album tree.
		/// </summary>
		public bool ShowAlbumList {
			get { return this._showAlbumList; }
			set { if (this._showAlbumList != value) {
					this._showAlbumList = value;
					OnChanged("ShowAlbumList");
					if (!this._showAlbumList) {
						this.artistList.Focus();
						this.albumSearchBox.Clear();
						this.albumGenreBox.SelectedIndex = 0;
						this.albumSortBox.SelectedIndex = 0;
					} else {
						this.albumList.Focus();
					}
				}
			}
		}

		Artist _currentArtist;
		/// <summary>
		/// Raises the change notification on every set, even when the same artist is assigned
		/// again.
		/// </summary>
		public Artist CurrentArtist {
			get { return this._currentArtist; }
			set {
				this._currentArtist = value;
				OnChanged("CurrentArtist");
			}
		}
		Album _currentAlbum;
		/// <summary>
		/// Clears IsSelected on the album being replaced but does not set it on the new one;
		/// callers that need the tree highlight set it themselves.
		/// </summary>
		public Album CurrentAlbum {
			get { return this._currentAlbum; }
			set { if (this._currentAlbum != value) {
					if (this._currentAlbum != null) {
						this._currentAlbum.IsSelected = false;
					}
					this._currentAlbum = value;
					OnChanged("CurrentAlbum");
				}
			}
		}
		Track _currentTrack;
		/// <summary>
		/// Moves the PropertyChanged subscription from the old track to the new one, so only the
		/// current track's rating edits reach MonitorCurrentTrackPropertyChanges. Unsubscribing
		/// first stops a previously selected track from triggering saves.
		/// </summary>
		public Track CurrentTrack {
			get { return this._currentTrack; }
			set { if (this._currentTrack != value) {
					if (this._currentTrack != null) {
						this._currentTrack.IsSelected = false;
						this._currentTrack.PropertyChanged -= MonitorCurrentTrackPropertyChanges;
					}
					this._currentTrack = value;
					OnChanged("CurrentTrack");
					if (this._currentTrack != null) {
						this._currentTrack.PropertyChanged += MonitorCurrentTrackPropertyChanges;
					}
				}
			}
		}

		/// <summary>
		/// Set by searchBox_PreviewKeyDown: true only when the last key pressed in a search box was
		/// Return. The property has no notification of its own, so the handler raises one.
		/// </summary>
		public bool ForceFilter { get; set; }

		/// <summary>
		/// Starts at 14 and is later kept between 14 and 34 by UserControl_SizeChanged.
		/// </summary>
		double _smallFontSize = 14.0;
		public double SmallFontSize {
			get { return this._smallFontSize; }
			set { if (this._smallFontSize != value) {
					this._smallFontSize = value;
					OnChanged("SmallFontSize");
				}
			}
		}

		/// <summary>
		/// Stored as an int in the application settings and saved on every set. The setter also
		/// switches the pane and reloads only when the target list is empty; for example, switching
		/// to AlbumView while AllAlbums has no items calls RefreshList.
		/// </summary>
		public MusicView ViewKind {
			get { return (MusicView) Settings.Default.LAST_USED_MUSIC_VIEW; }
			set {
				Settings.Default.LAST_USED_MUSIC_VIEW = (int) value;
				Settings.Default.Save();
				this.ShowAlbumList = (value == MusicView.AlbumView);
				if (this.ShowAlbumList) {
					this.albumSearchBox.Clear();
				}
				if ((this.ShowAlbumList && this.AllAlbums.Count == 0) || (!this.ShowAlbumList && this.AllArtists.Count == 0)) {
					this.RefreshList();
				}
				OnChanged("ViewKind");
			}
		}
		#endregion

		#region Private Members
		/// <summary>
		/// Created and connected once in OnInitialized, then shared by every worker in this class.
		/// </summary>
		MusicDatabase _musicDB;

		/// <summary>
		/// Reused workers; RefreshList checks IsBusy, so a refresh asked for while one is running
		/// does not restart it.
		/// </summary>
		BackgroundWorker _artistBw;
		BackgroundWorker _albumBw; //Another thread to refresh album list individually

		/// <summary>
		/// Makes the Loaded handler refresh only the first time the control is loaded while
		/// visible.
		/// </summary>
		bool _isAlreadyLoaded = false;
		/// <summary>
		/// True while UpdateAlbumRating's worker runs. The worker sets Rating on every track, and
		/// this flag keeps those changes from being saved and averaged one at a time.
		/// </summary>
		bool _isUpdatingAlbumRating = false;
		#endregion

		#region Constructors
		/// <summary>
		/// Sets DataContext to the control itself so the markup binds to these properties. If the
		/// last saved view is AlbumView, the album pane is shown from the start.
		/// </summary>
		public Music_Tab() {
			this.InitializeComponent();

			this.DataContext = this;

			if (this.ViewKind == MusicView.AlbumView) {
				this.ShowAlbumList = true;
			}
		}

		/// <summary>
		/// Builds the collections, opens the database and wires the two workers. Each DoWork
		/// re-checks ViewKind, so a worker does nothing if the view changed before it ran. Any
		/// failure here is logged, not thrown.
		/// </summary>
		protected override void OnInitialized(EventArgs e) {
			base.OnInitialized(e);
			try {
				this.AllArtists = new ObservableCollection<Artist>();
				this.AllAlbums = new ObservableCollection<Album>();

				this._musicDB = new MusicDatabase();
				this._musicDB.Connect();

				this._artistBw = new BackgroundWorker();
				this._artistBw.DoWork += (sender, args) => {
					if (ViewKind != MusicView.AlbumView) {
						//Refresh artists
						this._musicDB.GetArtistsFilling(this.AllArtists);
					}
				};

				#region ALBUM LIST TREEVIEW - Experiment
				this._albumBw = new BackgroundWorker();
				this._albumBw.DoWork += (sender, args) => {
					//Refresh albums
					if (ViewKind == MusicView.AlbumView) {
						this._musicDB.GetAlbumsFilling(this.AllAlbums);
					}
				};
				#endregion
			} catch (Exception ex) {
				ErrorLogger.Log("Music_Tab.OnInitialized; (W)An error occurred while trying to connect to the music database", ex);
			}
		}

		/// <summary>
		/// Loaded can fire again when the tab is re-shown; the flag limits the automatic load to
		/// once.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			if (!this._isAlreadyLoaded && this.IsVisible) {
				this._isAlreadyLoaded = true;
				this.RefreshList();
			}
		}

		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e) {
			if (e.HeightChanged) {
				// Usable height is 95% of ActualHeight divided by the font's LineSpacing, and a
				// twentieth of that becomes the size. With a height of 800 and a LineSpacing of
				// 1.2: 760 / 1.2 = 633.3, and 633.3 / 20 = 31.7. The result is then clamped to the
				// range 14 to 34.
				double possibleLines = (this.ActualHeight - (this.ActualHeight*0.05))/this.FontFamily.LineSpacing;
				this.SmallFontSize = Math.Max(14.0, Math.Min(34, possibleLines/20));
			}
		}
		#endregion

		#region Events Related to GUI Controls
		private void searchBox_PreviewKeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Return) {
				this.ForceFilter = true;
			} else {
				this.ForceFilter = false;
			}
			OnChanged("ForceFilter");
		}

		#region ALBUM LIST TREEVIEW - Experiment
		/// <summary>
		/// Reacts only to "Rating" changes on the current track while no album-wide update is
		/// running. The worker saves the track rating, then averages the Rating of every item in
		/// the album's track view.
		/// </summary>
		private void MonitorCurrentTrackPropertyChanges(object sender, PropertyChangedEventArgs e) {
			try {
				if (!this._isUpdatingAlbumRating && this.CurrentTrack != null && e.PropertyName != null && e.PropertyName.Equals("Rating")) {
					//Check album (it reads the album list, so on the UI thread)
					CheckForCorrectAlbum();
					// The view is taken here too: a worker thread would get a view of its own.
					ListCollectionView view = this.CurrentAlbum == null ? null : CollectionViewSource.GetDefaultView(this.CurrentAlbum.Tracks) as ListCollectionView;
					// Track and album are taken now, as another may be selected before the worker runs.
					Track ratedTrack = this.CurrentTrack;
					Album ratedAlbum = this.CurrentAlbum;

					BackgroundWorker bw = new BackgroundWorker();
					bw.DoWork += (s, args) => {
						//Save Changes
						this._musicDB.SaveTrack(ratedTrack.Id, ratedTrack.Rating);

						//Update album average
						if (view == null) return;

						// An empty view leaves the album average as it was.
						double sum = 0.0;
						if (view.Count == 0) return;
						for (int i = 0; i < view.Count; i++) {
							Track tr = view.GetItemAt(i) as Track;
							if (tr != null) {
								sum += tr.Rating;
							}
						}
						// Rounded to one decimal place: ratings 10, 8 and 7 give 25 / 3 = 8.33,
						// stored as 8.3.
						ratedAlbum.AverageRating = Math.Round(sum/view.Count, 1);
					};
					// Runs on the UI thread. Removing the album and inserting it back at the same
					// index raises collection changes, so a rating-sorted view re-places it; focus
					// and IsSelected are then restored.
					bw.RunWorkerCompleted += (s, args) => {
						this._isUpdatingAlbumRating = false;
						if ("Rating".Equals(this.albumSortBox.SelectedValue)) {
							//Save current album, album will move up/down, refresh current album
							Album album = this.CurrentAlbum;

							//Adjust album position
							if (this.ViewKind == MusicView.AlbumView) {
								// In AlbumView the album lives in AllAlbums; otherwise it lives in
								// the current artist's Albums.
								int index = this.AllAlbums.IndexOf(album);
								this.AllAlbums.Remove(album);
								this.AllAlbums.Insert(index, album);

								this.CurrentAlbum = this.AllAlbums[index];
							} else {
								int index = this.CurrentArtist.Albums.IndexOf(album);
								this.CurrentArtist.Albums.Remove(album);
								this.CurrentArtist.Albums.Insert(index, album);

								this.CurrentAlbum = this.CurrentArtist.Albums[index];
							}
							this.albumList.Focus();
							this.CurrentAlbum.IsSelected = true;
						}
					};
					bw.RunWorkerAsync();
				}
			} catch (Exception ex) {
				ErrorLogger.Log("Music_Tab.MonitorCurrentTrackPropertyChanges(s,e); An error occurred while trying to update the rating of track and display of the album's average rating", ex);
			}
		}
		#endregion

		#region Executed
		/// <summary>
		/// Opens the album pane for the current artist; the command is only enabled when
		/// CurrentArtist is set.
		/// </summary>
		private void ArtistInfo_Executed(object sender, RoutedEventArgs e) {
			this.ShowAlbumList = true;
		}
		private void CanExecute_CheckArtistForNull(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = (this.CurrentArtist != null);
		}

		private void PlayTrack_Executed(object sender, RoutedEventArgs e) {
			this.PlayTrack();
		}
		private void CanExecute_PlayTrack(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = (this.CurrentTrack != null && !string.IsNullOrEmpty(this.CurrentTrack.Path));
		}

		/// <summary>
		/// Setting Rating to 0 goes through the current-track watcher, which saves it and
		/// recomputes the album average.
		/// </summary>
		private void ClearTrackRating_Executed(object sender, RoutedEventArgs e) {
			if (this.CurrentTrack == null) return;
			this.CurrentTrack.Rating = 0.0;
		}
		private void CanExecute_CheckTrackForNull(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = (this.CurrentTrack != null);
		}

		private void PlayAlbum_Executed(object sender, RoutedEventArgs e) {
			this.PlayAlbum();
		}
		private void CanExecute_CheckAlbumForNull(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = (this.CurrentAlbum != null);
		}

		private void RateAlbum5_Executed(object sender, RoutedEventArgs e) {
			this.UpdateAlbumRating(10);
		}
		private void RateAlbum4_Executed(object sender, RoutedEventArgs e) {
			this.UpdateAlbumRating(8);
		}
		private void RateAlbum3_Executed(object sender, RoutedEventArgs e) {
			this.UpdateAlbumRating(6);
		}
		private void RateAlbum2_Executed(object sender, RoutedEventArgs e) {
			this.UpdateAlbumRating(4);
		}
		private void RateAlbum1_Executed(object sender, RoutedEventArgs e) {
			this.UpdateAlbumRating(2);
		}
		private void ClearAlbumRating_Executed(object sender, RoutedEventArgs e) {
			this.UpdateAlbumRating(0);
		}
		#endregion

		#region Clicked
		private void RefreshButton_Click(object sender, RoutedEventArgs e) {
			this.RefreshList();
		}

		/// <summary>
		/// Genres are read on a worker and get an "all genres" entry with Id -1 at the front. One
		/// list feeds both genre boxes, and both reset to that first entry. Only the worker for the
		/// current view is started; its collection is cleared on the UI thread first, so the worker
		/// fills it from empty.
		/// </summary>
		private void RefreshList() {
			try {
				#region Get Genres
				List<Genre> genres = null;

				BackgroundWorker bw = new BackgroundWorker();
				bw.DoWork += (sender, e) => {
					genres = this._musicDB.GetGenres(true);
					genres.Insert(0, new Genre(-1, Internationalization.All_Genres));
				};
				bw.RunWorkerCompleted += (sender, e) => {
					this.artistGenreBox.ItemsSource = genres;
					this.artistGenreBox.SelectedIndex = 0;
					this.albumGenreBox.ItemsSource = genres;
					this.albumGenreBox.SelectedIndex = 0;
				};
				bw.RunWorkerAsync();
				#endregion

				#region Get Artist and Albums
				if (!this._albumBw.IsBusy && this.ViewKind == MusicView.AlbumView) {
					//Clear previous albums list
					this.AllAlbums.Clear();
					this._albumBw.RunWorkerAsync();
				} else if (!this._artistBw.IsBusy && this.ViewKind != MusicView.AlbumView) {
					//Clear previous artist list
					this.AllArtists.Clear();
					this._artistBw.RunWorkerAsync();
				}
				#endregion
			} catch (Exception ex) {
				ErrorLogger.Log("Music_Tab.RefreshList();An error occurred while trying to refresh the list of artists and genre", ex);
			}
		}

		private void BackButton_Click(object sender, RoutedEventArgs e) {
			this.ShowAlbumList = false;
		}

		/// <summary>
		/// Wraps around: an index of 0, or -1 when nothing is selected, steps to the last artist.
		/// With an empty list the index stays -1, fails the range check, and CurrentArtist is left
		/// unchanged.
		/// </summary>
		private void PreviousArtistButton_Click(object sender, RoutedEventArgs e) {
			int index = this.artistList.SelectedIndex - 1;
			if (index < 0) {
				index = this.artistList.Items.Count - 1;
			}

			if (index >= 0 && index < this.artistList.Items.Count) {
				this.CurrentArtist = this.artistList.Items[index] as Artist;
			}
			SelectFirstAlbum();
		}
		/// <summary>
		/// Wraps from the last artist back to index 0.
		/// </summary>
		private void NextArtistButton_Click(object sender, RoutedEventArgs e) {
			int index = this.artistList.SelectedIndex + 1;
			if (index >= this.artistList.Items.Count) {
				index = 0;
			}

			if (index >= 0 && index < this.artistList.Items.Count) {
				this.CurrentArtist = this.artistList.Items[index] as Artist;
			}
			SelectFirstAlbum();
		}

		/// <summary>
		/// Waits 100 ms on a timer thread so the album tree can rebuild for the new artist, then
		/// selects its first item through the Dispatcher. Any exception, including one from
		/// indexing an empty tree, is caught and logged.
		/// </summary>
		private void SelectFirstAlbum() {
			Timer selectTimer = new Timer(100);
			selectTimer.Elapsed += (sender, args) => {
				selectTimer.Stop();
				this.Dispatcher.Invoke(new Action(() => {
					try {
						Album album = this.albumList.Items[0] as Album;
						if (album == null) return;

						album.IsSelected = true;

						//Focus on album list
						this.albumList.Focus();
					} catch (Exception ex) {
						ErrorLogger.Log("Music_Tab.SelectFirstAlbum();An error occurred while trying to select the first album", ex);
					}
				}));
			};
			selectTimer.Start();
		}

		/// <summary>
		/// The tree holds both Album and Track items. Choosing an album clears CurrentTrack first,
		/// which also ends the rating watch on that track.
		/// </summary>
		private void AlbumList_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
			try {
				object item = this.albumList.SelectedItem;
				if (item is Track) {
					this.CurrentTrack = item as Track;

					//Check for correct current album
					this.CheckForCorrectAlbum();
				} else if (item is Album) {
					this.CurrentTrack = null;
					this.CurrentAlbum = item as Album;
				}
			} catch (Exception ex) {
				ErrorLogger.Log("Music_Tab.AlbumList_SelectedItemChanged(s,e);An error occurred while trying to select correct item", ex);
			}
		}

		/// <summary>
		/// Searches only the tree's top-level items for an album whose Id equals the track's
		/// AlbumId. If none matches, CurrentAlbum stays as it was.
		/// </summary>
		private void CheckForCorrectAlbum() {
			if (this.CurrentTrack != null) {
				//Make sure it equals the correct album
				if (this.CurrentAlbum == null || this.CurrentAlbum.Id != this.CurrentTrack.AlbumId) {
					foreach (object obj in this.albumList.Items) {
						Album album = obj as Album;
						if (album != null && album.Id == this.CurrentTrack.AlbumId) {
							//Found item update display
							this.CurrentAlbum = album;
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// The path is read on the UI thread before the worker starts. With no usable PLAYER
		/// setting, the file opens with its default program; otherwise it is passed to the player.
		/// A missing file or an exception becomes e.Result, which the completion handler shows.
		/// </summary>
		private void PlayTrack() {
			if (this.CurrentTrack == null || string.IsNullOrEmpty(this.CurrentTrack.Path)) {
				return;
			}
			string path = this.CurrentTrack.Path;

			BackgroundWorker bw = new BackgroundWorker();
			bw.DoWork += (sender, e) => {
				try {
					if (string.IsNullOrEmpty(Settings.Default.PLAYER) || !File.Exists(Settings.Default.PLAYER)) {
						//Play using default program
						if (File.Exists(path)) {
							Process.Start(path);
						} else {
							e.Result = Internationalization.Error_Path_Not_Exist;
						}
					} else {
						//Use player
						if (File.Exists(path)) {
							// Quoting keeps a path that contains spaces as one argument, and a
							// trailing space is added after it.
							string arguments = String.Format("\"{0}\" ", path);
							Process.Start(Settings.Default.PLAYER, arguments);
						} else {
							e.Result = Internationalization.Error_Path_Not_Exist;
						}
					}
				} catch (Exception ex) {
					ErrorLogger.Log("Music_Tab.PlayTrack(e); An error occurred", ex);
					e.Result = ex.Message;
				}
			};
			bw.RunWorkerCompleted += (sender, e) => {
				//Show message to user
				if (e.Result != null) {
					WPFMessageBox.Show(Application.Current.MainWindow, e.Result.ToString(), Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Hand);
				}
				this.playTrackBlock.Visibility = Visibility.Hidden;

				this.ReselectAlbumList();
			};
			bw.RunWorkerAsync();

			// Shown right after the start and hidden again in the completion handler.
			this.playTrackBlock.Visibility = Visibility.Visible; //Display Play Image
		}

		/// <summary>
		/// Walks the album's track view front to back, or back to front when OPEN_REVERSE is set.
		/// With the default program, each existing file is started on its own. With a player, all
		/// existing paths are joined into one launch. For example, if the second of three tracks is
		/// missing, the player receives the first and third tracks. An error is reported only when
		/// no file exists.
		/// </summary>
		public void PlayAlbum() {
			if (this.CurrentAlbum == null) return;
			ListCollectionView view = CollectionViewSource.GetDefaultView(this.CurrentAlbum.Tracks) as ListCollectionView;

			BackgroundWorker bw = new BackgroundWorker();
			bw.DoWork += (sender, e) => {
				try {
					bool reverse = Settings.Default.OPEN_REVERSE;
					int index = 0;
					if (reverse) {
						index = view.Count - 1;
					}
					if (string.IsNullOrEmpty(Settings.Default.PLAYER) || !File.Exists(Settings.Default.PLAYER)) {
						//Play using default program
						bool isFound = false;
						while (((reverse && index >= 0) || (!reverse && index < view.Count))) {
							Track tr = view.GetItemAt(index) as Track;
							if (tr != null) {
								string path = tr.Path;
								if (File.Exists(path)) {
									Process.Start(path);
									isFound = true;
								}
							}
							if (reverse) {
								index--;
							} else {
								index++;
							}
						}

						if (!isFound) {
							e.Result = Internationalization.Error_Path_Not_Exist;
						}
					} else {
						//Use player
						string arguments = String.Empty;
						while (((reverse && index >= 0) || (!reverse && index < view.Count))) {
							Track tr = view.GetItemAt(index) as Track;
							if (tr != null) {
								string path = tr.Path;
								if (File.Exists(path)) {
									arguments += String.Format("\"{0}\" ", path);
								}
							}

							if (reverse) {
								index--;
							} else {
								index++;
							}
						}
						if (string.IsNullOrEmpty(arguments)) {
							e.Result = Internationalization.Error_Path_Not_Exist;
						} else {
							Process.Start(Settings.Default.PLAYER, arguments);
						}
					}
				} catch (Exception ex) {
					ErrorLogger.Log("Music_Tab.PlayAlbum(); An error occurred", ex);
					e.Result = ex.Message;
				}
			};
			bw.RunWorkerCompleted += (sender, e) => {
				//Show message to user
				if (e.Result != null) {
					WPFMessageBox.Show(Application.Current.MainWindow, e.Result.ToString(), Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Hand);
				}
				this.playTrackBlock.Visibility = Visibility.Hidden;

				this.ReselectAlbumList();
			};
			bw.RunWorkerAsync();

			this.playTrackBlock.Visibility = Visibility.Visible; //Display Play Image
		}

		/// <summary>
		/// Writes the rating for all of the album's tracks to the database, then sets the same
		/// value on each track in the view and on the album's average. The flag is raised before
		/// RunWorkerAsync so the watcher skips the Rating changes made by the worker.
		/// </summary>
		public void UpdateAlbumRating(double newRating) {
			if (this.CurrentAlbum == null) return;
			ListCollectionView view = CollectionViewSource.GetDefaultView(this.CurrentAlbum.Tracks) as ListCollectionView;
			// Taken now, as another album may be selected before the worker runs.
			Album ratedAlbum = this.CurrentAlbum;

			BackgroundWorker bw = new BackgroundWorker();
			bw.DoWork += (sender, args) => {
				//Update everything in the database
				this._musicDB.UpdateAlbumTrackRating(ratedAlbum.Id, newRating);

				//Update track items
				for (int i = 0; i < view.Count; i++) {
					Track track = view.GetItemAt(i) as Track;
					if (track != null) {
						track.Rating = newRating;
					}
				}

				//Update album item
				ratedAlbum.AverageRating = newRating;
			};
			// Clears the flag, then repositions the album for a rating sort in the same way as
			// after a single track's rating change.
			bw.RunWorkerCompleted += (sender, e) => {
				this._isUpdatingAlbumRating = false;
				if ("Rating".Equals(this.albumSortBox.SelectedValue)) {
					//Save current album, album will move up/down, refresh current album
					Album album = this.CurrentAlbum;

					//Adjust album position
					if (this.ViewKind == MusicView.AlbumView) {
						int index = this.AllAlbums.IndexOf(album);
						this.AllAlbums.Remove(album);
						this.AllAlbums.Insert(index, album);

						this.CurrentAlbum = this.AllAlbums[index];
					} else {
						int index = this.CurrentArtist.Albums.IndexOf(album);
						this.CurrentArtist.Albums.Remove(album);
						this.CurrentArtist.Albums.Insert(index, album);

						this.CurrentAlbum = this.CurrentArtist.Albums[index];
					}
					this.albumList.Focus();
					this.CurrentAlbum.IsSelected = true;
				}
			};
			this._isUpdatingAlbumRating = true;
			bw.RunWorkerAsync();
		}

		/// <summary>
		/// Called after play completes so keys such as Back act on the album tree.
		/// </summary>
		private void ReselectAlbumList() {
			//Set focus in album list for keys (i.e. go back button)
			this.albumList.Focus();
		}
		#endregion

		#endregion

		#region IWatcherTab Implementations
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged for the bindings; the setters above and searchBox_PreviewKeyDown
		/// all notify through this method.
		/// </summary>
		public void OnChanged(string propertyName) {
			if (this.PropertyChanged != null) {
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Keys forwarded from the host. A case that acts returns; a case that breaks leaves the
		/// key unused.
		/// </summary>
		public void HandleKeyDown(KeyEventArgs e) {
			switch (e.Key) {
				case Key.Back:
				case Key.Escape:
					// Back and Escape return to the artist list only in the artist view and only
					// when no text box has focus, so editing search text still works.
					if (!(Keyboard.FocusedElement is TextBox) && this.ShowAlbumList && this.ViewKind != MusicView.AlbumView) {
						this.ShowAlbumList = false;
						return;
					}
					break;

				case Key.F5:
					this.RefreshList();
					return;

				case Key.Return:
				case Key.I:
					if ((Keyboard.FocusedElement is ListBoxItem || Keyboard.FocusedElement is ListBox) && this.CurrentArtist != null) {
						this.ShowAlbumList = true;
						return;
					}
					break;

				case Key.F: //Find
					// Windows reports AltGr as Ctrl+Alt, so the RightAlt check keeps AltGr+F from
					// acting as Ctrl+F.
					if ((Keyboard.Modifiers & ModifierKeys.Control) > 0 && !Keyboard.IsKeyDown(Key.RightAlt)) {
						this.filterExpander.IsExpanded = true;

						// The 100 ms delay lets the expander open before the search box of the
						// visible pane takes focus and selects its text.
						Timer focusTimer = new Timer(100);
						focusTimer.Elapsed += (s, a) => {
							focusTimer.Stop();
							this.Dispatcher.Invoke(new Action(() => {
								if (!this.ShowAlbumList) {
									Keyboard.Focus(this.artistSearchBox);
									this.artistSearchBox.SelectAll();
								} else {
									Keyboard.Focus(this.albumSearchBox);
									this.albumSearchBox.SelectAll();
								}
							}));
						};
						focusTimer.Start();
						return;
					}
					break;

				case Key.W:
					if (Keyboard.FocusedElement is TreeViewItem && this.CurrentTrack != null) {
						this.PlayTrack();
						return;
					}
					break;

				case Key.Left:
					// Ctrl+Left in the album pane steps to the previous artist. Handled is set so
					// the key does not also move the selection in the tree.
					if (this.ShowAlbumList && (Keyboard.Modifiers & ModifierKeys.Control) > 0 && !Keyboard.IsKeyDown(Key.RightAlt)) {
						this.PreviousArtistButton_Click(this, e);
						e.Handled = true;
						return;
					} else if ((Keyboard.FocusedElement is TabControl || Keyboard.FocusedElement is TabItem) && this.ViewKind != MusicView.AlbumView) {
						this.ShowAlbumList = false;
						return;
					}
					break;

				case Key.Right:
					if (this.ShowAlbumList && (Keyboard.Modifiers & ModifierKeys.Control) > 0 && !Keyboard.IsKeyDown(Key.RightAlt)) {
						this.NextArtistButton_Click(this, e);
						e.Handled = true;
						return;
					} else if ((Keyboard.FocusedElement is TabControl || Keyboard.FocusedElement is TabItem) && this.ViewKind != MusicView.AlbumView) {
						this.ShowAlbumList = false;
						return;
					}
					break;
			}
		}

		/// <summary>
		/// A left click on the empty area of a list focuses the visible pane; in the artist pane it
		/// also clears CurrentArtist. A click inside a control whose DataContext is an Artist opens
		/// that artist. Other buttons refocus the main window when nothing has focus.
		/// </summary>
		public void HandleMouseDown(MouseButtonEventArgs e) {
			if (e.ChangedButton == MouseButton.Left) {
				IInputElement inputElement = e.MouseDevice.DirectlyOver;
				if (inputElement == null) return;

				if (inputElement is ScrollViewer || inputElement is TreeView || inputElement is ListView) {
					//Focus into element
					if (this.ShowAlbumList) {
						this.albumList.Focus();
					} else {
						this.artistList.Focus();
						this.CurrentArtist = null;
					}
				} else {
					Control control = inputElement.GetVisualParent<Control>();
					if (control == null) return;

					if (control.DataContext is Artist) {
						this.CurrentArtist = control.DataContext as Artist;
						this.ShowAlbumList = true;
					}
				}
			} else if (Keyboard.FocusedElement == null) {
				Application.Current.MainWindow.Focus();
			}
		}

		/// <summary>
		/// Makes the album or track under the pointer current and marks it selected, but only when
		/// it differs from the current one.
		/// </summary>
		public void HandleMouseUp(MouseButtonEventArgs e) {
			IInputElement inputElement = e.MouseDevice.DirectlyOver;
			if (inputElement != null) {
				TreeViewItem tvi = inputElement.GetVisualParent<TreeViewItem>();
				if (tvi == null || tvi.DataContext == null) return;

				if (tvi.DataContext is Album && tvi.DataContext != this.CurrentAlbum) {
					this.CurrentAlbum = tvi.DataContext as Album;
					this.CurrentAlbum.IsSelected = true;
				} else if (tvi.DataContext is Track && tvi.DataContext != this.CurrentTrack) {
					this.CurrentTrack = tvi.DataContext as Track;
					this.CurrentTrack.IsSelected = true;
				}
			}
		}

		/// <summary>
		/// PlayTrack plays CurrentTrack; HandleMouseUp sets CurrentTrack to a clicked track item.
		/// </summary>
		public void HandleMouseDoubleClick(MouseButtonEventArgs e) {
			if (e.ChangedButton != MouseButton.Left) return;

			IInputElement inputElement = e.MouseDevice.DirectlyOver;
			if (inputElement != null) {
				TreeViewItem tvi = inputElement.GetVisualParent<TreeViewItem>();
				if (tvi != null && tvi.DataContext is Track) {
					this.PlayTrack();
				}
			}
		}
		#endregion
	}
}
