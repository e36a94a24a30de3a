/*
 * Tests of SeriesDatabase, each run against its own database and thumbs folder inside a new folder
 * from TestSupport.NewFolder. The constructor writes info\paths.xml naming those folders and only
 * then calls Connect. Dispose deletes paths.xml but leaves the folder. The Insert helper adds rows
 * in the order episodes, season, series. Several tests disconnect and reconnect so that their
 * checks read stored rows. The last test parses episode file names with the user pattern and
 * built-in pattern settings, and restores both settings in finally.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using HomeMedia_Main;
using HomeMedia_Main.Series_Files;
using HomeMedia_Main.Series_Files.DatabaseObjects;
using Xunit;

namespace HomeMedia.Tests
{
    /// <summary>
    /// Each test gets its own database and thumbs folder through info\paths.xml. The rows are
    /// inserted as the series scan does: episodes first, then the season, then the series.
    /// </summary>
    public class SeriesDatabaseTests : IDisposable
    {
        private readonly string _folder = TestSupport.NewFolder();
        private readonly string _paths = Path.Combine(GlobalSettings.INFO_FOLDER, "paths.xml");
        private readonly SeriesDatabase _db = new SeriesDatabase();

        public SeriesDatabaseTests()
        {
            Directory.CreateDirectory(GlobalSettings.INFO_FOLDER);
            // Written before the Connect call below, which must use this test's own folders.
            File.WriteAllText(_paths, string.Format("<paths><database>{0}</database><thumbs>{1}</thumbs></paths>",
                Path.Combine(_folder, "db"), Path.Combine(_folder, "thumbs")));
            _db.Connect();
        }

        public void Dispose()
        {
            File.Delete(_paths);
        }

        /// <summary>
        /// Episode numbers are the id modulo 100 and season numbers the season id modulo 10, so
        /// episode 7002 is number 2 and season 702 is number 2. The same poster file is rewritten
        /// for every season. The series row is inserted only when its id is not yet present, so a
        /// second Insert for series 70 adds another season to the same series.
        /// </summary>
        private void Insert(int seriesId, int seasonId, params int[] episodeIds)
        {
            foreach (var id in episodeIds)
                _db.InsertEpisode(new Episode(-1, "E" + id, id % 100, Path.Combine(_folder, id + ".avi")) { OnlineId = id, SeasonId = seasonId }, seriesId);
            var poster = Path.Combine(_folder, "poster.jpg");
            File.WriteAllText(poster, "jpg");
            _db.InsertSeason(new Season(-1, seasonId % 10) { OnlineId = seasonId, SeriesId = seriesId, PosterPath = poster });
            if (!_db.IsSeriesInDatabase(seriesId))
                _db.InsertSeries(new Series(-1, "Show " + seriesId) { OnlineId = seriesId, Plot = "line 1\nline 2" });
        }

        [Fact]
        public void InsertedSeriesReadsBackWholeAfterReconnect()
        {
            // Episode 7002 is inserted before 7001 and season 702 before 701, so the checks below
            // show that reading back sorts them.
            Insert(70, 702, 7002, 7001);
            Insert(70, 701, 7003);
            Insert(60, 601, 6001);
            // After reconnecting, the checks below read what the database holds.
            _db.Disconnect();
            _db.Connect();

            var all = new ObservableCollection<Series>();
            _db.GetSeriesFilling(all);
            // Series come back ordered by title, so Show 60 comes first although it was inserted
            // last, and all[1] is series 70.
            Assert.Equal(new[] { "Show 60", "Show 70" }, all.Select(s => s.Title));
            var series = all[1];
            Assert.Equal("line 1\nline 2", series.Plot);
            Assert.Equal(new[] { 701, 702 }, series.Seasons.Select(s => s.OnlineId));
            var season = series.Seasons[1];
            Assert.Equal(new[] { 1, 2 }, season.Episodes.Select(e => e.Number));
            Assert.All(season.Episodes, e => Assert.Equal(702, e.SeasonId));
            Assert.Equal(Path.Combine(_folder, "7001.avi"), season.Episodes[0].Path);
            // The stored poster path lies under the thumbs folder, not at the original poster.jpg,
            // and the file there has the same content, so the poster was copied on insert.
            Assert.StartsWith(Path.Combine(_folder, "thumbs"), season.PosterPath);
            Assert.Equal("jpg", File.ReadAllText(season.PosterPath));

            Assert.Equal(70, _db.GetSeriesOfSeason(701).OnlineId);
            // GetSeries(true) gives series with empty Seasons lists here, and GetSeries(99) gives
            // null for an id that is not stored.
            Assert.Empty(_db.GetSeries(true)[0].Seasons);
            Assert.Null(_db.GetSeries(99));
        }

        [Fact]
        public void DeletingEmptiesParentsAndDeletingASeasonCascades()
        {
            Insert(70, 701, 7001, 7002);
            Insert(70, 702, 7003);

            int seriesId;
            // The path is passed upper-cased and the episode is still found, so matching by path
            // ignores letter case.
            var deleted = _db.DeleteEpisode(Path.Combine(_folder, "7003.avi").ToUpperInvariant(), out seriesId);
            Assert.Equal(7003, deleted.OnlineId);
            Assert.Equal(702, deleted.SeasonId);
            Assert.Equal(70, seriesId);
            // 7003 was the only episode of season 702, so deleting it also removed that season.
            Assert.False(_db.IsSeasonInDatabase(702));
            Assert.Null(_db.DeleteEpisode("missing.avi", out seriesId));
            // A path that is not stored gives null and sets seriesId to -1.
            Assert.Equal(-1, seriesId);

            // Deleting season 701 with true removes its episodes. The series then has no seasons
            // left, so it goes too, and no episode files remain.
            _db.DeleteSeason(701, true);
            Assert.False(_db.IsEpisodeInDB(7001));
            Assert.False(_db.IsSeriesInDatabase(70));
            Assert.Empty(_db.GetAllEpisodeFiles());
        }

        [Fact]
        public void WatchedFlagsCascadeDownAndAreCountedUp()
        {
            Insert(70, 701, 7001, 7002);
            Insert(70, 702, 7003);

            // Marking the series watched with both flags true sets every episode in every season.
            _db.MarkSeriesWatched(70, true, true);
            Assert.All(_db.GetSeries(70).Seasons.SelectMany(s => s.Episodes), e => Assert.True(e.Watched));

            // Unwatching one episode clears the watched flag of its season and of the series,
            // while season 702 stays watched: the parent flags follow their children.
            _db.MarkEpisodeWatched(7001, false);
            var series = _db.GetSeries(70);
            Assert.False(series.Watched);
            Assert.Equal(new[] { false, true }, series.Seasons.Select(s => s.Watched));

            var episode = _db.GetEpisode(7001);
            // Saving the episode as watched makes series 70 watched again, because all its
            // episodes are watched once more.
            _db.SaveEpisode(episode, true, null);
            Assert.True(_db.GetSeries(70).Watched);

            // An unwatched episode added to season 702 makes the series unwatched again.
            _db.InsertEpisode(new Episode(-1, "new", 3, "n.avi") { OnlineId = 7004, SeasonId = 702 }, 70);
            Assert.False(_db.GetSeriesOfSeason(702).Watched);
        }

        [Fact]
        public void SavedWatchedFlagIsSetOnTheChildren()
        {
            Insert(80, 801, 8001, 8002);
            Insert(80, 802, 8003);

            // SaveSeason with true marks the season's episodes watched; the reconnect that follows
            // shows this was stored.
            _db.SaveSeason(_db.GetSeries(80).Seasons[0], true, null);
            _db.Disconnect();
            _db.Connect();
            var seasons = _db.GetSeries(80).Seasons;
            Assert.Equal(new[] { true, true }, seasons[0].Episodes.Select(e => e.Watched));
            Assert.Equal(new[] { true, false }, seasons.Select(s => s.Watched));

            _db.SaveSeason(seasons[1], true, null);
            Assert.True(_db.GetSeries(80).Watched);
            // SaveSeries with false clears the flag on the series, on every season and on every
            // episode.
            _db.SaveSeries(_db.GetSeries(80), false, null, null, null);
            _db.Disconnect();
            _db.Connect();
            var series = _db.GetSeries(80);
            Assert.False(series.Watched);
            Assert.All(series.Seasons, s => Assert.False(s.Watched));
            Assert.All(series.Seasons.SelectMany(s => s.Episodes), e => Assert.False(e.Watched));
        }

        [Fact]
        public void PreviousTimeRoundTripsAndEpisodesAreFoundByIdAndPath()
        {
            // A new database has no previous time, so this is null; once set, the value comes back
            // as the same string.
            Assert.Null(_db.GetPreviousTime());
            _db.SetPreviousTime("1300000000");
            Insert(70, 701, 7001);
            _db.Disconnect();
            _db.Connect();

            Assert.Equal("1300000000", _db.GetPreviousTime());
            Assert.True(_db.IsEpisodeInDB(7001));
            Assert.False(_db.IsEpisodeInDB(7002));
            // IsEpisodeInDB is overloaded: an int looks up an online id and a string looks up a
            // file path.
            Assert.True(_db.IsEpisodeInDB(Path.Combine(_folder, "7001.avi")));
            Assert.False(_db.IsEpisodeInDB(Path.Combine(_folder, "7002.avi")));
        }

        [Fact]
        public void EpisodeNamesAreParsedWithTheUserPatternsThenTheBuiltInOnes()
        {
            var settings = HomeMedia_Main.Properties.Settings.Default;
            var patterns = settings.EPISODE_REGEX;
            var builtIn = settings.BUILT_IN_REGEX;
            try
            {
                // The user pattern uses the <season>, <episode>, <series> and <extension>
                // placeholders; with BUILT_IN_REGEX true, the built-in patterns are tried after
                // it.
                settings.EPISODE_REGEX = new StringCollection { "<season>x<episode> <series>.<extension>" };
                settings.BUILT_IN_REGEX = true;

                // The user pattern does not fit this name, so a built-in pattern parses it; dots
                // and underscores in the titles become spaces.
                var path = new FileModeEpisodePath(Path.Combine(_folder, "Show.Name.S02E05.The_Title.avi"));
                path.Parse();
                Assert.False(path.HasParseFailed);
                Assert.Equal(new object[] { "Show Name", 2, 5, "The Title" },
                    new object[] { path.ParsedSeriesTitle, path.ParsedSeason, path.ParsedEpisode, path.ParsedEpisodeTitle });

                path = new FileModeEpisodePath("show_name.s02e05.mkv");
                path.Parse();
                // Lower case is kept, and a missing episode title gives an empty string.
                Assert.Equal(new object[] { "show name", 5, "" }, new object[] { path.ParsedSeriesTitle, path.ParsedEpisode, path.ParsedEpisodeTitle });

                // This name fits the user pattern, which gives season 1, episode 5 and series
                // Other Show.
                path = new FileModeEpisodePath("1x05 Other Show.avi");
                path.Parse();
                Assert.Equal(new object[] { "Other Show", 1, 5 }, new object[] { path.ParsedSeriesTitle, path.ParsedSeason, path.ParsedEpisode });

                // With only the user pattern left, an SxxEyy name fails to parse and
                // HasParseFailed is set instead of an exception being thrown.
                settings.BUILT_IN_REGEX = false;
                path = new FileModeEpisodePath("Show.Name.S02E05.avi");
                path.Parse();
                Assert.True(path.HasParseFailed);
            }
            finally
            {
                // Settings.Default is shared by the whole test run, so the original values are
                // restored even when an assert fails.
                settings.EPISODE_REGEX = patterns;
                settings.BUILT_IN_REGEX = builtIn;
            }
        }
    }
}
