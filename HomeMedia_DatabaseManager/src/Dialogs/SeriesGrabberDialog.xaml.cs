using HomeMedia_DatabaseManager.Common_Files;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using HomeMedia_DatabaseManager.Series_Files.Grabber;
using System.Collections.ObjectModel;
using System.Windows.Input;
using HomeMedia_Main.Series_Files;
using HomeMedia_Main.wpf;
using System.Windows.Controls;

namespace HomeMedia_DatabaseManager.Dialogs
{
    public partial class SeriesGrabberDialog : Window, INotifyPropertyChanged
    {
        private TheTVDB _grabber;
        private Dictionary<int, OnlineSeries> _grabbedSeries;
        private SeriesDatabase _seriesDatabase;

        /// <summary>
        /// The same dictionary passed in, including any series downloaded by this dialog.
        /// </summary>
        public Dictionary<int, OnlineSeries> GrabbedSeries { get { return _grabbedSeries; } }
        public OnlineEpisode ChosenEpisode { get; private set; }

        private ObservableCollection<OnlineSeries> _availableSeries;
        private List<OnlineEpisode> _availableEpisodes;
        private OnlineSeries _selectedSeries;
        private OnlineSeason _selectedSeason;
        public ObservableCollection<OnlineSeries> AvailableSeries
        {
            get { return _availableSeries; }
            private set
            {
                if (_availableSeries == value) return;
                _availableSeries = value;
                OnChanged("AvailableSeries");
            }
        }
        public List<OnlineEpisode> AvailableEpisodes
        {
            get { return _availableEpisodes; }
            private set
            {
                if (_availableEpisodes == value) return;
                _availableEpisodes = value;
                OnChanged("AvailableEpisodes");
            }
        }
        public OnlineSeries SelectedSeries
        {
            get { return _selectedSeries; }
            set
            {
                if (_selectedSeries == value) return;
                _selectedSeries = value;
                OnChanged("SelectedSeries");
                FetchSeriesSeasons();
            }
        }
        public OnlineSeason SelectedSeason
        {
            get { return _selectedSeason; }
            set
            {
                if (_selectedSeason == value) return;
                _selectedSeason = value;
                OnChanged("SelectedSeason");
                // A null season keeps the current list. FetchSeriesSeasons sets the list right
                // after clearing the season.
                if (_selectedSeason != null)
                    AvailableEpisodes = _selectedSeason.Episodes;
            }
        }
        /// <summary>
        /// Written by the grid's OneWayToSource binding.
        /// </summary>
        public OnlineEpisode SelectedEpisode { private get; set; }

        /// <summary>
        /// grabbedSeries is a cache of downloaded series keyed by id, and this dialog adds to it. db supplies
        /// the stored series and the duplicate-episode check.
        /// </summary>
        public SeriesGrabberDialog(Dictionary<int, OnlineSeries> grabbedSeries, SeriesDatabase db)
        {
            InitializeComponent();
            _grabbedSeries = grabbedSeries;
            _seriesDatabase = db;
            this.DataContext = this;
        }

        /// <summary>
        /// This must be used instead of normal show dialog
        /// </summary>
        /// <param name="path">the path of the episode to add to the db</param>
        public void ShowGrabbingDialog(FileModeEpisodePath path)
        {
            Title = path.Path;
            // Created before the worker starts because the worker adds the stored series to it.
            AvailableSeries = new ObservableCollection<OnlineSeries>();
            BackgroundGrabWorker bg = new BackgroundGrabWorker(HomeMedia_Main.GlobalSettings.GRAB_INFO_TIMEOUT);
            bg.IsProgressIndeterminate = true;
            bg.ProgressTitle = HomeMedia_Main.language.Internationalization.Loading_TV_Series;
            bg.ProgressLabel = HomeMedia_Main.language.Internationalization.Loading;
            bg.DoGrabbing += Do_LoadSeriesFromDB;
            bg.GrabbingCompleted += LoadSeriesFromDB_Completed;
            bg.StartGrabbing();
        }

        #region Background worker events

