using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using HomeMedia_Main.Common_Files;
using HomeMedia_Main.logging;
using HomeMedia_Main.Series_Files.DatabaseObjects;

namespace HomeMedia_Main.Series_Files
{
    /// <summary>
    /// The series, their seasons and the seasons' episodes, kept in series.xml in the database
    /// folder as one row per series, season and episode. Every id taken or given is the online
    /// (TheTVDB) id. The members return new objects: a change counts only once it is saved.
    /// A season is watched when all its episodes are, a series when all its seasons are; a
    /// change to an episode or a season sets its parents so.
    /// </summary>
    public class SeriesDatabase : XmlDatabase
    {
        private XElement _root;

        public SeriesDatabase() : base("series.xml")
        {
        }

        #region Reading

        /// <summary>
        /// Adds every series, with its seasons and their episodes, to the (bound) collection,
        /// through the WPF dispatcher when one runs.
        /// </summary>
        public void GetSeriesFilling(ObservableCollection<Series> target)
        {
            // Filled outside the lock: the UI thread may wait for it while the dispatcher adds.
            Fill(target, GetSeries(false));
        }

        /// <summary>
        /// Every series by Title; seriesOnly leaves their Seasons empty.
        /// </summary>
        public List<Series> GetSeries(bool seriesOnly)
        {
            lock (Sync)
            {
                EnsureCurrent();
                return ReadSeries(_root.Elements("series"), !seriesOnly).OrderBy(s => s).ToList();
            }
        }

        /// <summary>
        /// The series with its seasons and episodes, or null.
        /// </summary>
        public Series GetSeries(int seriesId)
        {
            lock (Sync)
            {
                EnsureCurrent();
                return ReadSeries(Rows("series", "onlineId", seriesId), true).FirstOrDefault();
            }
        }

        public Series GetSeriesOfSeason(int seasonId)
        {
            lock (Sync)
            {
                EnsureCurrent();
                var season = Find("season", seasonId);
                return season == null ? null : GetSeries((int)season.Attribute("seriesId"));
            }
        }

        public Episode GetEpisode(int episodeId)
        {
            lock (Sync)
            {
                EnsureCurrent();
                var row = Find("episode", episodeId);
                return row == null ? null : ReadEpisode(row);
            }
        }

        /// <summary>
        /// The path of every episode that has one.
        /// </summary>
        public List<FileModeEpisodePath> GetAllEpisodeFiles()
        {
            lock (Sync)
            {
                EnsureCurrent();
                return _root.Elements("episode").Select(e => (string)e.Attribute("path"))
                            .Where(p => !string.IsNullOrEmpty(p)).Select(p => new FileModeEpisodePath(p)).ToList();
            }
        }

        public bool IsEpisodeInDB(int episodeId)
        {
            lock (Sync)
            {
                EnsureCurrent();
                return Find("episode", episodeId) != null;
            }
        }

        public bool IsEpisodeInDB(string path)
        {
            lock (Sync)
            {
                EnsureCurrent();
                return FindPath(path) != null;
            }
        }

        public bool IsSeasonInDatabase(int seasonId)
        {
            lock (Sync)
            {
                EnsureCurrent();
                return Find("season", seasonId) != null;
            }
        }

        public bool IsSeriesInDatabase(int seriesId)
        {
            lock (Sync)
            {
                EnsureCurrent();
                return Find("series", seriesId) != null;
            }
        }

        /// <summary>
        /// The online server time of the last update, null when none was saved.
        /// </summary>
        public string GetPreviousTime()
        {
            lock (Sync)
            {
                EnsureCurrent();
                return (string)_root.Attribute("previousTime");
            }
        }

        #endregion

        #region Writing

        public void SetPreviousTime(string time)
        {
            lock (Sync)
            {
                EnsureCurrent();
                _root.SetAttributeValue("previousTime", time);
                Save();
            }
        }

        /// <summary>
        /// An episode whose season and series are not stored yet is kept; they are inserted next.
        /// </summary>
        public void InsertEpisode(Episode episode, int seriesId)
        {
            episode.BannerPath = StoreImage(episode.BannerPath, "episode");
            lock (Sync)
            {
                EnsureCurrent();
                episode.Id = NextId(_root.Elements("episode").Select(e => (int)e.Attribute("id")));
                var row = new XElement("episode", new XAttribute("id", episode.Id), new XAttribute("onlineId", episode.OnlineId),
                                       new XAttribute("seasonId", episode.SeasonId), new XAttribute("seriesId", seriesId));
                _root.Add(Store(row, episode));
                Recount(episode.SeasonId, seriesId);
                Save();
            }
        }

