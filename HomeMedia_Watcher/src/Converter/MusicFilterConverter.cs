using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Timers;
using System.Collections;
using System.Windows;
using System.ComponentModel;
using HomeMedia_Main.Music_Files.DatabaseObjects;

namespace HomeMedia_Watcher.Converter
{
    /// <summary>
    /// Multi-value converter that turns a bound artist, album or track list into its default
    /// ListCollectionView, applying genre and search filters and sort order. The converter
    /// parameter chooses the kind: "artist", "album" or "track".
    /// </summary>
    class MusicFilterConverter : IMultiValueConverter
    {
        /// <summary>
        /// -1 means no genre filter; every filter lambda tests for this value first.
        /// </summary>
        private int _genreId = -1;
        private string _searchTerm = string.Empty;
        private ListCollectionView _view;
        private System.Timers.Timer _timer;
        private System.Timers.Timer _albumTimer;
        /// <summary>
        /// Shared by both debounce timers; each keystroke moves it forward so the filter runs only
        /// after typing pauses.
        /// </summary>
        private DateTime _lastActionTime;
        /// <summary>
        /// One TrackFilter per album id, so each album keeps its own view, search term and timer
        /// between calls.
        /// </summary>
        private Dictionary<int, TrackFilter> _albumFilters;

        /// <summary>
        /// Initializes a new instance of the <see cref="MusicFilterConverter"/> class.
        /// </summary>
        public MusicFilterConverter()
        {
            // Polls every 200 ms and only filters once more than 0.5 s have passed since the last
            // search change. For example, keys typed at 0.0 s and 0.3 s lead to a filter on the
            // first tick after 0.8 s.
            _timer = new System.Timers.Timer(200);
            _timer.Elapsed += (sender, e) =>
                {
                    // Elapsed runs on a thread-pool thread, so the filter is marshalled to the UI
                    // dispatcher, because the view may only be changed there.
                    if ((DateTime.Now - _lastActionTime).TotalSeconds > 0.5)
                    {
                        // Stopped before dispatching so that later ticks do not filter again until
                        // the next keystroke restarts the timer.
                        _timer.Stop();
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                FilterArtist(true);
                            }));
                    }
                };
            _albumTimer = new System.Timers.Timer(200);
            _albumTimer.Elapsed += (sender, e) =>
            {
                if ((DateTime.Now - _lastActionTime).TotalSeconds > 0.5)
                {
                    _albumTimer.Stop();
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        FilterAlbum(true);
                    }));
                }
            };
            _albumFilters = new Dictionary<int, TrackFilter>();
        }

        /// <summary>
        /// Converts source values to a value for the binding target. The data binding engine calls this method when it propagates the values from source bindings to the binding target.
        /// </summary>
        /// <param name="values">The array of values that the source bindings in the <see cref="T:System.Windows.Data.MultiBinding" /> produces. The value <see cref="F:System.Windows.DependencyProperty.UnsetValue" /> indicates that the source binding has no value to provide for conversion.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.A return value of <see cref="T:System.Windows.DependencyProperty" />.<see cref="F:System.Windows.DependencyProperty.UnsetValue" /> indicates that the converter did not produce a value, and that the binding will use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue" /> if it is available, or else will use the default value.A return value of <see cref="T:System.Windows.Data.Binding" />.<see cref="F:System.Windows.Data.Binding.DoNothing" /> indicates that the binding does not transfer the value or use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue" /> or the default value.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An empty binding yields null; any other shape that is not recognised falls through
            // and returns the first value unchanged.
            if (values.Count() == 0)
            {
                return null;
            }

            if (parameter == null)
            {
                return values[0];
            }

            switch (parameter.ToString())
            {
                case "artist":
                    // Artist values: [0] artist list, [1] genre id, [2] search text, [3] flag
                    // forcing an immediate full filter.
                    if (values.Count() >= 4)
                    {
                        return ConvertArtist(values);
                    }
                    break;
                case "album":
                    // Album values: [0] album list, [1] sort property name, [2] genre id, [3]
                    // search text, [4] flag forcing an immediate full filter.
                    if (values.Count() >= 5)
                    {
                        return ConvertAlbum(values);
                    }
                    break;
                case "track":
                    // Track values: [0] album, [1] sort property name, [2] search text, [3] flag
                    // forcing an immediate filter.
                    if(values.Count() >= 4)
                    {
                        Album album = values[0] as Album;
                        if(album != null)
                        {
                            TrackFilter filter;
                            // The first call for an album creates its filter; later calls reuse
                            // it, so a pending debounce for that album carries over.
                            if(!_albumFilters.TryGetValue(album.Id, out filter))
                            {
                                filter = new TrackFilter();
                                _albumFilters.Add(album.Id, filter);
                            }
                            return filter.Convert(values);
                        }
                    }
                    break;
            }

            return values[0];
        }

        /// <summary>
        /// Converts the artist.
        /// </summary>
        /// <param name="values">The values.</param>
        private object ConvertArtist(object[] values)
        {
            try
            {
                //Get list of entities
                var data = values[0] as IEnumerable<Artist>;
                if (data == null)
                {
                    return values[0];
                }

                //Get default view
                _view = CollectionViewSource.GetDefaultView(data) as ListCollectionView;
                if (_view == null)
                {
                    return data;
                }

                //Check if genre has changed
                bool genreChanged = values[1] != null && _genreId != (int)values[1];
                // Reset first so that a null or unparsable genre means no genre filter.
                _genreId = -1;
                if (values[1] != null)
                {
                    string genreId = values[1].ToString();

                    if (!int.TryParse(genreId, out _genreId))
                    {
                        _genreId = -1;
                    }
                }

                bool everything = false;
                if (values[3] != null)
                {
                    if (!bool.TryParse(values[3].ToString(), out everything))
                    {
                        everything = false;
                    }
                }

                // A forced filter cancels any pending debounce and applies both the genre and
                // search filters at once.
                if (everything)
                {
                    _searchTerm = values[2].ToString();
                    _timer.Stop();
                    FilterArtist(true);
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
                else if (genreChanged)
                {
                    // While a search debounce is pending, only the genre part is applied now; the
                    // timer will apply the full filter when it fires.
                    if (_timer.Enabled)
                    {
                        FilterArtist(false);
                    }
                    else
                    {
                        FilterArtist(true);
                    }
                }
                return _view;
            }
            catch (Exception ex)
            {
                HomeMedia_Main.logging.ErrorLogger.Log("MusicFilterConverter.ConvertArtist(v); An error occurred", ex);
            }
            return values[0];
        }

        /// <summary>
        /// Filters the artist.
        /// </summary>
        /// <param name="everything">if set to <c>true</c> [everything].</param>
        private void FilterArtist(bool everything)
        {
            if (everything)
            {
                // A full filter keeps artists that have an album in the selected genre and whose
                // name contains the search term, ignoring case.
                _view.Filter = (a) =>
                    {
                        return (_genreId == -1 || ((Artist)a).Albums.Where(al => al.Genre != null && al.Genre.Id == _genreId).Select(al => al.ArtistId).Contains(((Artist)a).Id)) &&
                            (string.IsNullOrEmpty(_searchTerm) ||
                            Contains(((Artist)a).Name, _searchTerm));
                    };
                return;
            }
            // Genre-only filter; it ignores the search term until the debounced full filter
            // replaces it.
            _view.Filter = (a) =>
                {
                    return _genreId == -1 || ((Artist)a).Albums.Where(al => al.Genre != null && al.Genre.Id == _genreId).Select(al => al.ArtistId).Contains(((Artist)a).Id);
                };
        }

        /// <summary>
        /// Converts the album.
        /// </summary>
        /// <param name="values">The values.</param>
        private object ConvertAlbum(object[] values)
        {
            try
            {
                //Get list of entities
                var data = values[0] as IEnumerable<Album>;
                if (data == null)
                {
                    return values[0];
                }

                //Get default view
                _view = CollectionViewSource.GetDefaultView(data) as ListCollectionView;
                if (_view == null)
                {
                    return data;
                }

                //Determine sort
                if (values[1] != null)
                {
                    var sort = values[1].ToString();

                    // Sort descriptions are rebuilt only when the primary key changes, so repeated
                    // bindings keep the current order.
                    if (_view.SortDescriptions.Count == 0 ||
                        _view.SortDescriptions[0].PropertyName.Equals(sort) == false)
                    {
                        _view.SortDescriptions.Clear();

                        ListSortDirection direction = ListSortDirection.Ascending;
                        switch (sort)
                        {
                            // Album exposes derived totals, so "Duration" and "Rating" map to
                            // TotalDuration and AverageRating. Rating and Year sort highest first.
                            case "Duration":
                                sort = "Total" + sort;
                                break;
                            case "Rating":
                                direction = ListSortDirection.Descending;
                                sort = "Average" + sort;
                                break;
                            case "Year":
                                direction = ListSortDirection.Descending;
                                break;
                        }
                        _view.SortDescriptions.Add(new SortDescription(sort, direction));
                        // Title ascending, then Year descending, break ties in the primary sort.
                        _view.SortDescriptions.Add(new SortDescription("Title", ListSortDirection.Ascending));
                        _view.SortDescriptions.Add(new SortDescription("Year", ListSortDirection.Descending));
                    }
                }

                //Check if genre has changed
                bool genreChanged = values[2] != null && _genreId != (int)values[2];
                _genreId = -1;
                if (values[2] != null)
                {
                    string genreId = values[2].ToString();

                    if (!int.TryParse(genreId, out _genreId))
                    {
                        _genreId = -1;
                    }
                }

                bool everything = false;
                if (values[4] != null)
                {
                    if (!bool.TryParse(values[4].ToString(), out everything))
                    {
                        everything = false;
                    }
                }

                if (everything)
                {
                    _searchTerm = values[3].ToString();
                    _albumTimer.Stop();
                    FilterAlbum(true);
                }
                else if (values[3] != null && !values[3].Equals(_searchTerm))
                {
                    _searchTerm = values[3].ToString();
                    if (!_albumTimer.Enabled)
                    {
                        _albumTimer.Enabled = true;
                        _albumTimer.Start();
                    }
                    _lastActionTime = DateTime.Now;
                }
                else if (genreChanged)
                {
                    if (_albumTimer.Enabled)
                    {
                        FilterAlbum(false);
                    }
                    else
                    {
                        FilterAlbum(true);
                    }
                }
                return _view;
            }
            catch (Exception ex)
            {
                HomeMedia_Main.logging.ErrorLogger.Log("MusicFilterConverter.ConvertAlbum(v); An error occurred", ex);
            }
            return values[0];
        }

        /// <summary>
        /// Filters the album.
        /// </summary>
        /// <param name="everything">if set to <c>true</c> [everything].</param>
        private void FilterAlbum(bool everything)
        {
            if (everything)
            {
                //Filter it
                _view.Filter = (a) =>
                {
                    // An album matches when its genre matches and either its title or the title of
                    // any of its tracks contains the search term.
                    return (_genreId == -1 || (((Album)a).Genre != null && ((Album)a).Genre.Id == _genreId)) &&
                        (string.IsNullOrEmpty(_searchTerm) ||
                        Contains(((Album)a).Title, _searchTerm) || ((Album)a).Tracks.Where(t => Contains(t.Title, _searchTerm)).Select(t => t.AlbumId).Contains(((Album)a).Id)) ;
                };
                return;
            }
            //Filter it
            _view.Filter = (a) =>
             {
                 return _genreId == -1 ||
                 (((Album)a).Genre != null && ((Album)a).Genre.Id == _genreId);
             };
        }

        /// <summary>
        /// Checks if source contains toCheck
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="toCheck">To check.</param>
        /// <returns></returns>
        private static bool Contains(string source, string toCheck)
        {
            // An empty term matches everything. A null source matches nothing.
            if (toCheck == string.Empty)
            {
                return true;
            }
            return source != null && source.IndexOf(toCheck, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Converts a binding target value to the source binding values.
        /// </summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// An array of values that have been converted from the target value back to the source values.
        /// </returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Filters a specific album
        /// </summary>
        private class TrackFilter
        {
            private Album _album;
            private ListCollectionView _view;
            private System.Timers.Timer _timer;
            private DateTime _lastActionTime;
            private string _searchTerm = string.Empty;

            /// <summary>
            /// Initializes a new instance of the <see cref="TrackFilter" /> class.
            /// </summary>
            public TrackFilter()
            {
                // Same 200 ms poll and 0.5 s quiet period as the outer converter, but kept
                // separately for each album.
                _timer = new System.Timers.Timer(200);
                _timer.Elapsed += (sender, e) =>
                    {
                        if ((DateTime.Now - _lastActionTime).TotalSeconds > 0.5)
                        {
                            _timer.Stop();
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    Filter();
                                }));
                        }
                    };
            }

            /// <summary>
            /// Converts the specified values.
            /// </summary>
            /// <param name="values">The values.</param>
            public object Convert(object[] values)
            {
                try
                {
                    _album = values[0] as Album;
                    if (_album == null || _album.Tracks == null)
                    {
                        return values[0];
                    }

                    _view = CollectionViewSource.GetDefaultView(_album.Tracks) as ListCollectionView;
                    if (_view == null)
                    {
                        return _album.Tracks;
                    }

                    if (values[1] != null)
                    {
                        var sort = values[1].ToString();
                        // Title and Year are not added as a primary key for tracks; tracks then
                        // sort by Disc, Number and Title only.
                        bool sortIsTitle = sort.Equals("Title");
                        bool sortIsYear = sort.Equals("Year");
                        // Rebuilds when the view does not hold exactly three keys or the sort is
                        // not Title or Year. Any other sort always rebuilds, because the last
                        // clause is already covered by the one before it.
                        if (_view.SortDescriptions.Count == 0 ||
                            _view.SortDescriptions.Count != 3 ||
                            ((!sortIsTitle && !sortIsYear) || 
                            _view.SortDescriptions.Count == 3 &&
                            ((!sortIsTitle && !sortIsYear) &&
                            _view.SortDescriptions[0].PropertyName.Equals(sort) == false)))
                        {
                            _view.SortDescriptions.Clear();

                            ListSortDirection direction = ListSortDirection.Ascending;
                            // Year and Rating sort highest first; the Disc, Number and Title keys
                            // that follow are always ascending.
                            if (sortIsYear || sort.Equals("Rating"))
                            {
                                direction = ListSortDirection.Descending;
                            }

                            if (!sortIsTitle && !sortIsYear)
                            {
                                _view.SortDescriptions.Add(new SortDescription(sort, direction));
                            }
                            direction = ListSortDirection.Ascending;
                            _view.SortDescriptions.Add(new SortDescription("Disc", direction));
                            _view.SortDescriptions.Add(new SortDescription("Number", direction));
                            _view.SortDescriptions.Add(new SortDescription("Title", direction));
                        }
                    }
                    
                    bool everything = false;
                    if (values[3] != null)
                    {
                        if (!bool.TryParse(values[3].ToString(), out everything))
                        {
                            everything = false;
                        }
                    }

                    if (everything)
                    {
                        // The "as" cast leaves a null term if the value is not a string; Contains
                        // then throws on a null term.
                        _searchTerm = values[2] as string;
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
                    else if (!string.IsNullOrEmpty(_searchTerm) &&
                        !_timer.Enabled &&
                        _view.Filter == null)
                    {
                        Filter();
                    }
                    return _view;
                }
                catch (Exception ex)
                {
                    HomeMedia_Main.logging.ErrorLogger.Log("TrackFilter.Convert(v); An error occurred", ex);
                }
                return values[0];
            }

            /// <summary>
            /// Filters this instance.
            /// </summary>
            private void Filter()
            {
                //Filter it
                _view.Filter = (t) =>
                {
                    // If the album title matches, every track is kept; otherwise only tracks whose
                    // titles match are kept.
                    return Contains(_album.Title, _searchTerm) ||
                        Contains(((Track)t).Title, _searchTerm);
                };

                //Recount the total duration on the album
                int total = 0;
                if (_view.Count == 0)
                {
                    _album.TotalDuration = 0;
                }
                else
                {
                    for (int i = 0; i < _view.Count; i++)
                    {
                        var track = _view.GetItemAt(i) as Track;
                        if (track != null)
                        {
                            total += track.Duration;
                        }
                    }
                    _album.TotalDuration = total;
                }

                //Recount the average rating on the album
                double average = 0;
                // An empty view sets the average to 0, which prevents a division by zero.
                if (_view.Count == 0)
                {
                    _album.AverageRating = 0;
                    return;
                }
                for (int i = 0; i < _view.Count; i++)
                {
                    var track = _view.GetItemAt(i) as Track;
                    if (track != null)
                    {
                        average += track.Rating;
                    }
                }
                // Rounded to one decimal place. For example, ratings 4, 5 and 5 give 14 / 3 =
                // 4.666…, which rounds to 4.7.
                _album.AverageRating = Math.Round((average / _view.Count), 1);
            }
        }
    }
}
