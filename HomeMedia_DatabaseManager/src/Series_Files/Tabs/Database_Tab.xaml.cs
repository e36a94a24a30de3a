/*
 * Backs a WPF editor for the series database: a tree of series, seasons and episodes bound to
 * AllSeries, plus a detail panel bound to this control's own properties (DataContext is the
 * control itself). A tree selection goes through SelectedValue, which sets one of three mode flags
 * and passes the node to CurrentSeries, CurrentSeason or CurrentEpisode. Each of these keeps the
 * tree object in an _actual* field and exposes a copy for editing. Loading, saving, deleting,
 * image grabbing and online updates run on a BackgroundWorker or BackgroundGrabWorker, and the
 * control stays disabled until the matching completion handler re-enables it. Those handlers patch
 * the tree in place and reselect a nearby node. Online series data comes from a TheTVDB grabber
 * and is cached in DatabaseManager.ActiveManager.GrabbedSeries, keyed by series OnlineId.
 */
using HomeMedia_DatabaseManager.Common_Files;
using HomeMedia_DatabaseManager.Dialogs;
using HomeMedia_DatabaseManager.Series_Files.Grabber;
using HomeMedia_DatabaseManager.Properties;
using HomeMedia_Main;
using HomeMedia_Main.Common_Files;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.Series_Files;
using HomeMedia_Main.Series_Files.DatabaseObjects;
using HomeMedia_Main.wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HomeMedia_DatabaseManager.Series_Files.Tabs
{
    /// <summary>
    /// Interaction logic for Database_Tab.xaml
    /// </summary>
    public partial class Database_Tab : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Created once in the constructor and connected lazily by Do_UpdateList. Reconnect drops
        /// the connection so that the next load opens a new one.
        /// </summary>
        public SeriesDatabase SeriesDatabase { get; private set; }
        /// <summary>
        /// Items source of the series tree. Do_UpdateList passes this same instance to
        /// GetSeriesFilling, so the load fills it in place instead of replacing it. The setter only
        /// runs in the constructor, and it raises a change notification so that the binding picks
        /// up the new collection.
        /// </summary>
        public SortedObservableCollection<HomeMedia_Main.Series_Files.DatabaseObjects.Series> AllSeries
        {
            get { return _allSeries; }
            private set
            {
                _allSeries = value;
                this.OnChanged("AllSeries");
            }
        }

        /// <summary>
        /// Single entry point for a tree selection. The runtime type of the value picks the mode: a
        /// Series or null selects series mode, a Season selects season mode and an Episode selects
        /// episode mode. A value of any other type leaves all three flags false. Only the matching
        /// Current* property is reassigned, so the other two keep the copies from earlier
        /// selections.
        /// </summary>
        public object SelectedValue
        {
            get
            {
                return _selectedValue;
            }
            set
            {
                _selectedValue = value;
                this.OnChanged("SelectedValue");

                // All flags are cleared first, so at most one of them is true once the checks
                // below have run.
                this.IsSeriesSelected = false;
                this.IsSeasonSelected = false;
                this.IsEpisodeSelected = false;

                // Null counts as a series selection. CurrentSeries then receives null, which its
                // setter replaces with an empty Series, so an empty selection shows a blank series
                // form. Update relies on this when it clears the selection.
                if (_selectedValue == null || _selectedValue is HomeMedia_Main.Series_Files.DatabaseObjects.Series)
                {
                    this.CurrentSeries = value as HomeMedia_Main.Series_Files.DatabaseObjects.Series;
                    this.IsSeriesSelected = true;
                }
                else if (_selectedValue is HomeMedia_Main.Series_Files.DatabaseObjects.Season)
                {
                    this.CurrentSeason = value as HomeMedia_Main.Series_Files.DatabaseObjects.Season;
                    this.IsSeasonSelected = true;
                }
                else if (_selectedValue is HomeMedia_Main.Series_Files.DatabaseObjects.Episode)
                {
                    this.CurrentEpisode = value as HomeMedia_Main.Series_Files.DatabaseObjects.Episode;
                    this.IsEpisodeSelected = true;
                }

                // The flags have plain auto-property setters that raise nothing, so their
                // notifications are sent here, after all three hold their final values.
                this.OnChanged("IsSeriesSelected");
                this.OnChanged("IsSeasonSelected");
                this.OnChanged("IsEpisodeSelected");
            }
        }

        /// <summary>
        /// The getter returns the editable copy. The setter keeps the tree object in
        /// _actualCurrentSeries and exposes the copy returned by CopyShallow. Edits stay on the
        /// copy until Do_SaveSeries copies Title and Plot back onto _actualCurrentSeries. A null
        /// value becomes a new empty Series, so neither field is null after any assignment. All
        /// three image paths are then reset from the copy.
        /// </summary>
        public HomeMedia_Main.Series_Files.DatabaseObjects.Series CurrentSeries
        {
            get { return _currentSeries; }
            set
            {
                _actualCurrentSeries = value;
                if (_actualCurrentSeries == null)
                {
                    _actualCurrentSeries = new HomeMedia_Main.Series_Files.DatabaseObjects.Series();
                }
                // The copy is made after the null check, so the empty placeholder series is copied
                // as well, and the binding never points at the tree object itself.
                _currentSeries = _actualCurrentSeries.CopyShallow();
                this.OnChanged("CurrentSeries");
                this.BannerPath = _currentSeries.BannerPath;
                this.PosterPath = _currentSeries.PosterPath;
                this.BackdropPath = _currentSeries.BackdropPath;
            }
        }

        /// <summary>
        /// Same pattern as CurrentSeries, with a shallow copy of the Season. Only PosterPath is
        /// refreshed here, so BannerPath and BackdropPath keep whatever the last series selection
        /// set.
        /// </summary>
        public HomeMedia_Main.Series_Files.DatabaseObjects.Season CurrentSeason
        {
            get
            {
                return _currentSeason;
            }
            set
            {
                _actualCurrentSeason = value;
                if (_actualCurrentSeason == null)
                {
                    _actualCurrentSeason = new HomeMedia_Main.Series_Files.DatabaseObjects.Season();
                }
                _currentSeason = _actualCurrentSeason.CopyShallow();
                this.OnChanged("CurrentSeason");
                this.PosterPath = _currentSeason.PosterPath;
            }
        }

        /// <summary>
        /// Unlike the series and season setters, this one uses Copy rather than CopyShallow. The
        /// episode's BannerPath is shown through PosterPath, so one image slot serves as the poster
        /// for series and seasons and as the still for episodes.
        /// </summary>
        public HomeMedia_Main.Series_Files.DatabaseObjects.Episode CurrentEpisode
        {
            get { return _currentEpisode; }
            set
            {
                _actualCurrentEpisode = value;
                if (_actualCurrentEpisode == null)
                {
                    _actualCurrentEpisode = new HomeMedia_Main.Series_Files.DatabaseObjects.Episode();
                }
                _currentEpisode = _actualCurrentEpisode.Copy();
                this.OnChanged("CurrentEpisode");
                this.PosterPath = _currentEpisode.BannerPath;
            }
        }

        /// <summary>
        /// Set only through SelectedValue and the constructor. Button handlers test these flags
        /// together with a non-null current item to decide which level to fetch, save, delete or
        /// update.
        /// </summary>
        public bool IsSeriesSelected { get; private set; }
        public bool IsSeasonSelected { get; private set; }
        public bool IsEpisodeSelected { get; private set; }

        /// <summary>
        /// Image chosen for the selected item. It can hold a URL picked in a grab dialog before
        /// anything is saved, and its value is passed as the poster argument to SaveSeries,
        /// SaveSeason and SaveEpisode.
        /// </summary>
        public string PosterPath
        {
            get { return _posterPath; }
            set
            {
                _posterPath = value;
                this.OnChanged("PosterPath");
            }
        }

        /// <summary>
        /// Series banner choice. It is set from CurrentSeries and from FetchBanners_Completed, and
        /// Do_SaveSeries passes it to SaveSeries.
        /// </summary>
        public string BannerPath
        {
            get { return _bannerPath; }
            set
            {
                _bannerPath = value;
                this.OnChanged("BannerPath");
            }
        }

        /// <summary>
        /// Series backdrop choice. It is set from CurrentSeries and from FetchFanart_Completed, and
        /// Do_SaveSeries passes it to SaveSeries.
        /// </summary>
        public string BackdropPath
        {
            get { return _backdropPath; }
            set
            {
                _backdropPath = value;
                this.OnChanged("BackdropPath");
            }
        }

        /// <summary>
        /// Raw value last handed over by the tree. The save, delete and update handlers check it
        /// for null to tell a real series selection from the empty placeholder.
        /// </summary>
        private object _selectedValue;
        private SortedObservableCollection<HomeMedia_Main.Series_Files.DatabaseObjects.Series> _allSeries;

        /// <summary>
        /// Editable copy shown in the form. The field below holds the object that actually sits in
        /// AllSeries and receives saved values.
        /// </summary>
        private HomeMedia_Main.Series_Files.DatabaseObjects.Series _currentSeries;
        private HomeMedia_Main.Series_Files.DatabaseObjects.Series _actualCurrentSeries;

        /// <summary>
        /// Copy and tree object for the selected season, kept in step by the CurrentSeason setter.
        /// </summary>
        private HomeMedia_Main.Series_Files.DatabaseObjects.Season _currentSeason;
        private HomeMedia_Main.Series_Files.DatabaseObjects.Season _actualCurrentSeason;

        /// <summary>
        /// Copy and tree object for the selected episode. The delete and save completion handlers
        /// use the tree object to find the episode's position and season.
        /// </summary>
        private HomeMedia_Main.Series_Files.DatabaseObjects.Episode _currentEpisode;
        private HomeMedia_Main.Series_Files.DatabaseObjects.Episode _actualCurrentEpisode;

        private string _posterPath;
        private string _bannerPath;
        private string _backdropPath;

        /// <summary>
        /// Shared by every fetch and update handler. Each grab or update completion handler first
        /// sets its Cancel flag back to false.
        /// </summary>
        private TheTVDB grabber;

        /// <summary>
        /// The whole setup is inside one try, so a failure is logged and the control may be left
        /// partly initialised. DataContext is set to the control so that the XAML binds to the
        /// properties above. Series mode starts as the default although CurrentSeries stays null
        /// until the first selection or Update.
        /// </summary>
        public Database_Tab()
        {
            try
            {
                this.InitializeComponent();
                this.SeriesDatabase = new SeriesDatabase();
                this.AllSeries = new SortedObservableCollection<HomeMedia_Main.Series_Files.DatabaseObjects.Series>();
                this.grabber = new TheTVDB();
                this.DataContext = this;
                this.IsSeriesSelected = true;
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab() (Series)", x);
            }
        }

        /// <summary>
        /// Ctrl+S saves and Ctrl+U updates from online data. Right Alt is excluded because AltGr on
        /// Windows keyboards also reports Control, which would otherwise turn AltGr+S or AltGr+U
        /// into shortcuts. Null is passed as the event args because neither handler reads them.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) > 0 && !Keyboard.IsKeyDown(Key.RightAlt))
                {
                    switch (e.Key)
                    {
                        case Key.S:
                            SaveItem_Click(sender, null);
                            e.Handled = true;
                            break;
                        case Key.U:
                            UpdateItem_Click(sender, null);
                            e.Handled = true;
                            break;
                    }
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.UserControl_KeyDown(s,e)", x);
            }
        }

        /// <summary>
        /// Disconnect clears the connected state, so the Update that follows makes Do_UpdateList
        /// call Connect again before reloading the list.
        /// </summary>
        public void Reconnect()
        {
            try
            {
                this.SeriesDatabase.Disconnect();
                this.Update();
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.Reconnect() (Series)", x);
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// The order matters. The control is disabled first. The list is cleared and the selection
        /// reset to the blank series form before the worker starts filling AllSeries.
        /// UpdateList_Completed re-enables the control. If anything throws before RunWorkerAsync,
        /// the catch re-enables it here instead.
        /// </summary>
        public void Update()
        {
            try
            {
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += Do_UpdateList;
                bw.RunWorkerCompleted += UpdateList_Completed;
                this.IsEnabled = false;
                this.AllSeries.Clear();
                this.SelectedValue = null;
                bw.RunWorkerAsync();
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.Update() (Series)", x);
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs on the worker thread. Connects only when needed, then lets the database fill
        /// AllSeries directly. Errors are logged and not rethrown, so UpdateList_Completed still
        /// runs and re-enables the control.
        /// </summary>
        private void Do_UpdateList(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (!this.SeriesDatabase.IsConnected)
                {
                    this.SeriesDatabase.Connect();
                }
                this.SeriesDatabase.GetSeriesFilling(this.AllSeries);
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.bw_DoUpdate(s,e) (Series)", x);
            }
        }

        /// <summary>
        /// Re-enables the control whatever the outcome, since Do_UpdateList handles its own errors.
        /// </summary>
        private void UpdateList_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            this.IsEnabled = true;
        }

        /// <summary>
        /// Merges a newly found episode into the tree without a reload. The series is matched by
        /// IndexOf, so it must compare equal to the tree's instance. If the series is found, the
        /// episode goes into the matching season, or the given season is appended as new, and the
        /// series is marked unwatched. If the series is not found, the given series is added as a
        /// whole. For example, a known series with an unknown season gets that season object
        /// appended and Watched set to false.
        /// </summary>
        public void AddEpisode(HomeMedia_Main.Series_Files.DatabaseObjects.Series series, HomeMedia_Main.Series_Files.DatabaseObjects.Season season,
            HomeMedia_Main.Series_Files.DatabaseObjects.Episode episode)
        {
            try
            {
                // All three objects are required; with any of them null, nothing changes.
                if (episode == null || season == null || series == null)
                {
                    return;
                }

                int seriesIndex = this.AllSeries.IndexOf(series);
                if (0 <= seriesIndex && seriesIndex < this.AllSeries.Count)
                {
                    // Replaces the argument with the instance already in the tree, so the changes
                    // land on the displayed objects rather than on the caller's copies.
                    series = this.AllSeries[seriesIndex];
                    int seasonIndex = series.Seasons.IndexOf(season);
                    // The series' Count serves as the bound for its Seasons throughout this class.
                    if (0 <= seasonIndex && seasonIndex < this.AllSeries[seriesIndex].Count)
                    {
                        season = series.Seasons[seasonIndex];
                        season.Episodes.Add(episode);
                        // A new episode has not been watched yet, so its season cannot count as
                        // watched.
                        season.Watched = false;
                    }
                    else
                    {
                        series.Seasons.Add(season);
                    }
                    series.Watched = false;
                }
                else
                {
                    this.AllSeries.Add(series);
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.AddEpisode(e)", x);
            }
        }

        /// <summary>
        /// Removes an episode from the tree and recomputes watched flags upward. The work runs on a
        /// worker thread, and each change to a bound collection or flag goes through
        /// Dispatcher.Invoke. Invoke is synchronous, so later reads such as season.Count already
        /// see the removal. An emptied season is removed, and an emptied series is removed too.
        /// When called on the UI thread, disabling the control after RunWorkerAsync still comes
        /// before the completion handler, which can only run once this method has returned.
        /// </summary>
        public void RemoveEpisodePath(int seriesId, HomeMedia_Main.Series_Files.DatabaseObjects.Episode episode)
        {
            try
            {
                // With a null episode there is nothing to match, so the method returns before the
                // worker or the disabled state is set up.
                if (episode == null)
                {
                    return;
                }

                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += delegate(object sender, DoWorkEventArgs e)
                {
                    try
                    {
                        // Placeholder that only carries the id to compare against; it is replaced
                        // by the tree's own series once a match is found.
                        HomeMedia_Main.Series_Files.DatabaseObjects.Series series = new HomeMedia_Main.Series_Files.DatabaseObjects.Series() { OnlineId = seriesId };
                        int sIdx = -1;
                        for (int i = 0; i < this.AllSeries.Count; i++)
                        {
                            if (this.AllSeries[i].OnlineId.Equals(series.OnlineId))
                            {
                                sIdx = i;
                                break;
                            }
                        }
                        if (0 <= sIdx && sIdx < this.AllSeries.Count)
                        {
                            series = this.AllSeries[sIdx];
                            int seaIdx = -1;
                            for (int i = 0; i < series.Count; i++)
                            {
                                // Seasons are matched by their OnlineId against the episode's
                                // SeasonId, not by equality of the objects.
                                if (series.Seasons[i].OnlineId.Equals(episode.SeasonId))
                                {
                                    seaIdx = i;
                                    break;
                                }
                            }
                            if (0 <= seaIdx && seaIdx < series.Count)
                            {
                                HomeMedia_Main.Series_Files.DatabaseObjects.Season season = series.Seasons[seaIdx];
                                this.Dispatcher.Invoke(new Action(delegate() { season.Episodes.Remove(episode); }));
                                if (season.Count <= 0)
                                {
                                    this.Dispatcher.Invoke(new Action(delegate() { series.Seasons.Remove(season); }));
                                    if (series.Count == 0)
                                    {
                                        this.Dispatcher.Invoke(new Action(delegate() { this.AllSeries.Remove(series); }));
                                    }
                                    else if (!series.Watched)
                                    {
                                        // A watched series stays watched when one of its seasons
                                        // goes away, so only an unwatched series needs a recount.
                                        // The loop stops at the first unwatched season. For
                                        // example, seasons [watched, unwatched] give false after
                                        // the second one.
                                        bool seriesWatched = true;
                                        foreach (HomeMedia_Main.Series_Files.DatabaseObjects.Season tmpSea in series.Seasons)
                                        {
                                            seriesWatched &= tmpSea.Watched;
                                            if (!seriesWatched)
                                            {
                                                break;
                                            }
                                        }
                                        this.Dispatcher.Invoke(new Action(delegate() 
                                        {
                                            series.Watched = seriesWatched;
                                            // CurrentSeries is a copy, so the tree object's new
                                            // flag alone would not reach the form. The flag is
                                            // also written to the copy while series mode is
                                            // active.
                                            if (this.IsSeriesSelected && this.CurrentSeries != null)
                                            {
                                                this.CurrentSeries.Watched = seriesWatched;
                                            }
                                        }));
                                    }
                                }
                                else if (!season.Watched)
                                {
                                    // Same reasoning one level down. Removing an episode from a
                                    // watched season leaves only watched episodes, so only an
                                    // unwatched season is recounted. For example, removing the
                                    // single unwatched episode from [watched, unwatched] makes the
                                    // season watched.
                                    bool seasonWatched = true;
                                    foreach (HomeMedia_Main.Series_Files.DatabaseObjects.Episode tmpEpi in season.Episodes)
                                    {
                                        seasonWatched &= tmpEpi.Watched;
                                        if (!seasonWatched)
                                        {
                                            break;
                                        }
                                    }
                                    this.Dispatcher.Invoke(new Action(delegate() 
                                    {
                                        season.Watched = seasonWatched;
                                        if (this.IsSeasonSelected && this.CurrentSeason != null)
                                        {
                                           this.CurrentSeason.Watched = seasonWatched;
                                        }
                                    }));

                                    // Only a season that has just become watched can change the
                                    // series, so the series recount runs only in that case.
                                    if (seasonWatched)
                                    {
                                        bool seriesWatched = true;
                                        foreach (HomeMedia_Main.Series_Files.DatabaseObjects.Season tmpSea in series.Seasons)
                                        {
                                            seriesWatched &= tmpSea.Watched;
                                            if (!seriesWatched)
                                            {
                                                break;
                                            }
                                        }
                                        this.Dispatcher.Invoke(new Action(delegate() 
                                        {
                                            series.Watched = seriesWatched;
                                            if (this.IsSeriesSelected && this.CurrentSeries != null)
                                            {
                                                this.CurrentSeries.Watched = seriesWatched;
                                            }
                                        }));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        ErrorLogger.Log("Database_Tab.RemoveEpisodePath.DoWorkEventHandler(s,e)", x);
                    }
                };
                bw.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
                {
                    this.IsEnabled = true;
                };
                bw.RunWorkerAsync();
                this.IsEnabled = false;
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.RemoveEpisodePath(e)", x);
                this.IsEnabled = true;
            }
        }

        #region User interaction

        /// <summary>
        /// Every tree selection goes through the SelectedValue setter, including selections made in
        /// code by setting TreeViewItem.IsSelected in the delete and save handlers.
        /// </summary>
        private void SeriesList_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                this.SelectedValue = ((TreeView)sender).SelectedValue;
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.SeriesList_SelectedItemChanged(s,e)", x);
            }
        }

        /// <summary>
        /// Delete goes through the same handler as the delete button, so the confirmation box still
        /// appears.
        /// </summary>
        private void SeriesList_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    this.DeleteItem_Click(sender, null);
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.seriesList_KeyUp(s,e)", x);
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads as a selected series, or a current
        /// season. Both use the series fetch, because season posters come from the season entries
        /// of the online series. Episodes fetch their own image instead.
        /// </summary>
        private void ChoosePosterButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.IsSeriesSelected && this.SelectedValue != null || this.IsSeasonSelected && this.CurrentSeason != null)
                {
                    this.StartGrabbingImages(new DoWorkEventHandler(Do_FetchPosters), new RunWorkerCompletedEventHandler(FetchPosters_Completed));
                }
                else if (this.IsEpisodeSelected && this.CurrentEpisode != null)
                {
                    this.StartGrabbingImages(new DoWorkEventHandler(Do_FetchEpisodeImage), new RunWorkerCompletedEventHandler(FetchEpisodeImage_Completed));
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.ChoosePosterButton_Click(s,e)", x);
            }
        }

        /// <summary>
        /// Reuses the poster fetch, which returns the whole OnlineSeries in series mode. Only the
        /// completion handler differs and picks the banner lists.
        /// </summary>
        private void ChooseSeriesBannerButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.IsSeriesSelected && this.SelectedValue != null)
                {
                    this.StartGrabbingImages(new DoWorkEventHandler(Do_FetchPosters), new RunWorkerCompletedEventHandler(FetchBanners_Completed));
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.ChooseSeriesBannerButton_Click(s,e)", x);
            }
        }

        /// <summary>
        /// Same fetch as for banners, finished by the fanart handler, which fills BackdropPath.
        /// </summary>
        private void ChooseSeriesBackdropButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.IsSeriesSelected && this.SelectedValue != null)
                {
                    this.StartGrabbingImages(new DoWorkEventHandler(Do_FetchPosters), new RunWorkerCompletedEventHandler(FetchFanart_Completed));
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.ChooseSeriesBackdropButton_Click(s,e)", x);
            }
        }

        /// <summary>
        /// The worker gets the global image timeout and an indeterminate progress display. The
        /// control is disabled before grabbing starts. Every image completion handler re-enables it
        /// in its finally block, including when the grab was cancelled.
        /// </summary>
        private void StartGrabbingImages(DoWorkEventHandler doWork, RunWorkerCompletedEventHandler finish)
        {
            BackgroundGrabWorker bw = new BackgroundGrabWorker(GlobalSettings.GRAB_IMAGE_TIMEOUT);
            bw.IsProgressIndeterminate = true;
            bw.ProgressTitle = Internationalization.Grabbing_Images;
            bw.ProgressLabel = Internationalization.Grabbing;
            bw.DoGrabbing += doWork;
            bw.GrabbingCompleted += finish;
            this.IsEnabled = false;
            bw.StartGrabbing();
        }

        /// <summary>
        /// Runs on the worker. The mode flags still describe the item the grab started for, since
        /// the control stays disabled until completion. Cancellation is checked before and after
        /// each slow step. The result is the OnlineSeries in series mode, or the OnlineSeason that
        /// compares equal to CurrentSeason in season mode. Any miss leaves e.Result null, and the
        /// completion handler reports that as an error.
        /// </summary>
        private void Do_FetchPosters(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker bw = sender as BackgroundWorker;
                if (bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // In season mode the series is identified through the season's SeriesId, because
                // the online data is fetched per series.
                int sId;
                if (this.IsSeriesSelected)
                {
                    sId = this.CurrentSeries.OnlineId;
                }
                else
                {
                    sId = this.CurrentSeason.SeriesId;
                }

				OnlineSeries oSeries = null;
				// A series already fetched this session is taken from the shared cache. Only
				// non-null fetch results are stored, so a failed fetch is tried again the next
				// time.
				if (DatabaseManager.ActiveManager.GrabbedSeries.ContainsKey(sId))
				{
					DatabaseManager.ActiveManager.GrabbedSeries.TryGetValue(sId, out oSeries);
				}
				else
				{
					if (bw.CancellationPending)
					{
						e.Cancel = true;
						return;
					}
					oSeries = grabber.GetSeries(sId);
					if (oSeries != null)
					{
						DatabaseManager.ActiveManager.GrabbedSeries.Add(sId, oSeries);
					}
				}
                if (bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                if (oSeries != null)
                {
                    if (this.IsSeriesSelected)
                    {
                        e.Result = oSeries;
                    }
                    else
                    {
                        int idx = -1;
                        // The online season is matched by Equals against the local season; the
                        // first match wins.
                        for (int i = 0; i < oSeries.Seasons.Count; i++)
                        {
                            if (oSeries.Seasons[i].Equals(this.CurrentSeason))
                            {
                                idx = i;
                                break;
                            }
                        }

                        if (idx != -1)
                        {
                            e.Result = oSeries.Seasons[idx];
                        }
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.Do_FetchPosters(s,e) SERIES", x);
            }
        }

        /// <summary>
        /// Episode images are fetched by the episode's OnlineId each time, without the series
        /// cache.
        /// </summary>
        private void Do_FetchEpisodeImage(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker bw = sender as BackgroundWorker;
                if (bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                OnlineEpisode oEpisode = grabber.GetEpisode(this.CurrentEpisode.OnlineId);
                if (bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                e.Result = oEpisode;
            }
            catch (ThreadAbortException) { }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.Do_FetchPosters(s,e) SERIES", x);
            }
        }

        /// <summary>
        /// Resets the grabber's Cancel flag before anything else, so it is cleared on every path,
        /// including a cancelled grab. A cancelled grab returns silently. A null result shows the
        /// TheTVDB error box. Otherwise a cover dialog opens, and the chosen image only goes into
        /// PosterPath; nothing is stored until Save.
        /// </summary>
        private void FetchPosters_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                grabber.Cancel = false;
                if (e.Cancelled)
                {
                    return;
                }
                if (e.Result == null)
                {
                    WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_TheTVDB, Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    CoverDialog dialog;
                    if (this.IsSeriesSelected)
                    {
                        OnlineSeries oSeries = e.Result as OnlineSeries;
                        dialog = new CoverDialog(oSeries.Poster, oSeries.Poster_Thumbs);
                        dialog.Title = this.CurrentSeries.Title;
                    }
                    else
                    {
                        OnlineSeason oSeason = e.Result as OnlineSeason;
                        dialog = new CoverDialog(oSeason.Banner, oSeason.Banner_Thumbs);
                        dialog.Title = String.Format("{0} {1}", Internationalization.Season, CurrentSeason.Number);
                    }
                    dialog.Owner = Application.Current.MainWindow;
                    // A failure while showing the dialog is logged with its own message. The
                    // finally block below still re-enables the control.
                    try
                    {
                        if (dialog.ShowDialog() == true)
                        {
                            this.PosterPath = dialog.ChosenCover;
                        }
                    }
                    catch (Exception x)
                    {
                        ErrorLogger.Log("Database_Tab.FetchPosters_Completed(s, e) SERIES An error occurred while trying to show poster", x);
                    }
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.FetchPosters_Completed(s,e) SERIES", x);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// The banner dialog receives the whole OnlineSeries. Only a confirmed choice changes
        /// BannerPath, and the change is saved later through Do_SaveSeries.
        /// </summary>
        private void FetchBanners_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                grabber.Cancel = false;
                if (e.Cancelled)
                {
                    return;
                }
                if (e.Result == null)
                {
                    WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_TheTVDB, Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    ChooseBannerDialog dialog = new ChooseBannerDialog((OnlineSeries)e.Result);
                    dialog.Owner = Application.Current.MainWindow;
                    try
                    {
                        if (dialog.ShowDialog() == true)
                        {
                            this.BannerPath = dialog.ChosenBanner;
                        }
                    }
                    catch (Exception x)
                    {
                        ErrorLogger.Log("Database_Tab.FetchBanners_Completed(s, e); An error occurred while trying to show banner", x);
                    }
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.FetchBanners_Completed(s,e)", x);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same flow as the poster handler, with the fanart lists; the chosen image goes to
        /// BackdropPath.
        /// </summary>
        private void FetchFanart_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                grabber.Cancel = false;
                if (e.Cancelled)
                {
                    return;
                }
                if (e.Result == null)
                {
                    WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_TheTVDB, Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    OnlineSeries oSeries = e.Result as OnlineSeries;
                    CoverDialog dialog = new CoverDialog(oSeries.Fanart, oSeries.Fanart_Thumbs);
                    dialog.Title = this.CurrentSeries.Title;
                    dialog.Owner = Application.Current.MainWindow;
                    try
                    {
                        if (dialog.ShowDialog() == true)
                        {
                            this.BackdropPath = dialog.ChosenCover;
                        }
                    }
                    catch (Exception x)
                    {
                        ErrorLogger.Log("Database_Tab.FetchFanart_Completed(s, e); An error occurred while trying to show backdrop", x);
                    }
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.FetchFanart_Completed(s,e)", x);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// No dialog is needed here: an episode has a single online image, which goes straight into
        /// PosterPath to be saved later.
        /// </summary>
        private void FetchEpisodeImage_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                grabber.Cancel = false;
                if (e.Cancelled)
                {
                    return;
                }
                if (e.Result == null)
                {
                    WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_TheTVDB, Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    OnlineEpisode oEpisode = e.Result as OnlineEpisode;
                    this.PosterPath = oEpisode.BannerPath;
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.FetchEpisodeImage_Completed(s,e)", x);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// UpdateSource pushes text still being typed into the bound copy. TextBox bindings
        /// normally update on lost focus, so without this step Ctrl+S would save the old value.
        /// Series and episodes need a title; seasons have no title check. The worker starts only if
        /// one of the three branches prepared it.
        /// </summary>
        private void SaveItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.UpdateSource();
                bool doSave = false;
                BackgroundWorker bw = new BackgroundWorker();
                if (this.IsSeriesSelected && this.SelectedValue != null)
                {
                    if (String.IsNullOrEmpty(CurrentSeries.Title))
                    {
                        WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Empty_Title_Msg, Internationalization.Error_Empty_Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    bw.DoWork += new DoWorkEventHandler(Do_SaveSeries);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SaveSeries_Completed);
                    doSave = true;
                }
                else if (this.IsSeasonSelected && this.CurrentSeason != null)
                {
                    bw.DoWork += new DoWorkEventHandler(Do_SaveSeason);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SaveSeason_Completed);
                    doSave = true;
                }
                else if (this.IsEpisodeSelected && this.CurrentEpisode != null)
                {
                    if (String.IsNullOrEmpty(CurrentEpisode.Title))
                    {
                        WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Empty_Title_Msg, Internationalization.Error_Empty_Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    bw.DoWork += new DoWorkEventHandler(Do_SaveEpisode);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SaveEpisode_Completed);
                    doSave = true;
                }

                if (doSave)
                {
                    this.IsEnabled = false;
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.SaveItem_Click(s,e) SERIES", x);
                this.IsEnabled = true;
            }
        }

        private void Do_SaveSeries(object sender, DoWorkEventArgs e)
        {
            try
            {
                this._actualCurrentSeries.Plot = this.CurrentSeries.Plot;
                this._actualCurrentSeries.Title = this.CurrentSeries.Title;

                if (!String.IsNullOrEmpty(this.BannerPath) && this.BannerPath.StartsWith("http://"))
                {
                    this._actualCurrentSeries.BannerPath = null;
                }
                if (!String.IsNullOrEmpty(this.PosterPath) && this.PosterPath.StartsWith("http://"))
                {
                    this._actualCurrentSeries.PosterPath = null;
                }
                if (!String.IsNullOrEmpty(this.BackdropPath) && this.BackdropPath.StartsWith("http://"))
                {
                    this._actualCurrentSeries.BackdropPath = null;
                }

                e.Result = this.SeriesDatabase.SaveSeries(this._actualCurrentSeries, this.CurrentSeries.Watched, this.BannerPath, this.PosterPath, this.BackdropPath);
            }
            catch (ThreadAbortException) { }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.Do_SaveSeries(s,e)", x);
            }
        }

        /// <summary>
        /// Only the watched flag and the poster come from the form. The series is then read back,
        /// so that SaveSeason_Completed can copy the series' watched state from the database into
        /// the tree.
        /// </summary>
        private void Do_SaveSeason(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (!String.IsNullOrEmpty(this.PosterPath) && this.PosterPath.StartsWith("http://"))
                {
                    this._actualCurrentSeason.PosterPath = null;
                }
                this.SeriesDatabase.SaveSeason(this._actualCurrentSeason, this.CurrentSeason.Watched, this.PosterPath);
                e.Result = this.SeriesDatabase.GetSeries(_actualCurrentSeason.SeriesId);
            }
            catch (ThreadAbortException) { }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.Do_SaveSeason(s,e)", x);
            }
        }
        /// <summary>
        /// Title, Plot and file path are copied back from the form, and PosterPath is saved as the
        /// episode image. Reading the season's series back gives SaveEpisode_Completed the watched
        /// states for both the series and the season.
        /// </summary>
        private void Do_SaveEpisode(object sender, DoWorkEventArgs e)
        {
            try
            {
                this._actualCurrentEpisode.Plot = this.CurrentEpisode.Plot;
                this._actualCurrentEpisode.Title = this.CurrentEpisode.Title;
                this._actualCurrentEpisode.Path = this.CurrentEpisode.Path;

                this.SeriesDatabase.SaveEpisode(this._actualCurrentEpisode, this.CurrentEpisode.Watched, this.PosterPath);
                e.Result = this.SeriesDatabase.GetSeriesOfSeason(_actualCurrentEpisode.SeasonId);
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.Do_SaveEpisode(s,e)", x);
            }
        }

        /// <summary>
        /// The collection is sorted again because a saved title can change the series' place. A
        /// null result means Do_SaveSeries failed and logged the error, so nothing is reselected.
        /// ContainerFromItem returns null when the tree has no container for the series, and the
        /// current selection then stays as it is.
        /// </summary>
        private void SaveSeries_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                this.AllSeries.Sort();
                HomeMedia_Main.Series_Files.DatabaseObjects.Series toSelect = e.Result as HomeMedia_Main.Series_Files.DatabaseObjects.Series;
                if (toSelect == null)
                {
                    return;
                }
                TreeViewItem container = this.seriesTree.ItemContainerGenerator.ContainerFromItem(toSelect) as TreeViewItem;
                if (container != null)
                {
                    container.IsSelected = true;
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.SaveSeries_Completed(s,e)", x);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// The tree series is found by equality with the series read back from the database, and
        /// its Watched flag is set to the stored value. A null result means the save failed, and
        /// the tree stays unchanged.
        /// </summary>
        private void SaveSeason_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                HomeMedia_Main.Series_Files.DatabaseObjects.Series series = e.Result as HomeMedia_Main.Series_Files.DatabaseObjects.Series;
                if (series == null)
                {
                    return;
                }
                int idx = this.AllSeries.IndexOf(series);
                if (0 <= idx && idx < this.AllSeries.Count)
                {
                    this.AllSeries[idx].Watched = series.Watched;
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.SaveSeason_Completed(s,e)", x);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Updates the series' Watched flag and the flag of the season that holds the saved
        /// episode. The season is found in the tree by OnlineId, and its new flag is read from the
        /// database result at the same position i. This relies on both listing seasons in the same
        /// order.
        /// </summary>
        private void SaveEpisode_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                HomeMedia_Main.Series_Files.DatabaseObjects.Series series = (HomeMedia_Main.Series_Files.DatabaseObjects.Series)e.Result;
                int idx = this.AllSeries.IndexOf(series);
                if (0 <= idx && idx < this.AllSeries.Count)
                {
                    this.AllSeries[idx].Watched = series.Watched;
                    int i = 0;
                    foreach (HomeMedia_Main.Series_Files.DatabaseObjects.Season season in this.AllSeries[idx].Seasons)
                    {
                        if (season.OnlineId.Equals(this._actualCurrentEpisode.SeasonId))
                        {
                            season.Watched = series.Seasons[i].Watched;
                            break;
                        }
                        i++;
                    }
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.SaveEpisode_Completed(s,e)", x);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// The worker is prepared for the active mode, but it only starts after the user confirms.
        /// Answering No, or having nothing selected, leaves the control enabled and nothing
        /// deleted.
        /// </summary>
        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool doDelete = false;
                BackgroundWorker bw = new BackgroundWorker();
                if (this.IsSeriesSelected && this.SelectedValue != null)
                {
                    bw.DoWork += new DoWorkEventHandler(Do_DeleteSeries);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DeleteSeries_Completed);
                    doDelete = true;
                }
                else if (this.IsSeasonSelected && this.CurrentSeason != null)
                {
                    bw.DoWork += new DoWorkEventHandler(Do_DeleteSeason);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DeleteSeason_Completed);
                    doDelete = true;
                }
                else if (this.IsEpisodeSelected && this.CurrentEpisode != null)
                {
                    bw.DoWork += new DoWorkEventHandler(Do_DeleteEpisode);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DeleteEpisode_Completed);
                    doDelete = true;
                }

                if (doDelete && WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Warning_Delete_Item_Msg, Internationalization.Warning_Delete_Item, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    this.IsEnabled = false;
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.DeleteItem_Click(s,e) SERIES", x);
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// The tree index is taken before the delete, so that DeleteSeries_Completed can remove the
        /// same row and select its neighbour.
        /// </summary>
        private void Do_DeleteSeries(object sender, DoWorkEventArgs e)
        {
            try
            {
                int idx = this.AllSeries.IndexOf(this.CurrentSeries);
                this.SeriesDatabase.DeleteSeries(this.CurrentSeries.OnlineId, true);
                e.Result = idx;
            }
            catch (ThreadAbortException) { }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.Do_DeleteSeries(s,e)", x);
            }
        }

        /// <summary>
        /// The series is read back after the season has been deleted. DeleteSeason_Completed treats
        /// a null result as the whole series being gone.
        /// </summary>
        private void Do_DeleteSeason(object sender, DoWorkEventArgs e)
        {
            try
            {
                this.SeriesDatabase.DeleteSeason(this.CurrentSeason.OnlineId, true);
                e.Result = this.SeriesDatabase.GetSeries(_actualCurrentSeason.SeriesId);
            }
            catch (ThreadAbortException) { }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.Season_deleteButton_Click.DoWorkEventHandler(s,e)", x);
                // Rethrowing lets the failure reach e.Error. Reading e.Result of a
                // BackgroundWorker that ended with an error throws, which is why
                // DeleteSeason_Completed checks e.Error first.
                throw;
            }
        }

        /// <summary>
        /// The series id is looked up before the delete, so the lookup does not depend on the
        /// episode still being stored. If the series can no longer be read afterwards, a
        /// placeholder carrying only the id is returned, so that the completion handler can still
        /// find the tree row by OnlineId.
        /// </summary>
        private void Do_DeleteEpisode(object sender, DoWorkEventArgs e)
        {
            try
            {
                int sId = this.SeriesDatabase.GetSeriesOfSeason(this._actualCurrentEpisode.SeasonId).OnlineId;
                this.SeriesDatabase.DeleteEpisode(this.CurrentEpisode.OnlineId);

                HomeMedia_Main.Series_Files.DatabaseObjects.Series toReturn = this.SeriesDatabase.GetSeries(sId);
                if (toReturn == null)
                {
                    toReturn = new HomeMedia_Main.Series_Files.DatabaseObjects.Series() { OnlineId = sId };
                }
                e.Result = toReturn;
            }
            catch (ThreadAbortException) { }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.Do_DeleteEpisode(s,e)", x);
            }
        }

        /// <summary>
        /// If the worker failed, e.Result is null and the unboxing throws. The error is logged, the
        /// tree stays unchanged and the finally block re-enables the control.
        /// </summary>
        private void DeleteSeries_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                int idx = (int)e.Result;
                this.RemoveAndSelectNextSeries(idx);
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.DeleteSeries_Completed(s,e)", x);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        private void DeleteSeason_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // A failed delete or read leaves the tree as it is.
                if (e.Error != null)
                {
                    return;
                }
                // The series is found by id, because _actualCurrentSeason holds only its SeriesId.
                int idx = -1;
                for (int i = 0; i < this.AllSeries.Count; i++)
                {
                    if (this.AllSeries[i].OnlineId.Equals(this._actualCurrentSeason.SeriesId))
                    {
                        idx = i;
                        break;
                    }
                }

                if (0 <= idx && idx < this.AllSeries.Count)
                {
                    // A null read-back means the series left the database together with the
                    // season, so the whole series row is removed. Otherwise only the season goes,
                    // and the series takes the Watched value from the database.
                    if (e.Result == null)
                    {
                        this.RemoveAndSelectNextSeries(idx);
                    }
                    else
                    {
                        int seasonIndex = this.AllSeries[idx].Seasons.IndexOf(this._actualCurrentSeason);
                        this.RemoveAndSelectNextSeason(idx, seasonIndex, (e.Result as HomeMedia_Main.Series_Files.DatabaseObjects.Series).Watched);
                    }
                }
                else
                {
                    this.SelectedValue = null;
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.DeleteSeason_Completed(s,e)", x);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Finds the series by id and the season by the episode's SeasonId, then removes the
        /// episode from the tree object. The next selection keeps the same index, which now holds
        /// the following episode, and steps back one place when the last episode was removed. For
        /// example, with 5 episodes, deleting index 2 selects the former index 3, and deleting
        /// index 4 selects index 3. An emptied season is removed through RemoveAndSelectNextSeason.
        /// </summary>
        private void DeleteEpisode_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                HomeMedia_Main.Series_Files.DatabaseObjects.Series series = e.Result as HomeMedia_Main.Series_Files.DatabaseObjects.Series;

                int seriesIndex = -1;
                for (int i = 0; i < this.AllSeries.Count; i++)
                {
                    if (this.AllSeries[i].OnlineId.Equals(series.OnlineId))
                    {
                        seriesIndex = i;
                        break;
                    }
                }

                if (0 <= seriesIndex && seriesIndex < this.AllSeries.Count)
                {
                    int seasonIndex = -1;
                    for (int i = 0; i < this.AllSeries[seriesIndex].Count; i++)
                    {
                        if (this.AllSeries[seriesIndex].Seasons[i].OnlineId.Equals(this._actualCurrentEpisode.SeasonId))
                        {
                            seasonIndex = i;
                            break;
                        }
                    }

                    if (0 <= seasonIndex && seasonIndex < this.AllSeries[seriesIndex].Count)
                    {
                        // IndexOf uses the tree object rather than the form copy, so it finds the
                        // row that was selected.
                        int episodeIndex = this.AllSeries[seriesIndex].Seasons[seasonIndex].Episodes.IndexOf(this._actualCurrentEpisode);
                        this.AllSeries[seriesIndex].Seasons[seasonIndex].Episodes.RemoveAt(episodeIndex);
                        if (episodeIndex >= this.AllSeries[seriesIndex].Seasons[seasonIndex].Count)
                        {
                            episodeIndex--;
                        }
                        if (this.AllSeries[seriesIndex].Seasons[seasonIndex].Count == 0)
                        {
                            this.RemoveAndSelectNextSeason(seriesIndex, seasonIndex, series.Watched);
                        }
                        else if (0 <= episodeIndex && episodeIndex < this.AllSeries[seriesIndex].Seasons[seasonIndex].Count)
                        {
                            this.AllSeries[seriesIndex].Watched = series.Watched;
                            // The season's flag comes from the database result at the tree's
                            // season index, which assumes the same season order in both.
                            this.AllSeries[seriesIndex].Seasons[seasonIndex].Watched = series.Seasons[seasonIndex].Watched;

                            // Containers exist only for items the tree has generated. For example,
                            // the children of a collapsed node may have none, so selection falls
                            // back to the deepest level found, or is cleared.
                            TreeViewItem seriesItem = this.seriesTree.ItemContainerGenerator.ContainerFromIndex(seriesIndex) as TreeViewItem;
                            if (seriesItem != null)
                            {
                                TreeViewItem seasonItem = seriesItem.ItemContainerGenerator.ContainerFromIndex(seasonIndex) as TreeViewItem;
                                if (seasonItem != null)
                                {
                                    TreeViewItem episodeItem = seasonItem.ItemContainerGenerator.ContainerFromIndex(episodeIndex) as TreeViewItem;
                                    if (episodeItem != null)
                                    {
                                        episodeItem.IsSelected = true;
                                    }
                                    else
                                    {
                                        seasonItem.IsSelected = true;
                                    }
                                }
                                else
                                {
                                    seriesItem.IsSelected = true;
                                }
                            }
                            else
                            {
                                this.SelectedValue = null;
                            }
                        }
                        else
                        {
                            this.SelectedValue = null;
                        }
                    }
                    else
                    {
                        this.SelectedValue = null;
                    }
                }
                else
                {
                    this.SelectedValue = null;
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.DeleteEpisode_Completed(s,e)", x);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// The neighbour's index is worked out before the removal. If the removed row was the last
        /// one, the index steps back one place. With 3 series, removing index 2 selects index 1,
        /// and removing index 0 selects the row that was at index 1. Removing the only series gives
        /// -1, and the selection is cleared. Selecting a container triggers
        /// SeriesList_SelectedItemChanged, which updates SelectedValue.
        /// </summary>
        private void RemoveAndSelectNextSeries(int seriesIndex)
        {
            int nextIndex = seriesIndex;
            if (nextIndex >= this.AllSeries.Count - 1)
            {
                nextIndex--;
            }

            this.AllSeries.RemoveAt(seriesIndex);
            if (0 <= nextIndex && nextIndex < this.AllSeries.Count)
            {
                TreeViewItem container = this.seriesTree.ItemContainerGenerator.ContainerFromIndex(nextIndex) as TreeViewItem;
                if (container != null)
                {
                    container.IsSelected = true;
                }
                else
                {
                    this.SelectedValue = null;
                }
            }
            else
            {
                this.SelectedValue = null;
            }
        }

        /// <summary>
        /// Same neighbour rule for seasons, within one series. If the series is left with no
        /// seasons, the series row is removed as well. Otherwise the series takes the given watched
        /// flag, and the neighbouring season is selected, with a fall back to the series row when
        /// no season container exists.
        /// </summary>
        private void RemoveAndSelectNextSeason(int seriesIndex, int seasonIndex, bool seriesWatched)
        {
            int nextIndex = seasonIndex;
            if (nextIndex >= this.AllSeries[seriesIndex].Count - 1)
            {
                nextIndex--;
            }

            this.AllSeries[seriesIndex].Seasons.RemoveAt(seasonIndex);

            if (this.AllSeries[seriesIndex].Count == 0)
            {
                this.RemoveAndSelectNextSeries(seriesIndex);
            }
            else if (0 <= nextIndex && nextIndex < this.AllSeries[seriesIndex].Count)
            {
                this.AllSeries[seriesIndex].Watched = seriesWatched;
                TreeViewItem seriesItem = this.seriesTree.ItemContainerGenerator.ContainerFromIndex(seriesIndex) as TreeViewItem;
                if (seriesItem != null)
                {
                    TreeViewItem seasonItem = seriesItem.ItemContainerGenerator.ContainerFromIndex(nextIndex) as TreeViewItem;
                    if (seasonItem != null)
                    {
                        seasonItem.IsSelected = true;
                    }
                    else
                    {
                        seriesItem.IsSelected = true;
                    }
                }
                else
                {
                    this.SelectedValue = null;
                }
            }
            else
            {
                this.SelectedValue = null;
            }
        }

        /// <summary>
        /// One progress worker serves all three modes and reports percentages from 0 to 100.
        /// UpdateItem_Completed handles every outcome. The handler attached depends on the mode
        /// flags, and nothing starts if no item is selected.
        /// </summary>
        private void UpdateItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool doUpdate = false;
                BackgroundGrabWorker bw = new BackgroundGrabWorker(-1);
                bw.ProgressMaximum = 100;
                bw.ProgressTitle = Internationalization.Updating_Database;
                bw.ProgressLabel = Internationalization.Updating;
                bw.WorkerReportsProgress = true;
                bw.GrabbingCompleted += UpdateItem_Completed;
                if (this.IsSeriesSelected && this.SelectedValue != null)
                {
                    bw.DoGrabbing += new DoWorkEventHandler(Do_UpdateSeries);
                    doUpdate = true;
                }
                else if (this.IsSeasonSelected && this.CurrentSeason != null)
                {
                    bw.DoGrabbing += new DoWorkEventHandler(Do_UpdateSeason);
                    doUpdate = true;
                }
                else if (this.IsEpisodeSelected && this.CurrentEpisode != null)
                {
                    bw.DoGrabbing += new DoWorkEventHandler(Do_UpdateEpisode);
                    doUpdate = true;
                }

                if (doUpdate)
                {
                    this.IsEnabled = false;
                    bw.StartGrabbing();
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.UpdateItem_Click(s,e)", x);
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// The total episode count is worked out first so that progress covers the whole series. If
        /// no online series can be obtained, the result is true unless a cancel is pending, and
        /// true makes the completion handler show the TheTVDB error. Online title and overview are
        /// copied to the tree object, and CurrentSeries is reassigned to refresh the form. The
        /// first banner, poster and fanart (or null) are saved. Then every season is updated in
        /// turn.
        /// </summary>
        private void Do_UpdateSeries(object sender, DoWorkEventArgs e)
        {
            try
            {
                int count = 0;
                foreach (HomeMedia_Main.Series_Files.DatabaseObjects.Season season in this.CurrentSeries.Seasons)
                {
                    count += season.Episodes.Count;
                }

                BackgroundWorker bw = sender as BackgroundWorker;
				OnlineSeries oSeries;
				if (DatabaseManager.ActiveManager.GrabbedSeries.ContainsKey(CurrentSeries.OnlineId))
				{
					DatabaseManager.ActiveManager.GrabbedSeries.TryGetValue(CurrentSeries.OnlineId, out oSeries);
				}
				else
				{
					oSeries = grabber.GetSeries(CurrentSeries.OnlineId);
					if (oSeries != null)
					{
						DatabaseManager.ActiveManager.GrabbedSeries.Add(CurrentSeries.OnlineId, oSeries);
					}
				}
				if (oSeries == null)
				{
					e.Result = !bw.CancellationPending;
					return;
				}

				_actualCurrentSeries.Title = oSeries.SeriesName;
				_actualCurrentSeries.Plot = oSeries.Overview;
				// Reassigning makes a fresh copy of the updated tree object and resets all three
				// image paths from it.
				CurrentSeries = _actualCurrentSeries;

				string banner = null, poster = null, fanart = null;

				if (oSeries.Banner.Count > 0)
				{
					banner = oSeries.Banner[0];
				}
				if (oSeries.Poster.Count > 0)
				{
					poster = oSeries.Poster[0];
				}
				if (oSeries.Fanart.Count > 0)
				{
					fanart = oSeries.Fanart[0];
				}

				if (bw.CancellationPending)
				{
					e.Cancel = true;
					return;
				}

				SeriesDatabase.SaveSeries(_actualCurrentSeries, CurrentSeries.Watched, banner, poster, fanart);

				// The running count starts at 1 and advances by each season's Count, so progress
				// carries on across seasons. For example, seasons of 10 and 12 episodes give a
				// total of 22, and the second season's first episode reports 11/22, which is 50
				// percent.
				int currentCount = 1;
				foreach (HomeMedia_Main.Series_Files.DatabaseObjects.Season season in this.CurrentSeries.Seasons)
				{
					// UpdateSeason returns true only when it stopped for a cancel, which marks the
					// whole run as cancelled.
					if (bw.CancellationPending || UpdateSeason(bw, oSeries, season, currentCount, count))
					{
						e.Cancel = true;
						break;
					}
					currentCount += season.Count;
				}
			}
            catch (ThreadAbortException) { }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.Do_UpdateSeries(s,e)", x);
            }
        }

        /// <summary>
        /// Same flow as the series update, limited to one season. The total is this season's
        /// episode count, and counting starts at 1. After the update, the season number and the
        /// poster path that SaveSeason may have changed on the tree object are copied to the form.
        /// </summary>
        private void Do_UpdateSeason(object sender, DoWorkEventArgs e)
        {
            try
            {
                int count = this.CurrentSeason.Episodes.Count;

                BackgroundWorker bw = sender as BackgroundWorker;

                OnlineSeries oSeries;
				if (DatabaseManager.ActiveManager.GrabbedSeries.ContainsKey(CurrentSeason.SeriesId))
				{
					DatabaseManager.ActiveManager.GrabbedSeries.TryGetValue(CurrentSeason.SeriesId, out oSeries);
				}
				else
				{
					oSeries = grabber.GetSeries(CurrentSeason.SeriesId);
					if (oSeries != null)
					{
						DatabaseManager.ActiveManager.GrabbedSeries.Add(CurrentSeason.SeriesId, oSeries);
					}
				}
				if (bw.CancellationPending)
				{
					e.Cancel = true;
					return;
				}
                if (oSeries == null)
                {
                    e.Result = !bw.CancellationPending;
                    return;
                }
				// e.Cancel takes UpdateSeason's result, so a cancel during the episode loop is
				// reported as cancelled rather than as an error.
				e.Cancel = UpdateSeason(bw, oSeries, _actualCurrentSeason, 1, count);
				CurrentSeason.Number = _actualCurrentSeason.Number;
				this.PosterPath = _actualCurrentSeason.PosterPath;
			}
            catch (ThreadAbortException) { }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.Do_UpdateSeason(s,e)", x);
            }
        }

        /// <summary>
        /// Fetches the single episode by OnlineId without the cache. A missing result gives true,
        /// which the completion handler shows as a TheTVDB error. The online number, title and
        /// overview go to the tree object, and the form is refreshed from it. The image is stored
        /// only when LOAD_EPISODE_IMG is on, but the form shows it in either case. One progress
        /// report covers the whole run.
        /// </summary>
        private void Do_UpdateEpisode(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker bw = sender as BackgroundWorker;
                OnlineEpisode oEpisode = grabber.GetEpisode(this.CurrentEpisode.OnlineId);
				if (oEpisode == null)
				{
					e.Result = true;
					return;
				}
				if (bw.CancellationPending)
				{
					e.Cancel = true;
					return;
				}

				this._actualCurrentEpisode.Number = oEpisode.EpisodeNumber;
				this._actualCurrentEpisode.Title = oEpisode.EpisodeName;
				this._actualCurrentEpisode.Plot = oEpisode.Overview;
				CurrentEpisode = _actualCurrentEpisode;
				string episodeBanner = null;
				if (Settings.Default.LOAD_EPISODE_IMG)
				{
					episodeBanner = oEpisode.BannerPath;
				}
				SeriesDatabase.SaveEpisode(this._actualCurrentEpisode, this.CurrentEpisode.Watched, episodeBanner);
				this.PosterPath = oEpisode.BannerPath;
				bw.ReportProgress(1);
			}
            catch (ThreadAbortException) { }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.Do_UpdateEpisode(s,e)", x);
            }
        }

        /// <summary>
        /// Updates one local season and its episodes from the online series and returns true only
        /// when cancelled. A season without an equal online entry is skipped and counts as not
        /// cancelled. A total of 0 is raised to 1 so that the percentage stays finite. Progress is
        /// reported before each episode. For example, currentCount 3 of total 4 shows 75 percent
        /// with a label such as "2x3".
        /// </summary>
        private bool UpdateSeason(BackgroundWorker bw, OnlineSeries oSeries, HomeMedia_Main.Series_Files.DatabaseObjects.Season season, int currentCount, int total)
        {
            if (total == 0)
            {
                total = 1;
            }

            int idx = -1;
            for (int i = 0; i < oSeries.Seasons.Count; i++)
            {
                if (oSeries.Seasons[i].Equals(season))
                {
                    idx = i;
                    break;
                }
            }
            if (idx != -1)
            {
                OnlineSeason oSeason = oSeries.Seasons[idx];
                season.Number = oSeason.Number;

                string banner = null;
                if (oSeason.Banner.Count > 0)
                {
                    banner = oSeason.Banner[0];
                }
                // The season is saved with its first online banner, or null when there is none,
                // before its episodes are updated.
                SeriesDatabase.SaveSeason(season, season.Watched, banner);

                foreach (HomeMedia_Main.Series_Files.DatabaseObjects.Episode episode in season.Episodes)
                {
                    if (bw.CancellationPending)
                    {
                        return true;
                    }
                    double percentage = (double)currentCount / (double)total * 100.0;
                    bw.ReportProgress((int)percentage, String.Format("{0}: {1}x{2}...", Internationalization.Updating_Database, oSeason.Number, episode.Number));

                    UpdateEpisode(bw, oSeason, episode);
                    currentCount++;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the online episode through a probe OnlineEpisode built from the local OnlineId,
        /// relying on OnlineEpisode's Equals to match it. An episode not found online keeps its
        /// data. A match copies the number, title and overview and saves them with the online
        /// banner path.
        /// </summary>
        private void UpdateEpisode(BackgroundWorker bw, OnlineSeason oSeason, HomeMedia_Main.Series_Files.DatabaseObjects.Episode episode)
        {
            int idx = oSeason.Episodes.IndexOf(new OnlineEpisode(episode.OnlineId));
            if (idx != -1)
            {
                OnlineEpisode oEpisode = oSeason.Episodes[idx];
                episode.Number = oEpisode.EpisodeNumber;
                episode.Title = oEpisode.EpisodeName;
                episode.Plot = oEpisode.Overview;
                SeriesDatabase.SaveEpisode(episode, episode.Watched, oEpisode.BannerPath);
            }
        }

		/// <summary>
		/// A true bool result means that the online data could not be fetched. Only in that case,
		/// and only if the run was not cancelled, the error box is shown. Otherwise, in series
		/// mode, the list is sorted again because the title may have changed, and the tree object
		/// is reselected, since its container now sits at its new place.
		/// </summary>
		private void UpdateItem_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				grabber.Cancel = false;
				if (!e.Cancelled && e.Result is bool && (bool)e.Result)
				{
					WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_TheTVDB, Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Asterisk);
					this.IsEnabled = true;
					return;
				}

				if (this.IsSeriesSelected)
				{
					HomeMedia_Main.Series_Files.DatabaseObjects.Series toSelect = this._actualCurrentSeries;
					this.AllSeries.Sort();
					TreeViewItem container = this.seriesTree.ItemContainerGenerator.ContainerFromItem(toSelect) as TreeViewItem;
					if (container != null)
					{
						container.IsSelected = true;
					}
				}
				this.IsEnabled = true;
			}
			catch (Exception x)
			{
				ErrorLogger.Log("Database_Tab.UpdateItem_Completed(s,e)", x);
				this.IsEnabled = true;
			}
		}

		/// <summary>
		/// Builds the dialog filter from the configured extension patterns, each followed by "; ".
		/// For example, "*.avi" and "*.mkv" give "*.avi; *.mkv; ". A choice equal to the form's
		/// current path changes nothing. Another file already in the database is refused, unless it
		/// is the path the episode already had stored.
		/// </summary>
		private void BrowseForEpisodeFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.CurrentEpisode == null)
                {
                    return;
                }

                OpenFileDialog dialog = new OpenFileDialog();
                String filter = "";
                foreach (string s in Settings.Default.VIDEO_EXTENSIONS)
                {
                    filter += s + "; ";
                }
                try
                {
                    // The Filter setter throws ArgumentException when the text does not split into
                    // description and pattern pairs, which happens for example when the localized
                    // description contains a '|'. The catch then falls back to fixed English
                    // descriptions.
                    dialog.Filter = ((filter != "" ? String.Format("{0}|{1}|", Internationalization.Video_File_Filter, filter) : "") + String.Format("{0} (*.*)|*.*", Internationalization.All_File_Filter));
                }
                catch (ArgumentException x)
                {
                    ErrorLogger.Log("Internationalization.Video_File_Filter; Not in correct format, see [language].xml file", x);
                    dialog.Filter = ((filter != "" ? String.Format("Common Video Files|{0}|", filter) : "") + "All Files (*.*)|*.*");
                }
                if (dialog.ShowDialog() == true)
                {
                    if (!this.CurrentEpisode.Path.Equals(dialog.FileName))
                    {
                        // Comparing against the tree object lets the user pick back the episode's
                        // own stored file, which IsEpisodeInDB would otherwise report as taken.
                        if (!this._actualCurrentEpisode.Path.Equals(dialog.FileName) && this.SeriesDatabase.IsEpisodeInDB(dialog.FileName))
                        {
                            WPFMessageBox.Show(Application.Current.MainWindow, String.Format("{0}: {1}", Internationalization.Error_File_In_DB, dialog.FileName), Internationalization.Error_File_In_DB, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                        else
                        {
                            this.CurrentEpisode.Path = dialog.FileName;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.Episode_browseButton_Click(s,e)", x);
            }
        }

        /// <summary>
        /// Shows the copy cursor only when file names are being dragged; any other data is refused.
        /// </summary>
        private void EpisodeFileBox_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                e.Handled = true;
                e.Effects = DragDropEffects.None;

                object droppedFiles = e.Data.GetData(DataFormats.FileDrop);
                if (droppedFiles == null)
                {
                    return;
                }
                e.Effects = DragDropEffects.Copy;
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.EpisodeFileBox_DragOver(s,e)", x);
            }
        }

        /// <summary>
        /// The dropped names are checked on a worker, because IsEpisodeInDB queries the database.
        /// The first file with a configured video extension that is not the current path and not
        /// taken by another episode becomes the form's path, and the loop stops there. Taken files
        /// show a message and checking moves on. For example, dropping a.txt and b.mkv with "*.mkv"
        /// configured takes b.mkv.
        /// </summary>
        private void EpisodeFileBox_Drop(object sender, DragEventArgs e)
        {
            try
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;

                TextBox fileTextBox = sender as TextBox;
                if (fileTextBox == null)
                {
                    return;
                }
                object dataObj = null;

                if ((dataObj = e.Data.GetData(DataFormats.FileDrop)) != null)
                {
                    string[] files = dataObj as string[];
                    if (files == null)
                    {
                        return;
                    }

                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += new DoWorkEventHandler(delegate(object sender2, DoWorkEventArgs e2)
                    {
                        try
                        {
                            foreach (string file in files)
                            {
                                string ext = Path.GetExtension(file);

                                // Extensions are lowercased and prefixed with "*" to match the
                                // stored "*.ext" patterns. A file without an extension gives just
                                // "*".
                                if (Settings.Default.VIDEO_EXTENSIONS.Contains("*" + ext.ToLower()) && !this.CurrentEpisode.Path.Equals(file))
                                {
                                    if (!this._actualCurrentEpisode.Path.Equals(file) && this.SeriesDatabase.IsEpisodeInDB(file))
                                    {
                                        this.Dispatcher.Invoke(new Action(delegate()
                                        {
                                            WPFMessageBox.Show(Application.Current.MainWindow, String.Format("{0}: {1}", Internationalization.Error_File_In_DB, file), Internationalization.Error_File_In_DB, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                        }));
                                    }
                                    else
                                    {
                                        this.Dispatcher.Invoke(new Action(delegate()
                                        {
                                            this.CurrentEpisode.Path = file;
                                        }));
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            ErrorLogger.Log("Database_Tab.EpisodeFileBox_Drop.DoWorkEventHandler(s,e)", x);
                        }
                    });
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate(object sender2, RunWorkerCompletedEventArgs e2)
                    {
                        this.IsEnabled = true;
                    });
                    bw.RunWorkerAsync(files);
                    this.IsEnabled = false;

                    e.Effects = DragDropEffects.Copy;
                }
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.EpisodeFileBox_Drop(s,e)", x);
                this.IsEnabled = true;
            }
        }
        #endregion

        #region MEDIA TREE AUTO SCROLLING
        /// <summary>
        /// Scrolls every newly selected node into view, including nodes selected in code after a
        /// delete or save.
        /// </summary>
        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem item = sender as TreeViewItem;
                if (item == null)
                {
                    return;
                }
                item.BringIntoView();
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.TreeViewItem_Selected(s,e) SERIES", x);
            }
        }

        /// <summary>
        /// Brings the last visual child of the expanded item into view, so that expanding a node
        /// near the bottom scrolls its children into sight. An item with no visual children is left
        /// alone.
        /// </summary>
        void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem item = sender as TreeViewItem;
                if (item == null)
                {
                    return;
                }
                int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(item);
                if (count <= 0)
                {
                    return;
                }
                FrameworkElement lastItem = System.Windows.Media.VisualTreeHelper.GetChild(item, count - 1) as FrameworkElement;
                if (lastItem == null)
                {
                    return;
                }
                lastItem.BringIntoView();
            }
            catch (Exception x)
            {
                ErrorLogger.Log("Database_Tab.TreeViewItem_Expanded(s,e) SERIES", x);
            }
        }

        #endregion

        /// <summary>
        /// Writes the focused TextBox's pending text into its binding source. SaveItem_Click calls
        /// this before it reads the form copies.
        /// </summary>
        public void UpdateSource()
        {
            TextBox focusedBox = FocusManager.GetFocusedElement(Application.Current.MainWindow) as TextBox;
            if (focusedBox != null)
            {
                focusedBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Bindings match the string against property names, so every caller passes the exact name
        /// of the property that changed.
        /// </summary>
        public void OnChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
