/*
 * Turns a bound collection of series, seasons or episodes into its default ListCollectionView and
 * keeps that view's Filter in line with a watched flag (values[1]) and a search term (values[2]).
 * The converter parameter chooses which of the three. Search-term changes are debounced: a 200 ms
 * timer waits until more than half a second has passed since the last change and then filters on
 * the UI dispatcher, while a watched-flag change or the optional force flag filters at once.
 * Series and seasons share the term, flag, last-change time and view fields. Episodes get one
 * EpisodeFilter per id, each with its own copies of that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using System.Timers;

using HomeMedia_Watcher;
using HomeMedia_Main.logging;
using HomeMedia_Main.Series_Files.DatabaseObjects;

namespace HomeMedia_Watcher.Converter
{
    class SeriesFilterConverter : IMultiValueConverter
    {
        /// <summary>
        /// Last search term seen, compared with each incoming term to spot a change; shared by the
        /// series and season paths.
        /// </summary>
        private string _searchTerm = string.Empty;

        /// <summary>
        /// View from the most recent series or season conversion; both timers' callbacks filter
        /// whichever view this holds when they fire.
        /// </summary>
        private ListCollectionView _view;
        private Timer _timer;
        private Timer _seasonTimer;
        /// <summary>
        /// Time of the last search-term change, read by both timers to decide when typing has
        /// paused.
        /// </summary>
        private DateTime _lastActionTime;
        /// <summary>
        /// Watched filter: null shows everything, while true or false keeps only items whose
        /// Watched matches.
        /// </summary>
        private bool? _watched;

        /// <summary>
        /// One EpisodeFilter per season id taken from values[3], so each season's episode list
        /// keeps its own term, timer and view.
        /// </summary>
        private Dictionary<int, EpisodeFilter> _seasonFilters;

        public SeriesFilterConverter()
        {
            _timer = new Timer(200);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, hence the
            // Dispatcher.Invoke below, since the view belongs to the UI thread. With ticks every
            // 200 ms, a change at t=0 is filtered on the tick at 0.6 s, the first one past 0.5 s.
            _timer.Elapsed += (sender, e) => {
                // Filters once more than half a second has passed since the last keystroke.
                if ((DateTime.Now- _lastActionTime).TotalSeconds > 0.5) {
                    // Stopping here means the timer only runs while a term change is pending,
                    // which the convert methods test through Enabled.
                    _timer.Stop();
                    
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        FilterSeries();
                    }));
                }
            };

            // Same debounce as above, for the season view.
            _seasonTimer = new Timer(200);
            _seasonTimer.Elapsed += (sender, e) => {
                if ((DateTime.Now - _lastActionTime).TotalSeconds > 0.5) {
                    _seasonTimer.Stop();

                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        FilterSeason();
                    }));
                }
            };

            _seasonFilters = new Dictionary<int, EpisodeFilter>();
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An empty value list gives null, and without a parameter the first value passes
            // through unfiltered.
            if (values.Count() == 0) {
                return null;
            }

            if (parameter == null) {
                return values[0];
            }

            int id; EpisodeFilter episodeFilter; 
            switch (parameter.ToString()) {
                case "series":
                    // Series and seasons need the collection, watched flag, search term and force
                    // flag; with fewer values the collection is returned unfiltered below.
                    if (values.Count() < 4) {
                        break;
                    }

                    return ConvertSeries(values);
                case "season":
                    if (values.Count() < 4) {
                        break;
                    }

                    return ConvertSeason(values);
                case "episode":
                    // Episodes need a fifth value because values[3] carries the season id that
                    // selects the EpisodeFilter and values[4] holds the force flag; without a
                    // numeric id the collection passes through.
                    if (values.Count() >= 5 && values[3] != null && int.TryParse(values[3].ToString(), out id)) {
                        //We have to get the correct season filter in the case of seeing episodes in season tab
                        if (!_seasonFilters.TryGetValue(id, out episodeFilter)) {
                            // Created on first use and kept for the converter's lifetime, so
                            // returning to a season reuses its term and timer.
                            _seasonFilters.Add(id, episodeFilter = new EpisodeFilter());
                        }

                        return episodeFilter.Convert(values);
                    }
                    break;
            }

            return values[0];
        }

        private object ConvertSeries(object[] values)
        {
            try {
                var series = values[0] as IEnumerable<Series>;
                if (series == null) {
                    return values[0];
                }

                // The default view is shared for this collection, so setting its Filter affects
                // every control bound to it. A collection whose default view is not a
                // ListCollectionView is returned as is.
                _view = CollectionViewSource.GetDefaultView(series) as ListCollectionView;
                if (_view == null) {
                    return series;
                }

                // Counts as changed unless both old and new are unset (stored null and values[1]
                // the string "null") or the stored flag equals values[1]. For example, stored true
                // with a boxed true gives no change, while stored null with "True" gives a change.
                bool watchedChanged = (_watched != null || !values[1].Equals("null")) && (_watched == null || !_watched.Equals(values[1]));

                _watched = null;
                bool watched;
                // Anything that does not parse as a bool, such as "null", clears the watched
                // filter.
                if (values[1] != null) {
                    string watchedString = values[1].ToString();
                    if (bool.TryParse(watchedString, out watched)) {
                        _watched = watched;
                    }
                }

                bool onlyMarkFilter;

                //Adding an optional last parameter to not search after a certain time has been passed
                if (values[3] == null || !bool.TryParse(values[3].ToString(), out onlyMarkFilter)) {
                    // A missing or unparsable force flag means the normal debounced behaviour.
                    onlyMarkFilter = false;
                }

                // Forcing applies the filter immediately with the current term and cancels any
                // pending timed filter.
                if (onlyMarkFilter) {
                    _searchTerm = values[2].ToString();

                    _timer.Stop();
                    FilterSeries();
                }
                else if (values[2] != null && !values[2].Equals(_searchTerm)) {
                    // A new term only starts or keeps the timer running and moves the last-change
                    // time forward, so each keystroke pushes filtering back another half second.
                    _searchTerm = values[2].ToString();

                    if (!_timer.Enabled) {
                        _timer.Enabled = true;
                        _timer.Start();
                    }

                    _lastActionTime = DateTime.Now;
                }
                else if (watchedChanged) {
                    // While a term change is pending, only the watched part is applied now, so the
                    // half-typed term is not used early; the timer later applies both.
                    if (_timer.Enabled) {
                        FilterSeries(everything: false);
                    }
                    else {
                        FilterSeries();
                    }
                }

                // The filtered view replaces the raw collection as the binding's value.
                return _view;
            }
            catch (Exception e) {
                HomeMedia_Main.logging.ErrorLogger.Log("SeriesFilterConverter.ConvertSeries(v); An error occurred", e);
            }

            // After a logged failure the raw collection is returned instead of the view.
            return values[0];
        }

        private void FilterSeries(bool everything = true)
        {
            if (everything) {
                // The lambda reads _watched and _searchTerm each time it runs, not when it is
                // assigned. An item passes if it matches the watched flag and the term appears in
                // its title or plot, ignoring case.
                _view.Filter = (s) => {
                    return (!_watched.HasValue || ((Series)s).Watched == _watched.Value) && (string.IsNullOrEmpty(_searchTerm)
                        || Contains(((Series)s).Title, _searchTerm) || Contains(((Series)s).Plot, _searchTerm));
                };
            }
            else {
                _view.Filter = (s) => {
                    return !_watched.HasValue || ((Series)s).Watched == _watched.Value;
                };
            }
        }

        private object ConvertSeason(object[] values)
        {
            try
            {
                var seasons = values[0] as IEnumerable<Season>;
                if (seasons == null)
                {
                    return values[0];
                }

                // Mirrors ConvertSeries for seasons, using the season timer but the same shared
                // term, flag and last-change time.
                _view = CollectionViewSource.GetDefaultView(seasons) as ListCollectionView;
                if (_view == null)
                {
                    return seasons;
                }

                bool watchedChanged = (_watched != null || !values[1].Equals("null")) && (_watched == null || !_watched.Equals(values[1]));

                _watched = null;
                bool watched;
                if (values[1] != null)
                {
                    string watchedString = values[1].ToString();
                    if (bool.TryParse(watchedString, out watched))
                    {
                        _watched = watched;
                    }
                }

                bool onlyMarkFilter;

                //Adding an optional last parameter to not search after a certain time has been passed
                if (values[3] == null || !bool.TryParse(values[3].ToString(), out onlyMarkFilter))
                {
                    onlyMarkFilter = false;
                }

                if (onlyMarkFilter)
                {
                    _searchTerm = values[2].ToString();

                    _seasonTimer.Stop();
                    FilterSeason();
                }
                else if (values[2] != null && !values[2].Equals(_searchTerm))
                {
                    _searchTerm = values[2].ToString();

                    if (!_seasonTimer.Enabled)
                    {
                        _seasonTimer.Enabled = true;
                        _seasonTimer.Start();
                    }

                    _lastActionTime = DateTime.Now;
                }
                else if (watchedChanged)
                {
                    if (_seasonTimer.Enabled)
                    {
                        FilterSeason(everything: false);
                    }
                    else
                    {
                        FilterSeason();
                    }
                }

                return _view;
            }
            catch (Exception e)
            {
                HomeMedia_Main.logging.ErrorLogger.Log("SeriesFilterConverter.ConvertSeason(v); An error occurred", e);
            }

            return values[0];
        }

        private void FilterSeason(bool everything = true)
        {
            if (everything) {
                // A season matches the term when one of its episodes has it in the title or plot
                // and that episode's SeasonId equals the season's OnlineId; the watched flag is
                // checked on the season itself.
                _view.Filter = (s) => {
                    return (!_watched.HasValue || ((Season)s).Watched == _watched.Value) && (string.IsNullOrEmpty(_searchTerm)
                        || ((Season)s).Episodes.Where(e => Contains(e.Title, _searchTerm) || Contains(e.Plot, _searchTerm)).Select(e => e.SeasonId).Contains(((Season)s).OnlineId));
                };
            }
            else {
                _view.Filter = (s) => {
                    return !_watched.HasValue || ((Season)s).Watched == _watched.Value;
                };
            }
        }

        /// <summary>
        /// Per-season version of the series logic for episode lists, with its own term, flag, timer
        /// and view so that seasons do not disturb each other.
        /// </summary>
        private class EpisodeFilter
        {
            private string _searchTerm = string.Empty;

            private ListCollectionView _view;
            private Timer _timer;
            private DateTime _lastActionTime;
            private bool? _watched;

            public EpisodeFilter()
            {
                _timer = new Timer(200);
                _timer.Elapsed += (sender, e) => {
                    if ((DateTime.Now - _lastActionTime).TotalSeconds > 0.5) {
                        _timer.Stop();

                        Application.Current.Dispatcher.Invoke(new Action(() => {
                            Filter();
                        }));
                    }
                };
            }

            public object Convert(object[] values)
            {
                try
                {
                    var episodes = values[0] as IEnumerable<Episode>;
                    if (episodes == null)
                    {
                        return values[0];
                    }

                    _view = CollectionViewSource.GetDefaultView(episodes) as ListCollectionView;
                    if (_view == null)
                    {
                        return episodes;
                    }

                    bool watchedChanged = (_watched != null || !values[1].Equals("null")) && (_watched == null || !_watched.Equals(values[1]));

                    _watched = null;
                    bool watched;
                    if (values[1] != null)
                    {
                        string watchedString = values[1].ToString();
                        if (bool.TryParse(watchedString, out watched))
                        {
                            _watched = watched;
                        }
                    }

                    bool onlyMarkFilter;

                    //Adding an optional last parameter to not search after a certain time has been passed
                    if (values[4] == null || !bool.TryParse(values[4].ToString(), out onlyMarkFilter))
                    {
                        // Episodes read the force flag from values[4], since values[3] is the
                        // season id.
                        onlyMarkFilter = false;
                    }

                    if (onlyMarkFilter)
                    {
                        _searchTerm = values[2].ToString();

                        _timer.Stop();
                        Filter();
                    }
                    else if (values[2] != null && !values[2].Equals(_searchTerm))
                    {
                        _searchTerm = values[2].ToString();

                        if (!_timer.Enabled)
                        {
                            _timer.Enabled = true;
                            _timer.Start();
                        }

                        _lastActionTime = DateTime.Now;
                    }
                    else if (watchedChanged)
                    {
                        if (_timer.Enabled)
                        {
                            Filter(everything: false);
                        }
                        else
                        {
                            Filter();
                        }
                    }

                    return _view;
                }
                catch (Exception e)
                {
                    HomeMedia_Main.logging.ErrorLogger.Log("SeasonFilter.Convert(v); An error occurred", e);
                }

                return values[0];
            }

            private void Filter(bool everything = true)
            {
                if (everything) {
                    // An episode passes when its Watched matches the flag and the term appears in
                    // its title or plot.
                    _view.Filter = (ep) => {
                        return (!_watched.HasValue || ((Episode)ep).Watched == _watched.Value)
                            && (string.IsNullOrEmpty(_searchTerm) || Contains(((Episode)ep).Title, _searchTerm) || Contains(((Episode)ep).Plot, _searchTerm));
                    };
                }
                else {
                    _view.Filter = (ep) => {
                        return !_watched.HasValue || ((Episode)ep).Watched == _watched.Value;
                    };
                }
            }
        }

        //Helper function
        private static bool Contains(string source, string toCheck)
        {
            // An empty term matches everything; a null source (no title or plot) matches nothing.
            if (toCheck == string.Empty) {
                return true;
            }

            //case insensitive IndexOf
            return source != null && source.IndexOf(toCheck, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The filtered view cannot be mapped back to its inputs, so converting back is not
            // supported.
            throw new NotSupportedException();
        }
    }
}