        public void InsertSeason(Season season)
        {
            season.PosterPath = StoreImage(season.PosterPath, "season");
            lock (Sync)
            {
                EnsureCurrent();
                season.Id = NextId(_root.Elements("season").Select(s => (int)s.Attribute("id")));
                var row = new XElement("season", new XAttribute("id", season.Id), new XAttribute("onlineId", season.OnlineId),
                                       new XAttribute("seriesId", season.SeriesId));
                _root.Add(Store(row, season));
                Recount(season.OnlineId, season.SeriesId);
                Save();
            }
        }

        public void InsertSeries(Series series)
        {
            series.BannerPath = StoreImage(series.BannerPath, "banner");
            series.PosterPath = StoreImage(series.PosterPath, "poster");
            series.BackdropPath = StoreImage(series.BackdropPath, "backdrop");
            lock (Sync)
            {
                EnsureCurrent();
                series.Id = NextId(_root.Elements("series").Select(s => (int)s.Attribute("id")));
                var row = new XElement("series", new XAttribute("id", series.Id), new XAttribute("onlineId", series.OnlineId));
                _root.Add(Store(row, series));
                Recount(-1, series.OnlineId);
                Save();
            }
        }

        /// <summary>
        /// Stores title, plot, the watched flag (a changed flag is set on the seasons and episodes
        /// too) and the images (a URL or a file is copied into the thumbs folder; null keeps the
        /// current one) and sets them on the series. Returns the series, or null when it is not stored.
        /// </summary>
        public Series SaveSeries(Series series, bool watched, string banner, string poster, string backdrop)
        {
            // Downloads run before the lock
            banner = StoreImage(banner, "banner");
            poster = StoreImage(poster, "poster");
            backdrop = StoreImage(backdrop, "backdrop");
            lock (Sync)
            {
                EnsureCurrent();
                var row = Find("series", series.OnlineId);
                if (row == null)
                    return null;
                if ((bool)row.Attribute("watched") != watched)
                {
                    foreach (var child in Rows("season", "seriesId", series.OnlineId).Concat(Rows("episode", "seriesId", series.OnlineId)).ToList())
                        child.SetAttributeValue("watched", watched);
                }
                series.Watched = watched;
                series.BannerPath = banner ?? (string)row.Attribute("banner");
                series.PosterPath = poster ?? (string)row.Attribute("poster");
                series.BackdropPath = backdrop ?? (string)row.Attribute("backdrop");
                Store(row, series);
                Save();
                return series;
            }
        }

        /// <summary>
        /// Stores the number, the watched flag (a changed flag is set on the episodes too) and the
        /// poster as SaveSeries does.
        /// </summary>
        public void SaveSeason(Season season, bool watched, string poster)
        {
            poster = StoreImage(poster, "season");
            lock (Sync)
            {
                EnsureCurrent();
                var row = Find("season", season.OnlineId);
                if (row == null)
                    return;
                if ((bool)row.Attribute("watched") != watched)
                {
                    foreach (var episode in Rows("episode", "seasonId", season.OnlineId).ToList())
                        episode.SetAttributeValue("watched", watched);
                }
                season.Watched = watched;
                season.PosterPath = poster ?? (string)row.Attribute("poster");
                Store(row, season);
                Recount(-1, (int)row.Attribute("seriesId"));
                Save();
            }
        }

        /// <summary>
        /// Stores number, title, plot, path, the watched flag and the banner as SaveSeries does.
        /// </summary>
        public void SaveEpisode(Episode episode, bool watched, string banner)
        {
            banner = StoreImage(banner, "episode");
            lock (Sync)
            {
                EnsureCurrent();
                var row = Find("episode", episode.OnlineId);
                if (row == null)
                    return;
                episode.Watched = watched;
                episode.BannerPath = banner ?? (string)row.Attribute("banner");
                Store(row, episode);
                Recount((int)row.Attribute("seasonId"), (int)row.Attribute("seriesId"));
                Save();
            }
        }

