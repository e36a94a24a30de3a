using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using HomeMedia_Main.Movie_Files.DatabaseObjects;

namespace HomeMedia_Watcher.Converter
{
    /// <summary>
    /// Multi-value converter that turns the bound movie list into its default ListCollectionView,
    /// filtered and sorted. Values: [0] movie list, [1] watched ("null", "true" or "false"),
    /// [2] genre id, [3] language id (-1 means all), [4] type ("all", "ld", "sd" or "hd"),
    /// [5] sort property name, [6] search text, [7] flag forcing an immediate filter.
    /// </summary>
    class MovieFilterConverter : IMultiValueConverter
    {
        private ListCollectionView _view;
        private System.Timers.Timer _timer;
        private DateTime _lastActionTime;
        private string _searchTerm = string.Empty;
        private bool? _watched;
        private int _genreId = -1;
        private int _langId = -1;
        private string _type = "all";

        public MovieFilterConverter()
        {
            // Polls every 200 ms and filters once more than 0.5 s have passed since the last
            // search change, as the series and music filters do.
            _timer = new System.Timers.Timer(200);
            _timer.Elapsed += (sender, e) =>
            {
                if ((DateTime.Now - _lastActionTime).TotalSeconds > 0.5)
                {
                    _timer.Stop();
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Filter(true);
                    }));
                }
            };
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length == 0)
            {
                return null;
            }
            if (values.Length < 8)
            {
                return values[0];
            }

            try
            {
                var movies = values[0] as IEnumerable<Movie>;
                if (movies == null)
                {
                    return values[0];
                }

                _view = CollectionViewSource.GetDefaultView(movies) as ListCollectionView;
                if (_view == null)
                {
                    return movies;
                }

                Sort(values[5] as string);

                bool watched;
                bool? newWatched = values[1] != null && bool.TryParse(values[1].ToString(), out watched) ? watched : (bool?)null;
                int newGenreId = ToId(values[2]);
                int newLangId = ToId(values[3]);
                string newType = (values[4] as string) ?? "all";
                bool changed = newWatched != _watched || newGenreId != _genreId || newLangId != _langId || newType != _type;
                _watched = newWatched;
                _genreId = newGenreId;
                _langId = newLangId;
                _type = newType;

                bool everything;
                if (values[7] == null || !bool.TryParse(values[7].ToString(), out everything))
                {
                    everything = false;
                }

                string search = (values[6] as string) ?? string.Empty;
                if (everything)
                {
                    _searchTerm = search;
                    _timer.Stop();
                    Filter(true);
                }
                else if (!search.Equals(_searchTerm))
                {
                    _searchTerm = search;
                    if (!_timer.Enabled)
                    {
                        _timer.Start();
                    }
                    _lastActionTime = DateTime.Now;
                }
                else if (changed)
                {
                    // While a search waits for typing to pause, only the other filters apply now.
                    Filter(!_timer.Enabled);
                }

                return _view;
            }
            catch (Exception ex)
            {
                HomeMedia_Main.logging.ErrorLogger.Log("MovieFilterConverter.Convert(v); An error occurred", ex);
            }

            return values[0];
        }

        /// <summary>
        /// Sorts by the property; Year, Rating and UpdatedOn highest first, ties by Title.
        /// </summary>
        private void Sort(string sort)
        {
            if (string.IsNullOrEmpty(sort) ||
                (_view.SortDescriptions.Count > 0 && _view.SortDescriptions[0].PropertyName.Equals(sort)))
            {
                return;
            }

            _view.SortDescriptions.Clear();
            var direction = sort == "Year" || sort == "Rating" || sort == "UpdatedOn" ? ListSortDirection.Descending : ListSortDirection.Ascending;
            _view.SortDescriptions.Add(new SortDescription(sort, direction));
            if (sort != "Title")
            {
                _view.SortDescriptions.Add(new SortDescription("Title", ListSortDirection.Ascending));
            }
        }

        /// <summary>
        /// everything false leaves the search term out.
        /// </summary>
        private void Filter(bool everything)
        {
            _view.Filter = (o) =>
            {
                var m = (Movie)o;
                return (!_watched.HasValue || m.Watched == _watched.Value)
                    && (_genreId == -1 || m.GenreId == _genreId)
                    && (_langId == -1 || m.LangId == _langId)
                    && (_type == "all" || string.Equals(m.Type, _type, StringComparison.OrdinalIgnoreCase))
                    && (!everything || string.IsNullOrEmpty(_searchTerm) || Contains(m.Title, _searchTerm) || Contains(m.Plot, _searchTerm));
            };
        }

        /// <summary>
        /// The id of a genre or language box, -1 (all) when nothing is chosen.
        /// </summary>
        private static int ToId(object value)
        {
            int id;
            return value != null && int.TryParse(value.ToString(), out id) ? id : -1;
        }

        private static bool Contains(string source, string toCheck)
        {
            return source != null && source.IndexOf(toCheck, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
