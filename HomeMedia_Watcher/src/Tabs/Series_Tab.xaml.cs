/*
 * Lets the user browse a list of series, open one to see its seasons and episodes in a tree, view
 * episode details in an embedded info display, play episodes or whole seasons, and mark them
 * watched. OnInitialized connects the database and builds the loader worker, and the first visible
 * Loaded event triggers RefreshList, so that order is required. CurrentSeries, CurrentSeason and
 * CurrentEpisode hold the shared selection, and the XAML binds to them through PropertyChanged.
 * Keyboard and mouse input comes in through the public Handle methods and the routed commands,
 * while database writes and playback run on BackgroundWorkers whose completion handlers update the
 * UI.
 */
using HomeMedia_Main;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.Series_Files;
using HomeMedia_Main.Series_Files.DatabaseObjects;
using HomeMedia_Main.wpf;
using HomeMedia_Watcher.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace HomeMedia_Watcher.Tabs
{
    /// <summary>
    /// Interaction logic for Series_Tab.xaml
    /// </summary>
    public partial class Series_Tab : UserControl, INotifyPropertyChanged, IWatcherTab
    {
        #region Private fields
                
        /// <summary>
        /// Created and connected in OnInitialized and also handed to infoDisplay, so the tab and
        /// the info display share one database object.
        /// </summary>
        private SeriesDatabase seriesDB;
        /// <summary>
        /// The single worker that fills AllSeries. RefreshList checks IsBusy on it, so only one
        /// load runs at a time; the marking and playing methods create their own local workers
        /// instead.
        /// </summary>
        private BackgroundWorker bw;

        /// <summary>
        /// Backing fields for the current selection. The season and episode setters clear
        /// IsSelected on the old value before replacing it.
        /// </summary>
        private Series _currentSeries;
        private Season _currentSeason;
        private Episode _currentEpisode;

        /// <summary>
        /// Click state used only by HandleMouseDown to tell a single click on an episode apart from
        /// repeated clicks on the same item.
        /// </summary>
        private System.Timers.Timer _clickTimer;
        private int _clickCounter = 0;
        private Control _lastClickedItem;

        /// <summary>
        /// _isAlreadyLoaded limits the automatic initial load to the first visible Loaded event.
        /// _showSeasonList backs ShowSeasonList.
        /// </summary>
        private bool _isAlreadyLoaded;
        private bool _showSeasonList;

        #endregion

        #region Public fields

        /// <summary>
        /// Cleared by RefreshList before each load and then filled by GetSeriesFilling on the
        /// loader worker; the view binds to it because DataContext is this control.
        /// </summary>
        public ObservableCollection<Series> AllSeries { get; set; }

        /// <summary>
        /// False shows the series list and true shows the season tree. Leaving the tree moves focus
        /// to the series list and resets the season search box and watched box to their first
        /// entry; entering it focuses the tree.
        /// </summary>
        public bool ShowSeasonList
        {
            get { return _showSeasonList; }
            set
            {
                // The early return keeps repeated assignments of the same value from moving focus
                // or clearing the search text again.
                if (_showSeasonList == value)
                {
                    return;
                }

                _showSeasonList = value;
                this.OnChanged("ShowSeasonList");

                if (!_showSeasonList)
                {
                    seriesList.Focus();

                    seasonSearchBox.Clear();
                    seasonWatchedBox.SelectedIndex = 0;
                }
                else
                {
                    seasonList.Focus();
                }
            }
        }

        /// <summary>
        /// Unlike the season and episode setters, this one has no equality check, so it raises
        /// PropertyChanged on every assignment and leaves IsSelected alone.
        /// </summary>
        public Series CurrentSeries
        {
            get { return _currentSeries; }
            set
            {
                _currentSeries = value;
                this.OnChanged("CurrentSeries");
            }
        }

        public Season CurrentSeason
        {
            get { return _currentSeason; }
            set
            {
                if (_currentSeason == value)
                {
                    return;
                }

                // Only the old season is deselected; the new one's IsSelected is set by callers
                // such as HandleMouseUp and SelectFirstSeason.
                if (_currentSeason != null)
                {
                    _currentSeason.IsSelected = false;
                }

                _currentSeason = value;
                this.OnChanged("CurrentSeason");
            }
        }

        public Episode CurrentEpisode
        {
            get { return _currentEpisode; }
            set
            {
                if (_currentEpisode == value)
                {
                    return;
                }

                // Same rule as CurrentSeason: the old episode is deselected, and the new one is
                // not selected here.
                if (_currentEpisode != null)
                {
                    _currentEpisode.IsSelected = false;
                }

                _currentEpisode = value;
                this.OnChanged("CurrentEpisode");
            }
        }

        /// <summary>
        /// True only while the last key pressed in a search box was Return. It has no notification
        /// of its own, so searchBox_PreviewKeyDown raises it by hand.
        /// </summary>
        public bool ForceFilter { get; set; }

        /// <summary>
        /// Starts at 14 and is recomputed by UserControl_SizeChanged within the range 14 to 34.
        /// </summary>
        private double _smallFontSize = 14;
        public double SmallFontSize
        {
            get { return _smallFontSize; }
            set
            {
                if (_smallFontSize == value)
                {
                    return;
                }

                _smallFontSize = value;

                this.OnChanged("SmallFontSize");
            }
        }

        #endregion

        #region Constructor

        public Series_Tab()
        {
            this.InitializeComponent();

            // Making the control its own data context lets the XAML bind directly to AllSeries,
            // ShowSeasonList, the selection properties and SmallFontSize.
            this.DataContext = this;
        }

        #endregion

        #region Overrides

        protected override void OnInitialized(EventArgs e)
        {
            // Everything below shares one try block, so an exception from Connect is logged and
            // the rest of the setup, including bw and the infoDisplay events, is skipped.
            base.OnInitialized(e);

            try
            {
                AllSeries = new ObservableCollection<Series>();

                seriesDB = new SeriesDatabase();
                seriesDB.Connect();

                infoDisplay.SeriesDb = seriesDB;

                bw = new BackgroundWorker();
                // The bound collection itself is handed to GetSeriesFilling, which fills it; the
                // tab does no copying or merging of its own.
                bw.DoWork += (sender, args) => seriesDB.GetSeriesFilling(AllSeries);
                // Only failures need handling here, because a successful load has already put its
                // items into AllSeries.
                bw.RunWorkerCompleted += (sender, args) =>
                {
                    if (args.Error != null)
                    {
                        ErrorLogger.Log("Series_Tab.RefreshList();An error occurred while trying to load the list of series", args.Error);
                    }
                };

                // Previous and next requests from the info display come back to this tab, because
                // these handlers walk the season tree and its filtered views.
                infoDisplay.ShowNextEpisode += this.ShowNextEpisode;
                infoDisplay.ShowPreviousEpisode += this.ShowPreviousEpisode;
                // When the info display changes an episode, the season's filtered view is
                // refreshed so that an episode that no longer matches the watched filter drops out
                // or appears. With the watched box at index 0 or with no selection, no refresh is
                // done.
                infoDisplay.EpisodeInfoUpdated += (sender, args) =>
                {
                    //refresh filtered episodevalues
                    if (seasonWatchedBox.SelectedIndex <= 0)
                    {
                        return;
                    }

                    // GetDefaultView returns the same shared view that the tree binds to, so
                    // Refresh re-applies that view's filter.
                    var cv = CollectionViewSource.GetDefaultView(CurrentSeason.Episodes) as ListCollectionView;
                    if (cv == null)
                    {
                        return;
                    }

                    cv.Refresh();
                };
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Series_Tab.OnInitialized; (W)An error occurred while trying to connect to the series database", ex);
            }
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //I dont care that this is run again when the watcher restores from minimized
            if (!_isAlreadyLoaded && this.IsVisible)
            {
                _isAlreadyLoaded = true;
                this.RefreshList();
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // Takes 95% of the height and divides it by the font's line spacing, then by 20.
                // For example, a height of 1000 with LineSpacing 1.25 gives (1000 - 50) / 1.25 =
                // 760, and 760 / 20 = 38, clamped to 34; a height of 400 gives 304 / 20 = 15.2.
                var size = (this.ActualHeight - (this.ActualHeight * 5 / 100)) / this.FontFamily.LineSpacing;
                this.SmallFontSize = Math.Max(14, Math.Min(34, size / 20));
            }
        }

        private void searchBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every other key sets ForceFilter back to false, and the change is announced even
            // when the value stays the same.
            if (e.Key == Key.Return)
            {
                this.ForceFilter = true;
            }
            else
            {
                this.ForceFilter = false;
            }

            this.OnChanged("ForceFilter");
        }

        #region Commandbindings

        /// <summary>
        /// Opening the seasons only sets ShowSeasonList; the tree shows whatever CurrentSeries is.
        /// </summary>
        public static RoutedCommand SeriesInfoCommand = new RoutedCommand();
        private void SeriesInfo_Executed(object sender, RoutedEventArgs e)
        {
            this.ShowSeasonList = true;
        }

        private void CanExecute_CheckSeriesForNull(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CurrentSeries != null;
        }

        public static RoutedCommand EpisodeInfoCommand = new RoutedCommand();
        private void EpisodeInfo_Executed(object sender, RoutedEventArgs e)
        {
            this.ShowEpisodeInfo();
        }

        private void CanExecute_CheckEpisodeForNull(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CurrentEpisode != null;
        }

        public static RoutedCommand WatchEpisodeCommand = new RoutedCommand();
        private void WatchEpisode_Executed(object sender, RoutedEventArgs e)
        {
            this.PlayEpisode();
        }

        private void CanExecute_WatchEpisode(object sender, CanExecuteRoutedEventArgs e)
        {
            // Playing also needs a non-empty Path, so an episode without a file keeps this command
            // disabled.
            e.CanExecute = this.CurrentEpisode != null && !string.IsNullOrEmpty(this.CurrentEpisode.Path);
        }

        public static RoutedCommand WatchSeasonCommand = new RoutedCommand();
        private void WatchSeason_Executed(object sender, RoutedEventArgs e)
        {
            this.PlaySeason();
        }

        public static RoutedCommand MarkSeriesWatchedCommand = new RoutedCommand();
        private void MarkSeriesWatched_Executed(object sender, RoutedEventArgs e)
        {
            this.MarkSeries();
        }

        public static RoutedCommand MarkSeasonWatchedCommand = new RoutedCommand();
        private void MarkSeasonWatched_Executed(object sender, RoutedEventArgs e)
        {
            // Toggles the season flag by passing the opposite of its current value; CurrentSeason
            // must be non-null when this runs.
            this.MarkSeason(!this.CurrentSeason.Watched);
        }

        private void CanExecute_CheckSeasonForNull(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CurrentSeason != null;
        }

        public static RoutedCommand MarkEpisodeWatchedCommand = new RoutedCommand();
        private void MarkEpisodeWatched_Executed(object sender, RoutedEventArgs e)
        {
            // Marking a single episode goes through the info display, while series and season
            // marking is done in this class.
            this.infoDisplay.MarkEpisode(this.CurrentEpisode, !this.CurrentEpisode.Watched);
        }

        #endregion

        #region Copied main and cast team

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshList();
        }

        private void RefreshList()
        {
            // A request that arrives while a load is running is dropped. Otherwise the tab returns
            // to the series list and empties AllSeries on the UI thread before starting the
            // worker, so each load fills an empty collection.
            try
            {
                if (!bw.IsBusy)
                {
                    this.ShowSeasonList = false;
                    AllSeries.Clear();
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Series_Tab.RefreshList();An error occurred while trying to refresh the list of series", ex);
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowSeasonList = false;
        }

        private void PreviousSeriesButton_Click(object sender, RoutedEventArgs e)
        {
            // Moves in the list's displayed order and wraps from the first item to the last. With
            // 5 items and SelectedIndex 0, ind goes to -1 and then 4; with no selection (-1) it
            // goes to -2, also becoming 4. An empty list leaves ind at -1, and the range check
            // skips the assignment.
            var ind = seriesList.SelectedIndex - 1;

            if (ind < 0)
            {
                ind = seriesList.Items.Count - 1;
            }

            if (ind >= 0 && ind < seriesList.Items.Count)
            {
                this.CurrentSeries = seriesList.Items[ind] as Series;
            }

            // Runs even when the series did not change, so the first season is reselected in every
            // case.
            this.SelectFirstSeason();
        }

        private void NextSeriesButton_Click(object sender, RoutedEventArgs e)
        {
            // Wraps forward the same way: from the last index (count - 1), ind reaches count and
            // resets to 0, and with no selection -1 + 1 gives 0.
            var ind = seriesList.SelectedIndex + 1;

            if (ind >= seriesList.Items.Count)
            {
                ind = 0;
            }

            if (ind >= 0 && ind < seriesList.Items.Count)
            {
                this.CurrentSeries = seriesList.Items[ind] as Series;
            }
            
            this.SelectFirstSeason();
        }

        private void SelectFirstSeason()
        {
            // Waits 100 ms before selecting, so the tree can first update for the newly set
            // CurrentSeries. The timer is stopped on its first tick, so it fires once, and because
            // it ticks on a pool thread the work is marshalled through Dispatcher.Invoke. An empty
            // tree makes Items[0] throw, and the catch logs it.
            var timer = new System.Timers.Timer(100);
            timer.Elapsed += new ElapsedEventHandler((sender, args) =>
            {
                timer.Stop();

                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        var season = this.seasonList.Items[0] as Season;
                        if (season == null)
                        {
                            return;
                        }

                        // The selection is set on the Season object itself, not on a tree node.
                        season.IsSelected = true;

                        this.seasonList.Focus();
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.Log("Series_Tab.SelectFirstSeason();An error occurred while trying to select the first season", ex);
                    }
                }));
            });

            timer.Start();
        }

        #endregion

        #region Cast team Series_View

        public void MarkSeries()
        {
            // Flips the series flag and writes it on a worker thread. When the series watched
            // filter is active (index above 0), completion removes the series and inserts it again
            // at the same index so the filtered view checks it again, then sets CurrentSeries
            // again in case the removal dropped the selection.
            if (CurrentSeries == null)
            {
                return;
            }

            var bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler((sender, e) =>
            {
                CurrentSeries.Watched = !CurrentSeries.Watched;
                seriesDB.MarkSeriesWatched(CurrentSeries.OnlineId, CurrentSeries.Watched, true);
            });
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) =>
            {
                //just refresh the filter if the box is selected
                if (seriesWatchedBox.SelectedIndex <= 0)
                {
                    return;
                }

                var oldSeries = CurrentSeries;
                // For a series at index 3, Remove and Insert put it back at 3, so the order is
                // unchanged; only the change notifications differ.
                var index = AllSeries.IndexOf(oldSeries);
                this.AllSeries.Remove(oldSeries);
                this.AllSeries.Insert(index, oldSeries);
                this.CurrentSeries = this.AllSeries[index];
            });

            bw.RunWorkerAsync();
        }

        private void ShowEpisodeInfo()
        {
            try
            {
                // The season is corrected first so that the season number passed on matches the
                // episode. Setting infoDisplay.CurrentEpisode opens the display, since the close
                // paths in HandleKeyDown and HandleMouseDown set it to null.
                CheckForCorrectSeason();

                this.infoDisplay.CurrentEpisode = this.CurrentEpisode;
                this.infoDisplay.CurrentSeasonNumber = CurrentSeason.Number;
                this.infoDisplay.CurrentSeriesTitle = this.CurrentSeries.Title;
                this.infoDisplay.CurrentSeriesBackdrop = CurrentSeries.BackdropThumb;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Series_Tab.ShowEpisodeInfo(s,e);An error occurred while trying to show episode information", ex);
            }
        }

        private void SeasonList_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Keeps the selection properties in line with the tree. Picking an episode changes
                // the season only if the episode belongs to another one; picking a season clears
                // the episode, which disables the episode commands.
                var item = seasonList.SelectedItem;
                if (item is Episode)
                {
                    this.CurrentEpisode = item as Episode;
                    this.CheckForCorrectSeason();
                }
                else if (item is Season)
                {
                    this.CurrentEpisode = null;
                    this.CurrentSeason = item as Season;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Series_Tab.SeasonList_SelectedItemChanged(s,e);An error occurred while trying to select correct item", ex);
            }
        }

        private void CheckForCorrectSeason()
        {
            if (CurrentEpisode == null)
            {
                return;
            }

            // Scans only the tree's top-level items for a season whose OnlineId equals the
            // episode's SeasonId, which is needed after episode navigation crosses into another
            // season. If none matches, CurrentSeason stays as it was.
            if (CurrentSeason == null || CurrentSeason.OnlineId != CurrentEpisode.SeasonId)
            {
                for (var i = 0; i < seasonList.Items.Count; i++)
                {
                    var season = seasonList.Items[i] as Season;
                    if (season != null && season.OnlineId == CurrentEpisode.SeasonId)
                    {
                        this.CurrentSeason = season;
                        break;
                    }
                }
            }
        }

        private void EpisodeInfo_VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // While the info display is shown the rest of the tab is disabled, so clicks and keys
            // do not reach the lists. When it hides, the grid is enabled again and focus returns
            // to the season tree.
            if (e.NewValue is bool && !((bool)e.NewValue))
            {
                contentGrid.IsEnabled = true;
                this.ReselectSeasonList();
            }
            else
            {
                contentGrid.IsEnabled = false;
            }
        }

        /// <summary>
        /// Used when the user presses the home-key. This will always the Series_Files.DatabaseObjects.Episode after a filter
        /// </summary>
        private void ShowFirstEpisode()
        {
            try
            {
                // Always uses the first season in the tree and position 0 of its filtered view, so
                // this is the first visible episode of the series, not of the current season. If
                // that season's view is empty nothing changes, even if later seasons have
                // episodes, and an empty tree makes Items[0] throw into the catch.
                var index = 0;
                var season = this.seasonList.Items[index] as Season;
                if (season == null)
                {
                    return;
                }

                var cv = CollectionViewSource.GetDefaultView(season.Episodes) as ListCollectionView;
                if (cv == null)
                {
                    return;
                }
                
                var ind = 0;
                if (ind >= 0 && ind < cv.Count)
                {
                    CurrentEpisode = cv.GetItemAt(ind) as Episode;
                    this.ShowEpisodeInfo();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Series_Tab().ShowFirstEpisode;An error occurred while trying to show first episode", ex);
            }
        }

        /// <summary>
        /// Used when the user presses the end-key. This will always the Series_Files.DatabaseObjects.Episode after a filter
        /// </summary>
        private void ShowLastEpisode()
        {
            try
            {
                // Mirrors ShowFirstEpisode with the last season and the last item of its filtered
                // view. With no seasons, index is -1 and the indexer throws into the catch.
                var index = this.seasonList.Items.Count - 1;
                var season = this.seasonList.Items[index] as Season;
                if (season == null)
                {
                    return;
                }

                var cv = CollectionViewSource.GetDefaultView(season.Episodes) as ListCollectionView;
                if (cv == null)
                {
                    return;
                }
                
                var ind = cv.Count - 1;
                if (ind >= 0 && ind < cv.Count)
                {
                    CurrentEpisode = cv.GetItemAt(ind) as Episode;
                    this.ShowEpisodeInfo();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Series_Tab().ShowLastEpisode;An error occurred while trying to show last episode", ex);
            }
        }

        private void ShowPreviousEpisode(object sender, EventArgs e)
        {
            try
            {
                // Works on the filtered views, so episodes hidden by the current filter are
                // skipped. If CurrentSeason is not among the tree's items, nothing moves.
                var seasonIndex = seasonList.Items.IndexOf(CurrentSeason);
                if (seasonIndex < 0)
                {
                    return;
                }

                var cv = CollectionViewSource.GetDefaultView(CurrentSeason.Episodes) as ListCollectionView;
                if (cv == null)
                {
                    return;
                }

                // IndexOf returns -1 for an episode that is not in the filtered view, so episodeIndex
                // becomes -2 and the code moves on to the previous season. The loop walks
                // backwards through seasonList.Items, wrapping from index 0 to the last season. It
                // skips seasons whose filtered view is empty and lands on the last visible
                // episode; back at the starting season it stops, even if that view is empty.
                var episodeIndex = cv.IndexOf(CurrentEpisode) - 1;

                // For example, with 3 visible episodes and the current one at position 2,
                // episodeIndex is 1 and the move stays in the season; from position 0 it is -1,
                // and the loop runs.
                if (episodeIndex < 0)
                {
                    var start = seasonIndex;
                    //get and update the value to the previous season, that has at least one episode and set the episode index to the last value
                    do
                    {
                        seasonIndex--;
                        if (seasonIndex < 0)
                        {
                            seasonIndex = seasonList.Items.Count - 1;
                        }

                        var season = seasonList.Items[seasonIndex] as Season;
                        cv = CollectionViewSource.GetDefaultView(season.Episodes) as ListCollectionView;
                        if (cv == null)
                        {
                            return;
                        }
                    } while (cv.Count == 0 && seasonIndex != start);

                    episodeIndex = cv.Count - 1;
                }
                
                // After a full loop that ends back at an empty starting view, episodeIndex is -1
                // and the range check leaves the selection unchanged.
                if (episodeIndex >= 0 && episodeIndex < cv.Count)
                {
                    CurrentEpisode = cv.GetItemAt(episodeIndex) as Episode;
                    this.ShowEpisodeInfo();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Series_Tab().ShowPreviousEpisode;An error occurred while trying to show previous episode", ex);
            }
        }

        private void ShowNextEpisode(object sender, EventArgs e)
        {
            try
            {
                // Counterpart of ShowPreviousEpisode, with the same filtered-view and
                // tree-membership rules.
                var seasonIndex = seasonList.Items.IndexOf(CurrentSeason);
                if (seasonIndex < 0)
                {
                    return;
                }

                var cv = CollectionViewSource.GetDefaultView(CurrentSeason.Episodes) as ListCollectionView;
                if (cv == null)
                {
                    return;
                }

                // IndexOf returns -1 for an episode missing from the filtered view, which gives
                // episodeIndex 0. Such an episode therefore moves to the first visible episode of the same
                // season. Past the end, the loop walks forward through the seasons, wrapping to
                // index 0, and skips seasons whose filtered view is empty, stopping once it is back
                // at the starting season.
                var episodeIndex = cv.IndexOf(CurrentEpisode) + 1;

                // With 4 visible episodes and the current one at position 3, episodeIndex is 4,
                // which equals Count, so the next season with visible episodes is searched and its
                // position 0 is taken.
                if (episodeIndex >= cv.Count)
                {
                    var start = seasonIndex;
                    //get and update the value to the next season, that has at least one episode and set the episode index to the first value
                    do
                    {
                        seasonIndex++;
                        if (seasonIndex >= seasonList.Items.Count)
                        {
                            seasonIndex = 0;
                        }

                        var season = seasonList.Items[seasonIndex] as Season;
                        cv = CollectionViewSource.GetDefaultView(season.Episodes) as ListCollectionView;
                        if (cv == null)
                        {
                            return;
                        }
                    } while (cv.Count == 0 && seasonIndex != start);

                    episodeIndex = 0;
                }
                
                // If the walk ends back at an empty starting view, Count is 0, so index 0 fails
                // this check and nothing changes.
                if (episodeIndex >= 0 && episodeIndex < cv.Count)
                {
                    CurrentEpisode = cv.GetItemAt(episodeIndex) as Episode;
                    this.ShowEpisodeInfo();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Series_Tab().ShowNextEpisode;An error occurred while trying to show next episode", ex);
            }
        }

        private void PlayEpisode()
        {            
            // The actual playback is done by infoDisplay.PlayEpisode. The handler passed to it is
            // the only thing that hides playEpisodeBlock and restores focus after an episode is
            // played from the tree.
            if (!infoDisplay.IsVisible)
            {
                playEpisodeBlock.Visibility = Visibility.Visible; // show the local label

                // play the episode, and after that, restore the visibility of the season list
                infoDisplay.PlayEpisode(CurrentEpisode,
                    new RunWorkerCompletedEventHandler((sender, e) =>
                    {
                        playEpisodeBlock.Visibility = Visibility.Hidden;

                        this.ReselectSeasonList();
                    })
                );
            }
            else
            {
                // With the display open, null is passed, so the local label and the focus are left
                // alone.
                infoDisplay.PlayEpisode(CurrentEpisode, null);
            }
        }

        /// <summary>
        /// Plays every visible episode of the current season in the filtered view's order, reversed
        /// when OPEN_REVERSE is set. If PLAYER is empty or no file exists at that path, each
        /// existing episode file is started separately through Process.Start(path). Otherwise all
        /// existing paths are passed to one PLAYER process as a single argument string. An error
        /// text in e.Result goes back to the completion handler.
        /// </summary>
        public void PlaySeason()
        {
            if (CurrentSeason == null)
            {
                return;
            }

            // The view is fetched on the UI thread and captured by the worker, so the order and
            // filter are those of the view the tree shows.
            var cv = CollectionViewSource.GetDefaultView(CurrentSeason.Episodes) as ListCollectionView;
            
            var bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler((sender, e) =>
            {
                try
                {
                    var reverse = Properties.Settings.Default.OPEN_REVERSE;
                    var start = 0;
                    if(reverse)
                    {
                        // With 5 visible episodes and reverse set, the loop runs i = 4, 3, 2, 1,
                        // 0; without reverse it runs 0 to 4.
                        start = cv.Count - 1;
                    }

                    if(string.IsNullOrEmpty(Properties.Settings.Default.PLAYER) || !File.Exists(Properties.Settings.Default.PLAYER))
                    {
                        var pathFound = false;
                        // One loop serves both directions: && binds tighter than ||, so the
                        // condition reads (reverse && i >= 0) || (!reverse && i < cv.Count), and
                        // the body picks the step.
                        for(var i = start; reverse && i >= 0 || !reverse && i < cv.Count; )
                        {
                            var episode = cv.GetItemAt(i) as Episode;
                            if(episode != null)
                            {
                                var path = episode.Path;
                                if (File.Exists(path))
                                {
                                    Process.Start(path);
                                    // pathFound becomes true once any file has been started;
                                    // missing files are skipped silently.
                                    pathFound = true;
                                }
                            }

                            if(reverse)
                            {
                                --i;
                            }
                            else
                            {
                                ++i;
                            }
                        }

                        if (!pathFound)
                        {
                            e.Result = Internationalization.Error_Path_Not_Exist;
                        }
                    }
                    else
                    {
                        var paths = string.Empty;
                        for(var i = start; reverse && i >= 0 || !reverse && i < cv.Count;)
                        {
                            var episode = cv.GetItemAt(i) as Episode;
                            if(episode != null)
                            {
                                var path = episode.Path;
                                if (File.Exists(path))
                                {
                                    // Each path is wrapped in double quotes and followed by a
                                    // space, so two files give "a.mkv" "b.mkv" with a trailing
                                    // space, and paths containing spaces stay single arguments.
                                    paths += string.Format("\"{0}\" ", path);
                                }
                            }

                            if (reverse)
                            {
                                --i;
                            }
                            else
                            {
                                ++i;
                            }
                        }

                        if (string.IsNullOrEmpty(paths))
                        {
                            e.Result = Internationalization.Error_Path_Not_Exist;
                        }
                        else
                        {
                            Process.Start(Properties.Settings.Default.PLAYER, paths);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("Series_Tab.PlaySeason(); An error occurred", ex);
                    // The exception message becomes the Result, so it appears in the same error
                    // box as a missing path.
                    e.Result = ex.Message;
                }
            });

            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) =>
            {
                // A null Result means at least one file or the player was started, and only then
                // may AUTO_WATCH mark the season.
                if (e.Result != null)
                {
                    WPFMessageBox.Show(Application.Current.MainWindow, e.Result.ToString(), Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (Properties.Settings.Default.AUTO_WATCH)
                {
                    this.MarkSeason(true); // player started succesfully => mark the season as watched
                }

                // Runs on every outcome. The label was made visible after RunWorkerAsync in the
                // same UI-thread call, and the completion handler runs later on the UI thread, so
                // that order still holds.
                playEpisodeBlock.Visibility = Visibility.Hidden;

                this.ReselectSeasonList();
            });

            bw.RunWorkerAsync();

            playEpisodeBlock.Visibility = Visibility.Visible;
        }

        public void MarkSeason(bool watched)
        {
            // Returns when there is no season or the flag already has the requested value, so two
            // calls with the same value write once. The season is captured in a local, so the
            // worker and the completion handler act on the season that was current at the call
            // even if the selection changes in between.
            if (CurrentSeason == null || CurrentSeason.Watched == watched)
            {
                return;
            }

            var season = CurrentSeason;
            var bw = new BackgroundWorker();

            bw.DoWork += new DoWorkEventHandler((sender, e) =>
            {
                season.Watched = watched;
                seriesDB.MarkSeasonWatched(season.OnlineId, watched, true);
            });

            // A failed write is logged and the season's flag goes back to what the database holds.
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) =>
            {
                if (e.Error != null)
                {
                    ErrorLogger.Log("Series_Tab.MarkSeason(w); An error occurred", e.Error);
                    season.Watched = !watched;
                }
            });

            bw.RunWorkerAsync();
        }

        private void ReselectSeasonList()
        {
            //reselect the season list
            this.seasonList.Focus();
        }

        #endregion

        #region PropertyChanged

        /// <summary>
        /// Raised by the setters and by searchBox_PreviewKeyDown; the bindings listen to it because
        /// DataContext is this control.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Keyboard and Mouse events

        public void HandleKeyDown(KeyEventArgs e)
        {
            // Each key acts on the info display first when it is visible, then on the season tree
            // or series list. e.Handled is set only in the Home, End and arrow cases.
            switch (e.Key)
            {
                case Key.Back:
                case Key.Escape:
                    // Back and Escape close one layer at a time: nothing happens while a TextBox
                    // has focus, then the info display closes, then the season tree.
                    if (Keyboard.FocusedElement is TextBox)
                    {
                        //let the system take over
                    }
                    else if (CurrentEpisode != null && infoDisplay.IsVisible)
                    {
                        infoDisplay.CurrentEpisode = null;
                    }
                    else if (ShowSeasonList)
                    {
                        this.ShowSeasonList = false; 
                    }
                    break;
                case Key.F5:
                    this.RefreshList();
                    break;
                case Key.Enter:
                case Key.I:
                    if ((Keyboard.FocusedElement is ListBoxItem || Keyboard.FocusedElement is ListBox) && CurrentSeries != null)
                    {
                        this.ShowSeasonList = true;
                    }
                    else if (Keyboard.FocusedElement is TreeViewItem && CurrentEpisode != null)
                    {
                        this.ShowEpisodeInfo();
                    }
                    else if (e.Key == Key.I && infoDisplay.IsVisible)
                    {
                        infoDisplay.CurrentEpisode = null;
                    }
                    break;
                case Key.F:
                    // Ctrl+F expands the filter area and, 100 ms later on the UI thread, focuses
                    // and selects the search box of the list being shown. Right Alt is excluded
                    // because AltGr is reported as Ctrl plus Alt on Windows.
                    if (!infoDisplay.IsVisible && ((Keyboard.Modifiers & ModifierKeys.Control) > 0) && !Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        //make the expander buttons visible                        
                        filterExpander.IsExpanded = true;

                        var timer = new System.Timers.Timer(100);
                        timer.Elapsed += new ElapsedEventHandler((s, a) =>
                        {
                            timer.Stop();

                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                if (!ShowSeasonList)
                                {
                                    Keyboard.Focus(seriesSearchBox);
                                    seriesSearchBox.SelectAll();
                                }
                                else
                                {
                                    Keyboard.Focus(seasonSearchBox);
                                    seasonSearchBox.SelectAll();
                                }
                            }));
                        });  

                        timer.Start();
                    }
                    break;
                case Key.P:
                    // P plays from a focused episode in the tree or at any time while the info
                    // display is open.
                    if ((Keyboard.FocusedElement is TreeViewItem && CurrentEpisode != null) || infoDisplay.IsVisible)
                    {
                        this.PlayEpisode();
                    }
                    break;
                case Key.W:
                    // Ctrl+W toggles the current episode and Ctrl+Shift+W the current season,
                    // under the same focus condition as P.
                    if (((Keyboard.Modifiers & ModifierKeys.Control) > 0) && !Keyboard.IsKeyDown(Key.RightAlt)
                        && ((Keyboard.FocusedElement is TreeViewItem && CurrentEpisode != null) || infoDisplay.IsVisible))
                    {
                        if ((Keyboard.Modifiers & ModifierKeys.Shift) > 0)
                        {
                            this.MarkSeason(!CurrentSeason.Watched);
                        }
                        else
                        {
                            this.infoDisplay.MarkEpisode(CurrentEpisode, !CurrentEpisode.Watched);
                        }
                    }
                    break;
                case Key.Home:
                    if (infoDisplay.IsVisible)
                    {
                        this.ShowFirstEpisode();
                        e.Handled = true;                        
                    }
                    break;
                case Key.End:
                    if (infoDisplay.IsVisible)
                    {
                        this.ShowLastEpisode();
                        e.Handled = true;                        
                    }
                    break;
                case Key.Down:
                    if (infoDisplay.IsVisible)
                    {
                        infoDisplay.ScrollInfo(false);
                        e.Handled = true;                        
                    }
                    break;
                case Key.Left:
                    // Left and Right step through episodes while the info display is open, switch
                    // series with Ctrl in the season tree, and go back to the series list when a
                    // tab header has focus.
                    if (infoDisplay.IsVisible)
                    {
                        this.ShowPreviousEpisode(this, e);
                        e.Handled = true;                        
                    }
                    else if (ShowSeasonList && ((Keyboard.Modifiers & ModifierKeys.Control) > 0) && !Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        this.PreviousSeriesButton_Click(this, e);
                        e.Handled = true;
                    }                        
                    else if(Keyboard.FocusedElement is TabControl || Keyboard.FocusedElement is TabItem)
                    {
                        ShowSeasonList = false;
                    }
                    break;
                case Key.Right:
                    if (infoDisplay.IsVisible)
                    {
                        this.ShowNextEpisode(this, e);
                        e.Handled = true;
                    }
                    else if (ShowSeasonList && ((Keyboard.Modifiers & ModifierKeys.Control) > 0) && !Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        this.NextSeriesButton_Click(this, e);
                        e.Handled = true;
                    }
                    else if (Keyboard.FocusedElement is TabControl || Keyboard.FocusedElement is TabItem)
                    {
                        ShowSeasonList = false;
                    }
                    break;
                case Key.Up:
                    if (infoDisplay.IsVisible)
                    {
                        infoDisplay.ScrollInfo(true);
                        e.Handled = true;
                    }
                    break;
            }
        }

        public void HandleMouseDown(MouseButtonEventArgs e)
        {
            // episode info is visible, and it didnt have mouse over it => hide it
            if(infoDisplay.IsVisible && !infoDisplay.IsMouseOver)
            {
                infoDisplay.CurrentEpisode = null;
                e.Handled = true;
                return;
            }

            if (e.ChangedButton != MouseButton.Left || infoDisplay.IsVisible)
            {
                if (Keyboard.FocusedElement == null)
                {
                    Application.Current.MainWindow.Focus();
                }

                return;
            }

            var element = e.MouseDevice.DirectlyOver;
            if (element == null)
            {
                return;
            }

            //dont scroll into context menu-parent
            if (element is ScrollViewer || element is TreeView || element is ListView)
            {
                if (ShowSeasonList)
                {
                    seasonList.Focus();
                }
                else // if showepisodelist is false , then we must be showing seriers list
                {
                    seriesList.Focus();
                    CurrentSeries = null; //remove any previous series selection
                }
                return;
            }

            // The clicked item is identified by the DataContext of the Control that
            // GetVisualParent returns for the element under the mouse.
            var parent = element.GetVisualParent<Control>();
            if (parent == null)
            {
                return;
            }

            if (parent.DataContext is Series)
            {
                this.CurrentSeries = parent.DataContext as Series;
                ShowSeasonList = true;
            }
            else if (parent.DataContext is Episode)
            {
                // The timer is created once and reused. Each click on an episode stops and
                // restarts it, so the episode info appears 300 ms after a single click. Elapsed
                // runs off the UI thread, so ShowEpisodeInfo is marshalled through the dispatcher.
                // The counter counts consecutive clicks on the same item and is reset to 0 when
                // the timer fires.
                if (_clickTimer == null)
                {
                    _clickTimer = new System.Timers.Timer(300);
                    _clickTimer.Elapsed += new ElapsedEventHandler((s, a) =>
                    {
                        _clickTimer.Stop();

                        // A double click plays the episode instead, so only a single click opens the info.
                        if (_clickCounter == 1)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                ShowEpisodeInfo();
                            }));
                        }

                        _clickCounter = 0;
                    });
                }

                _clickTimer.Stop();

                // For example, two clicks on episode A within 300 ms leave the counter at 2 when
                // the timer fires, so no info opens; clicking A and then B sets it to 1 for B, so
                // B's info opens. The reset to 0 after each tick lets a later single click on the
                // same item reach 1 again.
                if (_lastClickedItem == parent)
                {
                    _clickCounter++;
                }
                else
                {
                    _clickCounter = 1;
                }

                _lastClickedItem = parent;

                _clickTimer.Start();
            }
        }

        public void HandleMouseUp(MouseButtonEventArgs e)
        {
            // The tree selection is taken on mouse up: the season or episode under the pointer
            // becomes current and is marked selected. Clicking the item that is already current
            // does nothing, and a season click does not clear CurrentEpisode itself.
            var element = e.MouseDevice.DirectlyOver;
            if (element == null)
            {
                return;
            }

            var parent = element.GetVisualParent<TreeViewItem>();

            if (parent == null || parent.DataContext == null)
            {
                return;
            }

            if (parent.DataContext is Season && parent.DataContext != CurrentSeason)
            {
                this.CurrentSeason = parent.DataContext as Season;
                this.CurrentSeason.IsSelected = true;
            }
            else if (parent.DataContext is Episode && parent.DataContext != this.CurrentEpisode)
            {
                this.CurrentEpisode = parent.DataContext as Episode;
                this.CurrentEpisode.IsSelected = true;
            }                   
        }

        public void HandleMouseDoubleClick(MouseButtonEventArgs e)
        {
            // CurrentEpisode is set by the mouse-up on the same row before this runs, so
            // PlayEpisode plays the episode that was double-clicked.
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            var element = e.MouseDevice.DirectlyOver;
            if (element == null)
            {
                return;
            }

            var parent = element.GetVisualParent<TreeViewItem>();
            if (parent != null && parent.DataContext is Episode)
            {
                this.PlayEpisode();
            }
        }

        #endregion
    }
}