        public void MarkSeriesWatched(int seriesId, bool watched, bool includeChildren)
        {
            lock (Sync)
            {
                EnsureCurrent();
                var rows = Rows("series", "onlineId", seriesId);
                if (includeChildren)
                    rows = rows.Concat(Rows("season", "seriesId", seriesId)).Concat(Rows("episode", "seriesId", seriesId));
                foreach (var row in rows.ToList())
                    row.SetAttributeValue("watched", watched);
                Save();
            }
        }

        public void MarkSeasonWatched(int seasonId, bool watched, bool includeChildren)
        {
            lock (Sync)
            {
                EnsureCurrent();
                var season = Find("season", seasonId);
                if (season == null)
                    return;
                season.SetAttributeValue("watched", watched);
                if (includeChildren)
                {
                    foreach (var episode in Rows("episode", "seasonId", seasonId))
                        episode.SetAttributeValue("watched", watched);
                }
                Recount(-1, (int)season.Attribute("seriesId"));
                Save();
            }
        }

        public void MarkEpisodeWatched(int episodeId, bool watched)
        {
            lock (Sync)
            {
                EnsureCurrent();
                var row = Find("episode", episodeId);
                if (row == null)
                    return;
                row.SetAttributeValue("watched", watched);
                Recount((int)row.Attribute("seasonId"), (int)row.Attribute("seriesId"));
                Save();
            }
        }

        /// <summary>
        /// Drops the series; includeChildren drops its seasons and episodes too.
        /// </summary>
        public void DeleteSeries(int seriesId, bool includeChildren)
        {
            lock (Sync)
            {
                EnsureCurrent();
                var rows = Rows("series", "onlineId", seriesId);
                if (includeChildren)
                    rows = rows.Concat(Rows("season", "seriesId", seriesId)).Concat(Rows("episode", "seriesId", seriesId));
                rows.Remove();
                Save();
            }
        }

        /// <summary>
        /// Drops the season (includeChildren: with its episodes), and its series when no season
        /// is left.
        /// </summary>
        public void DeleteSeason(int seasonId, bool includeChildren)
        {
            lock (Sync)
            {
                EnsureCurrent();
                var season = Find("season", seasonId);
                if (season == null)
                    return;
                season.Remove();
                if (includeChildren)
                    Rows("episode", "seasonId", seasonId).Remove();
                DropEmpty(-1, (int)season.Attribute("seriesId"));
                Save();
            }
        }

        public void DeleteEpisode(int episodeId)
        {
            lock (Sync)
            {
                EnsureCurrent();
                int seriesId;
                DropEpisode(Find("episode", episodeId), out seriesId);
            }
        }

        /// <summary>
        /// Drops the episode of that path, and its season and series when they are left empty.
        /// Returns the episode (null when there is none) and the id of its series (-1).
        /// </summary>
        public Episode DeleteEpisode(string path, out int seriesId)
        {
            lock (Sync)
            {
                EnsureCurrent();
                return DropEpisode(FindPath(path), out seriesId);
            }
        }

        private Episode DropEpisode(XElement row, out int seriesId)
        {
            seriesId = -1;
            if (row == null)
                return null;
            var episode = ReadEpisode(row);
            seriesId = (int)row.Attribute("seriesId");
            row.Remove();
            DropEmpty(episode.SeasonId, seriesId);
            Save();
            return episode;
        }

        #endregion

        #region Rows

        private IEnumerable<XElement> Rows(string kind, string attribute, int id)
        {
            return _root.Elements(kind).Where(r => (int)r.Attribute(attribute) == id);
        }

        private XElement Find(string kind, int onlineId)
        {
            return Rows(kind, "onlineId", onlineId).FirstOrDefault();
        }

