/*
 * Follows a grabbed movie's image addresses into the movie database. The grabber finds a movie on
 * the local WebServer, and SaveMovie fetches its cover and backdrop into the thumbs folder. The
 * constructor points TMDB_URL at that server and writes info\paths.xml so the database and thumbs
 * land in a fresh folder. Dispose deletes the file and restores the setting. The test also checks
 * that the server answers 404 for an image it does not name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using HomeMedia_DatabaseManager.Movie_Files.Grabber;
using HomeMedia_DatabaseManager.Properties;
using HomeMedia_Main;
using HomeMedia_Main.Common_Files.DatabaseObjects;
using HomeMedia_Main.Movie_Files;
using HomeMedia_Main.Movie_Files.DatabaseObjects;
using WebServices;
using Xunit;
using File = HomeMedia_Main.Movie_Files.DatabaseObjects.File;

namespace HomeMedia.Tests
{
    /// <summary>
    /// The image addresses the grabbers return from the stand-in are stored as the scan stores them.
    /// </summary>
    public class ImageServingTests : IDisposable
    {
        private readonly WebServer _server = new WebServer(TestSupport.FreePort());
        private readonly string _url = Settings.Default.TMDB_URL;
        private readonly string _folder = TestSupport.NewFolder();
        /// <summary>
        /// This one paths.xml in the shared info folder steers where MovieDatabase keeps its
        /// database and thumbs.
        /// </summary>
        private readonly string _paths = Path.Combine(GlobalSettings.INFO_FOLDER, "paths.xml");

        public ImageServingTests()
        {
            _server.Start();
            Settings.Default.TMDB_URL = _server.BaseAddress + "3/";
            Directory.CreateDirectory(GlobalSettings.INFO_FOLDER);
            System.IO.File.WriteAllText(_paths, string.Format("<paths><database>{0}</database><thumbs>{1}</thumbs></paths>",
                Path.Combine(_folder, "db"), Path.Combine(_folder, "thumbs")));
        }

        public void Dispose()
        {
            System.IO.File.Delete(_paths);
            Settings.Default.TMDB_URL = _url;
            _server.Dispose();
        }

        [Fact]
        public void GrabbedPosterAndBackdropAreStoredInThumbsAndAnAddressOfNoImageIs404()
        {
            var result = AvailableGrabbers.GetGrabberOnlyIfValid(AvailableGrabbers.DEFAULT_GRABBER_FILE).FindMovie("matrix 1999").Single();
            var db = new MovieDatabase();
            db.Connect();
            // The last two arguments are the cover and backdrop addresses on the local server,
            // which SaveMovie turns into files under thumbs.
            var movie = db.SaveMovie(new Movie { Title = result.Title }, new List<File> { new File(-1, "matrix.avi") },
                new List<Person>(), new List<Person>(), result.CoverPath, result.BackdropPath);

            // The server was built with a default Data, so new Data().Folder is the folder it
            // serves the placeholder from. Every named image comes back as these bytes.
            var placeholder = System.IO.File.ReadAllBytes(Path.Combine(new Data().Folder, "placeholder.jpg"));
            foreach (var stored in new[] { movie.CoverPath, movie.BackdropPath })
            {
                Assert.Equal(Path.Combine(_folder, "thumbs"), Path.GetDirectoryName(stored));
                Assert.Equal(placeholder, System.IO.File.ReadAllBytes(stored));
            }

            // Swapping the poster name yields an address the server names no image for. WebClient
            // turns the 404 into a WebException whose Response carries the status.
            var missing = Assert.Throws<WebException>(() => new WebClient().DownloadData(result.CoverPath.Replace("matrix-poster-1", "no-such-poster")));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
        }
    }
}
