/*
 * Tests of the TheTVDB grabber against a local WebServer on a free port, whose address goes into
 * THETVDB_URL without its trailing slash. THETVDB_URL and SERIES_LANGUAGE are captured in field
 * initialisers and restored in Dispose, because each test sets the language it needs. The tests
 * cover search by name, reading a whole series with its seasons, episodes and banners, reading a
 * single episode, reading updates since a given time, and writing the language list to
 * info\lang.xml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using HomeMedia_DatabaseManager.Properties;
using HomeMedia_DatabaseManager.Series_Files.Grabber;
using HomeMedia_Main;
using WebServices;
using Xunit;

namespace HomeMedia.Tests
{
    /// <summary>
    /// TheTVDB reaches the stand-in through the THETVDB_URL setting.
    /// </summary>
    public class SeriesGrabberTests : IDisposable
    {
        private readonly WebServer _server = new WebServer(TestSupport.FreePort());
        private readonly string _url = Settings.Default.THETVDB_URL;
        private readonly string _language = Settings.Default.SERIES_LANGUAGE;

        public SeriesGrabberTests()
        {
            _server.Start();
            // TrimEnd removes the slash that BaseAddress ends with; the banner URLs expected below
            // are built from BaseAddress and so keep that slash.
            Settings.Default.THETVDB_URL = _server.BaseAddress.TrimEnd('/');
        }

        public void Dispose()
        {
            Settings.Default.THETVDB_URL = _url;
            Settings.Default.SERIES_LANGUAGE = _language;
            _server.Dispose();
        }

        [Fact]
        public void SearchFindsSeriesByTitleAlsoWithAmpersand()
        {
            Settings.Default.SERIES_LANGUAGE = "en";
            // Single fails the test if the search gives no hit or several hits, so the ampersand
            // in the name has to survive the query.
            var hit = new TheTVDB().GetSeries("Bread & Butter").Single();
            Assert.Equal(new object[] { 70001, "Bread & Butter", "en", "Two sisters run a bakery in a small harbour town." },
                         new object[] { hit.SeriesId, hit.SeriesName, hit.Language, hit.Overview });
            // The dialogs find a series by id and a stored one by its name
            Assert.True(hit.Equals(new OnlineSeries(70001, "other", true)) && hit.Equals("bread & butter"));

            // The ids are sorted here, so the test does not depend on the order the search
            // returns.
            Assert.Equal(new[] { 70001, 70002 }, new TheTVDB().GetSeries("bread").Select(s => s.SeriesId).OrderBy(i => i));
            Assert.Empty(new TheTVDB().GetSeries("No Such Series"));
        }

        [Fact]
        public void SeriesZipGivesSeasonsEpisodesAndBannersWithNonAsciiTextIntact()
        {
            Settings.Default.SERIES_LANGUAGE = "de";
            var series = new TheTVDB().GetSeries(70003);

            Assert.Equal(new object[] { 70003, "Die Straßen von Köln", "de" }, new object[] { series.SeriesId, series.SeriesName, series.Language });
            Assert.Equal(new[] { "7301:1", "7302:2" }, series.Seasons.Select(s => s.SeasonId + ":" + s.Number));
            // The seasons of a second fetch are the same seasons
            Assert.Equal(2, series.Seasons.Concat(new TheTVDB().GetSeries(70003).Seasons).Distinct().Count());
            var episodes = series.Seasons.SelectMany(s => s.Episodes).ToList();
            Assert.Equal(8, episodes.Count);
            // Every episode refers back to the same series object it was read into.
            Assert.All(episodes, e => Assert.Same(series, e.Series));
            Assert.Equal("Das Geständnis – Teil 2", episodes[7].EpisodeName);
            Assert.Equal(_server.BaseAddress + "banners/episodes/70003/730204.jpg", episodes[7].BannerPath);
            // Read whole, no character cut at a block edge (the data puts one on byte 2048)
            Assert.Equal(ExpectedTexts(), episodes.Select(e => e.EpisodeName + "|" + e.Overview));

            // These are counts of posters, banners and fanart; poster thumbnails sit under the
            // _cache folder.
            Assert.Equal(new[] { 2, 2, 1 }, new[] { series.Poster.Count, series.Banner.Count, series.Fanart.Count });
            Assert.Equal(_server.BaseAddress + "banners/_cache/posters/70003-2.jpg", series.Poster_Thumbs[1]);
            Assert.Equal(_server.BaseAddress + "banners/seasons/70003-2-2.jpg", series.Seasons[1].Banner[1]);

            // An unknown id gives null, not an exception.
            Assert.Null(new TheTVDB().GetSeries(99999));
        }

        private static IEnumerable<string> ExpectedTexts()
        {
            return new Data().Xml("thetvdb/series.xml").SelectNodes("//show[@id='70003']//episode").Cast<XmlNode>()
                             .Select(e => e["title"].InnerText + "|" + e["overview"].InnerText);
        }

        [Fact]
        public void EpisodeAndTheChangesSinceATimeAreRead()
        {
            Settings.Default.SERIES_LANGUAGE = "de";
            var grabber = new TheTVDB();
            var episode = grabber.GetEpisode(730201);
            Assert.Equal(new object[] { 730201, "Späte Rückkehr", 1, 2 },
                         new object[] { episode.EpisodeId, episode.EpisodeName, episode.EpisodeNumber, episode.SeasonNumber });
            Assert.Null(grabber.GetEpisode(99999));

            List<OnlineSeries> series;
            List<OnlineEpisode> episodes;
            // Returns true and fills the changed series and episodes since the given time;
            // ServerTime is then a numeric string above the checked value.
            Assert.True(grabber.GetUpdateInformation("1450000000", out series, out episodes));
            Assert.Equal(new[] { 70001, 70003 }, series.Select(s => s.SeriesId));
            Assert.Equal(new[] { 710101, 710102, 730201 }, episodes.Select(e => e.EpisodeId));
            Assert.True(long.Parse(grabber.ServerTime) > 1500000300);

            // An empty time gives false.
            Assert.False(grabber.GetUpdateInformation("", out series, out episodes));
        }

        [Fact]
        public void FetchLanguagesWritesTheListToLangXml()
        {
            var file = Path.Combine(GlobalSettings.INFO_FOLDER, "lang.xml");
            // The file is deleted first, so the Load below can only succeed if FetchLanguages
            // wrote it.
            File.Delete(file);
            new TheTVDB().FetchLanguages();

            var doc = new XmlDocument();
            doc.Load(file);
            Assert.Equal(new[] { "en:English", "de:Deutsch", "fr:Français" },
                         doc.SelectNodes("/Languages/Language").Cast<XmlNode>().Select(l => l["abbreviation"].InnerText + ":" + l["name"].InnerText));
            // The file is removed again, so later tests start without it.
            File.Delete(file);
        }
    }
}
