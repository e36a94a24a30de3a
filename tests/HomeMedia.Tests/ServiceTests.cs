/*
 * Tests of the media services answering HTTP requests on a local ServiceHost. All services are
 * registered once in the static constructor, because ServiceHandler is shared by the whole run.
 * Each test instance writes info\paths.xml pointing both database and thumbs at a new folder. It
 * then creates the movie, series and music databases on the services' static properties and
 * connects them, and only after that starts the host. Helpers fill the databases directly, and Get
 * and GetXml send raw GET requests and parse the XML body. Dispose stops the host and deletes
 * paths.xml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using HMS.Main.External;
using HMS.Main.Service;
using HomeMedia_Main;
using HomeMedia_Main.Common_Files.DatabaseObjects;
using HomeMedia_Main.Movie_Files;
using HomeMedia_Main.Movie_Files.DatabaseObjects;
using HomeMedia_Main.Music_Files;
using HomeMedia_Main.Music_Files.DatabaseObjects;
using HomeMedia_Main.Series_Files;
using HomeMedia_Main.Series_Files.DatabaseObjects;
using RESTService;
using Xunit;
using File = System.IO.File;

namespace HomeMedia.Tests
{
    /// <summary>
    /// The media services on a host on 127.0.0.1, registered as the service window registers
    /// them, answering from databases of their own folder (info\paths.xml).
    /// </summary>
    public class ServiceTests : IDisposable
    {
        private readonly string _folder = TestSupport.NewFolder();
        private readonly string _paths = Path.Combine(GlobalSettings.INFO_FOLDER, "paths.xml");
        /// <summary>
        /// DefaultService handles the paths that no registered service takes; FreePort gives a port
        /// that is not already in use.
        /// </summary>
        private readonly ServiceHost _host = new ServiceHost(TestSupport.FreePort()) { FallbackService = new DefaultService() };

        // ServiceHandler is one registry for the whole test run: registered once.
        static ServiceTests()
        {
            ServiceHandler.RegisterService(new ComputerService());
            ServiceHandler.RegisterService(new MacService());
            ServiceHandler.RegisterService(new StartPlayerService());
            ServiceHandler.RegisterService(new FileService());
            ServiceHandler.RegisterService(new MovieService());
            ServiceHandler.RegisterService(new MusicService());
            ServiceHandler.RegisterService(new SeriesService());
            ServiceHandler.RegisterService(new XSLTService());
        }

        public ServiceTests()
        {
            Directory.CreateDirectory(GlobalSettings.INFO_FOLDER);
            // One folder serves as both database and thumbs folder; the file is written before the
            // databases below connect.
            File.WriteAllText(_paths, string.Format("<paths><database>{0}</database><thumbs>{0}</thumbs></paths>", _folder));
            // The services read their databases from these static properties, so each test
            // instance replaces them with new ones on its own folder.
            MovieService.MovieDatabase = new MovieDatabase();
            SeriesService.SeriesDatabase = new SeriesDatabase();
            MusicService.MusicDatabase = new MusicDatabase();
            MovieService.MovieDatabase.Connect();
            SeriesService.SeriesDatabase.Connect();
            MusicService.MusicDatabase.Connect();
            // The host starts last, after all three databases are connected.
            _host.Start();
        }

        public void Dispose()
        {
            _host.Stop();
            File.Delete(_paths);
        }

        private string Get(string path, string headers = "")
        {
            using (var client = new TcpClient("127.0.0.1", _host.Port))
            {
                // Extra headers such as Range go before the blank line that ends the request, so
                // each must end with its own \r\n.
                var request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: test\r\n" + headers + "\r\n");
                client.GetStream().Write(request, 0, request.Length);
                return new StreamReader(client.GetStream()).ReadToEnd();
            }
        }

        private XElement GetXml(string path)
        {
            var answer = Get(path);
            Assert.StartsWith("HTTP/1.1 200", answer);
            // The body begins after the first \r\n\r\n, which ends the headers; skipping those
            // four characters leaves the XML text.
            return XDocument.Parse(answer.Substring(answer.IndexOf("\r\n\r\n") + 4)).Root;
        }

        private Movie SaveMovie(string title, params string[] files)
        {
            var db = MovieService.MovieDatabase;
            // The Id returned by AddGenre becomes the movie's GenreId.
            var movie = new Movie { Title = title, Year = 1995, GenreId = db.AddGenre(new Genre(-1, "Crime")).Id };
            // Each path becomes a File with id -1, and every movie gets the same director and
            // actor; the Id of the returned movie is what the requests below use.
            return db.SaveMovie(movie, files.Select(f => new HomeMedia_Main.Movie_Files.DatabaseObjects.File(-1, f)).ToList(),
                new List<Person> { new Person(-1, "Mann") }, new List<Person> { new Person(-1, "Pacino") }, null, null);
        }

        [Fact]
        public void MovieListAndOneMovieWithFilesAndPersons()
        {
            SaveMovie("Ronin");
            var heat = SaveMovie("Heat", "heat1.avi", "heat2.avi");

            // Movies are listed by title, so Heat comes before Ronin although it was saved second.
            Assert.Equal(new[] { "Heat", "Ronin" }, GetXml("/movie").Elements("movie").Select(m => (string)m.Attribute("title")));
            var movie = GetXml("/movie/" + heat.Id);
            Assert.Equal("Crime", (string)movie.Attribute("genre"));
            Assert.Equal(new[] { "heat1.avi", "heat2.avi" }, movie.Elements("file").Select(f => (string)f.Attribute("path")));
            Assert.Equal("Mann", (string)movie.Element("director").Attribute("name"));
            Assert.Equal("Pacino", (string)movie.Element("actor").Attribute("name"));
            // An unknown movie id answers 404.
            Assert.StartsWith("HTTP/1.1 404", Get("/movie/999"));

            // The window connects the databases after the host has started.
            MovieService.MovieDatabase = new MovieDatabase();
            // A new MovieDatabase that was never connected makes the service answer 503; the next
            // test instance replaces it again.
            Assert.StartsWith("HTTP/1.1 503", Get("/movie"));
        }

        [Fact]
        public void SeriesWithSeasonsAndTheirEpisodes()
        {
            var db = SeriesService.SeriesDatabase;
            // Episodes 102 and then 101 are inserted with numbers 2 and 1 (id - 100), so the
            // answer below shows they come back sorted.
            foreach (var id in new[] { 102, 101 })
                db.InsertEpisode(new Episode(-1, "Episode " + id, id - 100, "") { OnlineId = id, SeasonId = 11 }, 1);
            db.InsertEpisode(new Episode(-1, "Episode 201", 1, "") { OnlineId = 201, SeasonId = 12 }, 1);
            // Seasons and the series are inserted after their episodes.
            db.InsertSeason(new Season(-1, 1) { OnlineId = 11, SeriesId = 1 });
            db.InsertSeason(new Season(-1, 2) { OnlineId = 12, SeriesId = 1 });
            db.InsertSeries(new Series(-1, "Show") { OnlineId = 1 });

            Assert.Equal("Show", (string)GetXml("/series").Element("series").Attribute("title"));
            var seasons = GetXml("/series/1").Elements("season").ToList();
            Assert.Equal(new[] { "1", "2" }, seasons.Select(s => (string)s.Attribute("number")));
            // Within season 1 the episodes come back in number order.
            Assert.Equal(new[] { "Episode 101", "Episode 102" }, seasons[0].Elements("episode").Select(e => (string)e.Attribute("title")));
            // The id attribute of an episode is its online id.
            Assert.Equal("201", (string)seasons[1].Element("episode").Attribute("id"));
        }

        /// <summary>
        /// An artist with one album whose tracks are the paths given.
        /// </summary>
        private Artist AddArtist(params string[] paths)
        {
            var db = MusicService.MusicDatabase;
            var artist = new Artist(-1, "Band");
            db.InsertArtist(artist);
            var album = new Album(-1, "First") { ArtistId = artist.Id, Year = 2001 };
            db.InsertAlbum(album);
            // Track numbers start at 1 and follow the order of the paths.
            for (int i = 0; i < paths.Length; i++)
                db.InsertTrack(new Track(-1, "Track " + (i + 1), paths[i]) { AlbumId = album.Id, Number = i + 1 });
            return artist;
        }

        [Fact]
        public void ArtistWithAlbumsAndTheirTracks()
        {
            var artist = AddArtist("a.mp3", "b.mp3");

            var listed = GetXml("/music").Element("artist");
            // The artist list gives each artist's album count as an attribute.
            Assert.Equal(new[] { "Band", "1" }, new[] { (string)listed.Attribute("name"), (string)listed.Attribute("albums") });
            var answer = GetXml("/music/" + artist.Id);
            Assert.Equal("Band", (string)answer.Attribute("name"));
            var album = answer.Element("album");
            Assert.Equal("First", (string)album.Attribute("title"));
            Assert.Equal(new[] { "Track 1", "Track 2" }, album.Elements("track").Select(t => (string)t.Attribute("title")));
        }

        [Fact]
        public void FileHonoursTheByteRange()
        {
            var path = Path.Combine(_folder, "song.mp3");
            File.WriteAllText(path, "0123456789");
            // The track is read back from the database to get its Id for the request.
            var track = MusicService.MusicDatabase.GetArtist(AddArtist(path).Id).Albums[0].Tracks[0];

            // The range 2-5 is inclusive: bytes 2, 3, 4 and 5 of the ten-byte file, which are
            // 2345.
            var answer = Get("/file/track/" + track.Id, "Range: bytes=2-5\r\n");
            Assert.StartsWith("HTTP/1.1 206", answer);
            Assert.Contains("Content-Range: bytes 2-5/10\r\n", answer);
            Assert.EndsWith("\r\n\r\n2345", answer);
            // The suffix range -3 gives the last three bytes, 789.
            Assert.EndsWith("\r\n\r\n789", Get("/file/track/" + track.Id, "Range: bytes=-3\r\n"));
            // A start of 10 is past the last byte (index 9), so the answer is 416.
            Assert.StartsWith("HTTP/1.1 416", Get("/file/track/" + track.Id, "Range: bytes=10-\r\n"));
            // Without a Range header the whole file comes back with 200.
            var whole = Get("/file/track/" + track.Id);
            Assert.StartsWith("HTTP/1.1 200", whole);
            Assert.EndsWith("\r\n\r\n0123456789", whole);
        }

        [Fact]
        public void FileRangePastTwoGibibytesGivesTheAskedBytes()
        {
            var path = Path.Combine(_folder, "large.mkv");
            using (var stream = new FileStream(path, FileMode.Create))
            {
                // SetLength grows the file to 3 << 30 = 3221225472 bytes, and abcd is written at 5
                // << 29 = 2684354560, past the int range.
                stream.SetLength(3L << 30);
                stream.Position = 5L << 29;
                stream.Write(Encoding.ASCII.GetBytes("abcd"), 0, 4);
            }
            var track = MusicService.MusicDatabase.GetArtist(AddArtist(path).Id).Albums[0].Tracks[0];

            // Starting at 2684354561 skips the a, so bytes 2684354561 to 2684354563 are bcd; both
            // offsets are above int.MaxValue, 2147483647.
            var answer = Get("/file/track/" + track.Id, "Range: bytes=2684354561-2684354563\r\n");
            // The file is deleted right after the request, so a failing assert does not leave the
            // 3 GiB file behind.
            File.Delete(path);
            Assert.StartsWith("HTTP/1.1 206", answer);
            Assert.Contains("Content-Range: bytes 2684354561-2684354563/3221225472\r\n", answer);
            Assert.EndsWith("\r\n\r\nbcd", answer);
        }

        [Fact]
        public void WebMovieIsTheShippedTemplatesPage()
        {
            var heat = SaveMovie("Heat");
            // ENABLE_WEB_INTERFACE and TEMPLATE are global settings, so the original values are
            // saved here and restored in finally.
            var enabled = HomeMediaSettings.ENABLE_WEB_INTERFACE;
            var template = HomeMediaSettings.TEMPLATE;
            try
            {
                HomeMediaSettings.ENABLE_WEB_INTERFACE = true;
                // The default template renders the movie list as HTML, with a link from each title
                // to its /file/movie path.
                HomeMediaSettings.TEMPLATE = "default";
                var answer = Get("/web/movie");
                Assert.StartsWith("HTTP/1.1 200", answer);
                Assert.Contains("Content-Type: text/html", answer);
                Assert.Contains("<a href=\"/file/movie/" + heat.Id + "\">Heat</a>", answer);

                HomeMediaSettings.ENABLE_WEB_INTERFACE = false;
                // With the web interface turned off, /web paths answer 404.
                Assert.StartsWith("HTTP/1.1 404", Get("/web/movie"));
            }
            finally
            {
                HomeMediaSettings.ENABLE_WEB_INTERFACE = enabled;
                HomeMediaSettings.TEMPLATE = template;
            }
        }
    }
}