        private void Do_LoadSeriesFromDB(object sender, DoWorkEventArgs e)
        {
            // The online grabber is created here, and the dialog is only shown once this load
            // completes, so Find cannot run before it exists.
            _grabber = new TheTVDB();
            //adding the series that are already in the database
            foreach (HomeMedia_Main.Series_Files.DatabaseObjects.Series s in _seriesDatabase.GetSeries(true))
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Invoke waits for the UI thread, so the lambda reads s before the loop moves
                    // on. The collection is bound to the view, so it is only changed on the UI
                    // thread.
                    AvailableSeries.Add(new OnlineSeries(s.OnlineId, s.Title, true));
                }));
            }
        }

        private void LoadSeriesFromDB_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            //show the dialog after the initial data was put into the ObservableCollection because otherwise
            //the window may be blank
            if (!e.Cancelled)
            {
                //showing the dialog after the background worker to prevent multiple grabbers trying to access the dialog at once
                ShowDialog();
            }
        }

        private void FindSeriesButton_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(enterSeriesBox.Text) || String.IsNullOrWhiteSpace(enterSeriesBox.Text))
                return;

            //Search AvailableSeries for a series with the same name as what the user entered
            OnlineSeries first = null;
            foreach (OnlineSeries os in AvailableSeries)
            {
                // A stored series matching the typed text is selected without an online search.
                if (os.Equals(enterSeriesBox.Text))
                {
                    first = os;
                    break;
                }
            }

            //if found, select it in this dialog, and return
            if (first != null)
            {
                SelectedSeries = first;
                this.enterSeriesBox.Text = "";
                return;
            }

            BackgroundGrabWorker bg = new BackgroundGrabWorker(HomeMedia_Main.GlobalSettings.GRAB_INFO_TIMEOUT);
            bg.IsProgressIndeterminate = true;
            bg.ProgressTitle = HomeMedia_Main.language.Internationalization.Grabbing_TV_Series_Info;
            bg.ProgressLabel = HomeMedia_Main.language.Internationalization.Grabbing;
            bg.DoGrabbing += Do_GetSeries;
            bg.GrabbingCompleted += GetSeries_Completed;
            // The text is passed as the argument because the worker runs off the UI thread and
            // cannot read the TextBox.
            bg.StartGrabbing(enterSeriesBox.Text);
        }

        private void Do_GetSeries(object sender, DoWorkEventArgs e)
        {
            e.Result = _grabber.GetSeries(e.Argument.ToString());
        }

        private void GetSeries_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
                return;

            // Null means the lookup failed. An empty list means no match; then nothing changes and
            // the typed text is kept.
            List<OnlineSeries> series = (List<OnlineSeries>)e.Result;
            if (series == null)
            {
                WPFMessageBox.Show(this, HomeMedia_Main.language.Internationalization.Error_TheTVDB, HomeMedia_Main.language.Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            //if something was found...
            if (series.Count > 0)
            {
                // Only the first match is used.
                OnlineSeries firstSeries = series[0];

                int index = -1;
                //check to see if it's already in the dialog list. This means
                //it's either already got episodes (season) or has no episodes
                if ((index = AvailableSeries.IndexOf(firstSeries)) != -1)
                {
                    //if so, set the selected series to it since
                    //that series season object has already been initialized
                    SelectedSeries = AvailableSeries[index];
                }
                else
                {
                    //the series did not have the same name as something in the dialog.
                    //attempt to fetch its season data and episode
                    BackgroundGrabWorker bg = new BackgroundGrabWorker(HomeMedia_Main.GlobalSettings.GRAB_INFO_TIMEOUT);
                    bg.IsProgressIndeterminate = true;
                    bg.ProgressTitle = HomeMedia_Main.language.Internationalization.Grabbing_TV_Series_Episodes;
                    bg.ProgressLabel = HomeMedia_Main.language.Internationalization.Grabbing;
                    bg.DoGrabbing += Do_GetSeriesEpisodes;
                    bg.GrabbingCompleted += GetSeriesEpisodes_Completed;
                    bg.StartGrabbing(firstSeries.SeriesId);
                }

                this.enterSeriesBox.Text = "";
            }
        }

        private void FetchSeriesSeasons()
        {
            if (SelectedSeries == null)
                return;

            //reset selectedseason so that events are triggered when it's selected. This wasn't a problem
            //before when the user manually selected seasons because all the seasons were in the available seasons
            //list. Now that user needs to grab only data for those seasons the user wants, this was done to list
            //only the grabbed seasons
            SelectedSeason = null;

            // A stored series with no Language has no downloaded seasons yet. Its download ends by
            // selecting the fetched series, which runs this method again. Until then the list
            // below is built from the current Seasons.
            if (SelectedSeries.IsInDB && SelectedSeries.Language == null)
            {
                BackgroundGrabWorker bg = new BackgroundGrabWorker(HomeMedia_Main.GlobalSettings.GRAB_INFO_TIMEOUT);
                bg.IsProgressIndeterminate = true;
                bg.ProgressTitle = HomeMedia_Main.language.Internationalization.Grabbing_TV_Series_Episodes;
                bg.ProgressLabel = HomeMedia_Main.language.Internationalization.Grabbing;
                bg.DoGrabbing += Do_GetSeriesEpisodes;
                bg.GrabbingCompleted += GetSeriesEpisodes_Completed;
                bg.StartGrabbing(SelectedSeries.SeriesId);
            }

            // Until a season is picked, every episode of every loaded season is listed.
            List<OnlineEpisode> episodes = new List<OnlineEpisode>();
            foreach (var season in SelectedSeries.Seasons)
            {
                episodes.AddRange(season.Episodes);
            }

            AvailableEpisodes = episodes;
        }

        private void Do_GetSeriesEpisodes(object sender, DoWorkEventArgs e)
        {
            int seriesId = -1;
            // An unparseable id leaves Result null, which the completion handler reports as an
            // error.
            if (e.Argument == null || !int.TryParse(e.Argument.ToString(), out seriesId))
                return;

            OnlineSeries os;
            //check to see if the grabber already has the series downloaded. Otherwise download it
            //then add it so it doesn't need to be downloaded again.
            if (_grabbedSeries.ContainsKey(seriesId))
            {
                _grabbedSeries.TryGetValue(seriesId, out os);
            }
            else
            {
                os = _grabber.GetSeries(seriesId);
                if (os != null)
                    _grabbedSeries.Add(seriesId, os);
            }

            e.Result = os;
        }

        private void GetSeriesEpisodes_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                int index = -1;
                OnlineSeries series = e.Result as OnlineSeries;

                if (series == null)
                {
                    WPFMessageBox.Show(this, HomeMedia_Main.language.Internationalization.Error_TheTVDB, HomeMedia_Main.language.Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                //check to see if already in the list (ie IsInDB is new data)
                if ((index = AvailableSeries.IndexOf(series)) != -1)
                {
                    // The downloaded object, which carries the seasons, replaces the database
                    // entry and is flagged as stored like the entry it replaces.
                    series.IsInDB = true;
                    AvailableSeries[index] = series;
                }
                else
                {
                    AvailableSeries.Add(series);
                    index = AvailableSeries.IndexOf(series);
                }
                // Assigning the series runs FetchSeriesSeasons through the setter, unless that
                // same object is already selected.
                SelectedSeries = AvailableSeries[index];
            }
        }

        #endregion

        private void EpisodeList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click anywhere on the grid acts as OK, so with no row selected it just
            // closes the dialog.
            OkButton_Click(sender, e);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // With no selection the dialog closes without setting DialogResult, so ShowDialog
            // returns false and ChosenEpisode is not set.
            if (SelectedEpisode != null)
            {
                // An episode that is already stored keeps the dialog open so another can be
                // chosen.
                if (_seriesDatabase.IsEpisodeInDB(SelectedEpisode.EpisodeId))
                {
                    WPFMessageBox.Show(this, HomeMedia_Main.language.Internationalization.Info_Episode_Exists + ".", HomeMedia_Main.language.Internationalization.Info_Episode_Exists, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                ChosenEpisode = SelectedEpisode;
                DialogResult = true;
            }
            Close();
        }

        #region OnPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