        private XElement FindPath(string path)
        {
            return _root.Elements("episode").FirstOrDefault(e => string.Equals((string)e.Attribute("path"), path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Sets the watched flag of the season from its episodes, then that of the series from its
        /// seasons (a row without children keeps its flag).
        /// </summary>
        private void Recount(int seasonId, int seriesId)
        {
            var season = Find("season", seasonId);
            var episodes = Rows("episode", "seasonId", seasonId).ToList();
            if (season != null && episodes.Count > 0)
                season.SetAttributeValue("watched", episodes.All(e => (bool)e.Attribute("watched")));

            var series = Find("series", seriesId);
            var seasons = Rows("season", "seriesId", seriesId).ToList();
            if (series != null && seasons.Count > 0)
                series.SetAttributeValue("watched", seasons.All(s => (bool)s.Attribute("watched")));
        }

        /// <summary>
        /// Drops the season when it has no episode and the series when it has no season, else
        /// counts their watched flags again.
        /// </summary>
        private void DropEmpty(int seasonId, int seriesId)
        {
            if (!Rows("episode", "seasonId", seasonId).Any())
                Rows("season", "onlineId", seasonId).Remove();
            if (!Rows("season", "seriesId", seriesId).Any())
                Rows("series", "onlineId", seriesId).Remove();
            Recount(seasonId, seriesId);
        }

        #endregion

        #region Storage

        protected override void Read(XElement root)
        {
            _root = root ?? new XElement("seriesdatabase");
        }

        protected override XElement Write()
        {
            return _root;
        }

        /// <summary>
        /// The series of the rows; withSeasons adds their seasons with episodes, by Number.
        /// </summary>
        private List<Series> ReadSeries(IEnumerable<XElement> rows, bool withSeasons)
        {
            var seasons = _root.Elements("season").ToLookup(s => (int)s.Attribute("seriesId"));
            var episodes = _root.Elements("episode").ToLookup(e => (int)e.Attribute("seasonId"));
            var list = new List<Series>();
            foreach (var row in rows)
            {
                var series = new Series((int)row.Attribute("id"), (string)row.Attribute("title") ?? string.Empty)
                {
                    OnlineId = (int)row.Attribute("onlineId"),
                    Plot = (string)row.Attribute("plot") ?? string.Empty,
                    Watched = (bool)row.Attribute("watched"),
                    BannerPath = (string)row.Attribute("banner"),
                    PosterPath = (string)row.Attribute("poster"),
                    BackdropPath = (string)row.Attribute("backdrop")
                };
                if (withSeasons)
                {
                    foreach (var s in seasons[series.OnlineId].Select(s => ReadSeason(s, episodes)).OrderBy(s => s))
                        series.Seasons.Add(s);
                }
                list.Add(series);
            }
            return list;
        }

        private static Season ReadSeason(XElement row, ILookup<int, XElement> episodes)
        {
            var season = new Season((int)row.Attribute("id"), (int)row.Attribute("number"))
            {
                OnlineId = (int)row.Attribute("onlineId"),
                SeriesId = (int)row.Attribute("seriesId"),
                Watched = (bool)row.Attribute("watched"),
                PosterPath = (string)row.Attribute("poster")
            };
            foreach (var episode in episodes[season.OnlineId].Select(ReadEpisode).OrderBy(e => e.Number))
                season.Episodes.Add(episode);
            return season;
        }

        private static Episode ReadEpisode(XElement row)
        {
            return new Episode((int)row.Attribute("id"), (string)row.Attribute("title") ?? string.Empty, (int)row.Attribute("number"), (string)row.Attribute("path"))
            {
                OnlineId = (int)row.Attribute("onlineId"),
                SeasonId = (int)row.Attribute("seasonId"),
                Plot = (string)row.Attribute("plot") ?? string.Empty,
                Watched = (bool)row.Attribute("watched"),
                BannerPath = (string)row.Attribute("banner")
            };
        }

        // A null value drops the attribute, and reads back as null.
        private static XElement Store(XElement row, Series series)
        {
            row.SetAttributeValue("title", series.Title);
            row.SetAttributeValue("plot", series.Plot);
            row.SetAttributeValue("watched", series.Watched);
            row.SetAttributeValue("banner", series.BannerPath);
            row.SetAttributeValue("poster", series.PosterPath);
            row.SetAttributeValue("backdrop", series.BackdropPath);
            return row;
        }

        private static XElement Store(XElement row, Season season)
        {
            row.SetAttributeValue("number", season.Number);
            row.SetAttributeValue("watched", season.Watched);
            row.SetAttributeValue("poster", season.PosterPath);
            return row;
        }

        private static XElement Store(XElement row, Episode episode)
        {
            row.SetAttributeValue("number", episode.Number);
            row.SetAttributeValue("title", episode.Title);
            row.SetAttributeValue("plot", episode.Plot);
            row.SetAttributeValue("path", episode.Path);
            row.SetAttributeValue("watched", episode.Watched);
            row.SetAttributeValue("banner", episode.BannerPath);
            return row;
        }

        #endregion
    }
}
