/*
 * Tests the movie grabbers and the settings store against a local WebServer that plays the movie
 * service. xUnit builds a new instance for each test, so the constructor starts a server on a free
 * port and points the shared TMDB_URL setting at it. Dispose puts the saved address back and stops
 * the server. The grabber tests check the movies, covers and backdrops found against what that
 * server answers. The last two tests check the grabber list and that saved settings reach a new
 * Settings instance.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using HomeMedia_DatabaseManager.Movie_Files.Grabber;
using HomeMedia_DatabaseManager.Properties;
using WebServices;
using Xunit;

namespace HomeMedia.Tests
{
    /// <summary>
    /// The grabbers reach the TMDb stand-in through the TMDB_URL setting.
    /// </summary>
    public class DatabaseManagerTests : IDisposable
    {
        private readonly WebServer _server = new WebServer(TestSupport.FreePort());
        /// <summary>
        /// This is read during field initialization, before the constructor body overwrites the
        /// setting, so Dispose can restore the address.
        /// </summary>
        private readonly string _url = Settings.Default.TMDB_URL;

        public DatabaseManagerTests()
        {
            _server.Start();
            Settings.Default.TMDB_URL = _server.BaseAddress + "3/";
        }

        public void Dispose()
        {
            // Settings.Default is one object for the whole test run, so leaving this address in it
            // would send later tests to a stopped server.
            Settings.Default.TMDB_URL = _url;
            _server.Dispose();
        }

        [Fact]
        public void DefaultScriptCompilesAndFindsMovieWithDetailsCastAndCovers()
        {
            // GetGrabberOnlyIfValid gives null for an unusable file, as the grabber-list test
            // shows for a name with no file, so NotNull shows the shipped default script works.
            var grabber = AvailableGrabbers.GetGrabberOnlyIfValid(AvailableGrabbers.DEFAULT_GRABBER_FILE);
            Assert.NotNull(grabber);
            Assert.Equal("en", grabber.GetLanguage());

            // One hit comes complete; the year narrows the search
            var movie = grabber.FindMovie("matrix 1999").Single();
            Assert.True(movie.IsSet);
            // Comparing two object arrays checks id, title, year, runtime, tagline and
            // certification in one assertion, with year and runtime as ints.
            Assert.Equal(new object[] { "603", "The Matrix", 1999, 136, "Welcome to the Real World.", "R" },
                         new object[] { movie.Id, movie.Title, movie.Year, movie.Runtime, movie.Tagline, movie.Certification });
            Assert.Equal(new[] { "Action", "Science Fiction" }, movie.Genres.Cast<string>());
            Assert.Equal(new[] { "Lana Wachowski", "Lilly Wachowski" }, movie.Director.Select(p => p.Name));
            Assert.Equal("Keanu Reeves", movie.Cast[0].Name);
            // The cover address points at the local server, which is what lets the image tests
            // fetch it without going online.
            Assert.StartsWith(_server.BaseAddress, movie.CoverPath);

            // Without a year both films match, and ordering the titles makes the check independent
            // of the order the search returns them in.
            Assert.Equal(new[] { "The Matrix", "The Matrix Reloaded" }, grabber.FindMovie("Matrix").Select(m => m.Title).OrderBy(t => t));

            var covers = grabber.FindCovers("Matrix 1999");
            // NormalCovers and ThumbCovers run in parallel: index 1 is the same second poster, at
            // the original size in one list and at w185 in the other.
            Assert.Equal(2, covers.NormalCovers.Count);
            Assert.EndsWith("/original/matrix-poster-2.jpg", covers.NormalCovers[1]);
            Assert.EndsWith("/w185/matrix-poster-2.jpg", covers.ThumbCovers[1]);
            Assert.Equal(2, grabber.FindBackdrops("Alien").ThumbCovers.Count);
        }

        [Fact]
        public void TmdbGrabberFindsNothingForUnknownTitleOrId()
        {
            var grabber = new TMDBGrabber();
            // An unknown title gives an empty list rather than null, and an unknown id gives an
            // unset result rather than an exception.
            Assert.Empty(grabber.FindMovie("No Such Movie"));
            Assert.False(grabber.GetMovieInfo("999999").IsSet);
            Assert.Empty(grabber.FindCovers("No Such Movie").NormalCovers);
        }

        [Fact]
        public void GrabberListHasShippedScriptAndTellsWhetherDefaultExists()
        {
            // GRABBER names the chosen grabber file. It is saved here and put back in finally
            // because Settings.Default is shared with the other tests.
            var original = Settings.Default.GRABBER;
            try
            {
                bool defaultExists;
                Settings.Default.GRABBER = AvailableGrabbers.DEFAULT_GRABBER_FILE;
                // GetGrabberList reports through defaultExists whether the file named by GRABBER
                // is among the grabbers it lists.
                Assert.Contains(AvailableGrabbers.GetGrabberList(out defaultExists), g => g.FileName == AvailableGrabbers.DEFAULT_GRABBER_FILE);
                Assert.True(defaultExists);

                Settings.Default.GRABBER = "xx_Missing";
                AvailableGrabbers.GetGrabberList(out defaultExists);
                Assert.False(defaultExists);
                // With no such file, the checking lookup gives null, while GetGrabber below falls
                // back to a TMDBGrabber.
                Assert.Null(AvailableGrabbers.GetGrabberOnlyIfValid("xx_Missing"));
                Assert.IsType<TMDBGrabber>(AvailableGrabbers.GetGrabber("xx_Missing"));
            }
            finally
            {
                Settings.Default.GRABBER = original;
            }
        }

        [Fact]
        public void SavedSettingsAreReadBackByNewInstance()
        {
            // The provider names the file that Save writes. Deleting it in finally keeps these
            // values out of later runs.
            var file = new PortableSettingsProvider().SettingsFile;
            try
            {
                // Fresh Settings instances are used instead of Settings.Default, so the shared
                // values in memory stay untouched and the second instance can only get the values
                // from the saved file.
                var settings = new Settings();
                settings.GRABBER = "de_Test";
                settings.VIDEO_EXTENSIONS = new StringCollection { "*.mkv", "*.x" };
                settings.Save();

                var again = new Settings();
                Assert.Equal("de_Test", again.GRABBER);
                Assert.Equal(new[] { "*.mkv", "*.x" }, again.VIDEO_EXTENSIONS.Cast<string>());
                // A setting not set keeps its default
                Assert.Equal(again.Properties["TMDB_URL"].DefaultValue, again.TMDB_URL);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
