/*
 * Tests of the Discogsv2 and Htbackdrops grabbers against a local WebServer started on a free port
 * for each test. The constructor points the DISCOGS_URL and HTBACKDROPS_URL settings at that
 * server. Dispose puts back the values captured in the field initialisers and shuts the server
 * down. The Discogs and Htb helpers build the image URLs the grabbers should return from the
 * server's base address, so every expected URL follows the port chosen.
 */
using System;
using System.Linq;
using HomeMedia_DatabaseManager.Music_Files.Grabber;
using HomeMedia_DatabaseManager.Music_Files.Grabber.Discogs;
using HomeMedia_DatabaseManager.Properties;
using HomeMedia_Main;
using WebServices;
using Xunit;

namespace HomeMedia.Tests
{
    /// <summary>
    /// Discogsv2 and Htbackdrops reach the stand-in through the DISCOGS_URL and HTBACKDROPS_URL
    /// settings.
    /// </summary>
    public class MusicGrabberTests : IDisposable
    {
        private readonly WebServer _server = new WebServer(TestSupport.FreePort());
        /// <summary>
        /// Field initialisers run before the constructor body, so these hold the settings as they
        /// were before this test changed them.
        /// </summary>
        private readonly string _discogs = Settings.Default.DISCOGS_URL;
        private readonly string _backdrops = Settings.Default.HTBACKDROPS_URL;

        public MusicGrabberTests()
        {
            _server.Start();
            // DISCOGS_URL is set without a trailing slash and HTBACKDROPS_URL with one; the
            // expected URLs built by the helpers below assume these exact forms.
            Settings.Default.DISCOGS_URL = _server.BaseAddress + "discogs";
            Settings.Default.HTBACKDROPS_URL = _server.BaseAddress + "htbackdrops/";
        }

        public void Dispose()
        {
            Settings.Default.DISCOGS_URL = _discogs;
            Settings.Default.HTBACKDROPS_URL = _backdrops;
            _server.Dispose();
        }

        private string Discogs(string image)
        {
            return _server.BaseAddress + "discogs/images/" + image;
        }

        private string Htb(int id, string size)
        {
            // Uses the configured HTBACKDROPS_API_KEY as it stands; for example, Htb(303,
            // "fullsize") gives the base address + htbackdrops/api/, then the key, then
            // /download/303/fullsize.
            return string.Format("{0}htbackdrops/api/{1}/download/{2}/{3}", _server.BaseAddress, Settings.Default.HTBACKDROPS_API_KEY, id, size);
        }

        [Fact]
        public void DiscogsFindsAlbumWithCoversYearGenreAndTracksAlsoForNameWithAmpersand()
        {
            var album = Discogsv2.GetAlbum("Simon & Garfunkel", "Bookends");
            // Putting the three values in one array means a failure shows all of them together;
            // Year is compared as a boxed int.
            Assert.Equal(new object[] { "Bookends", 1968, "Rock" }, new object[] { album.Title, album.Year, album.Genre });
            Assert.Equal(new[] { Discogs("R-7002-1.jpg"), Discogs("R-7002-2.jpg") }, album.Covers.Cast<string>());
            // Small covers are the same file names under a 150/ folder.
            Assert.Equal(new[] { Discogs("150/R-7002-1.jpg"), Discogs("150/R-7002-2.jpg") }, album.Covers_Small.Cast<string>());
            Assert.Equal(new[] { "A1 Bookends Theme", "A2 Save The Life Of My Child", "B1 Mrs. Robinson" }, album.Tracklist.Select(t => t.Position + " " + t.Title));

            // The covers of every matching release: Paul Simon's single and the album
            Assert.Equal(new[] { Discogs("R-7001-1.jpg"), Discogs("R-7002-1.jpg"), Discogs("R-7002-2.jpg") },
                         Discogsv2.GetAlbumImages("Simon", "Bookends").NormalImages.Cast<string>());
        }

        [Fact]
        public void ReleaseWithoutGenresStillGivesItsCover()
        {
            var album = Discogsv2.GetAlbum("The Field Recorders", "Untitled Tapes");
            Assert.Equal(Discogs("R-7003-1.jpg"), album.Covers[0]);
            Assert.Null(album.Genre);
            Assert.Equal(0, album.Year);
        }

        [Fact]
        public void ArtistImagesComeFromDiscogsThenFromBackdropSite()
        {
            var images = Discogsv2.GetArtistImages("Simon & Garfunkel");
            // Discogs images come first and the backdrop site's are appended after them, at
            // matching indexes in the normal and thumbnail lists.
            Assert.Equal(new[] { Discogs("A-5002-1.jpg"), Discogs("A-5002-2.jpg"), Htb(303, "fullsize") }, images.NormalImages.Cast<string>());
            Assert.Equal(new[] { Discogs("150/A-5002-1.jpg"), Discogs("150/A-5002-2.jpg"), Htb(303, "thumbnail") }, images.ThumbImages.Cast<string>());
            Assert.Equal(Discogs("A-5002-1.jpg"), Discogsv2.GetArtistImage("Simon & Garfunkel"));
            // Without a Discogs image the backdrop site's is taken
            Assert.Equal(Htb(304, "fullsize"), Discogsv2.GetArtistImage("The Field Recorders"));

            // A backdrop site that can't be reached leaves the Discogs images
            Settings.Default.HTBACKDROPS_URL = "http://127.0.0.1:" + TestSupport.FreePort();
            // Two means only the Discogs pair is left, and the failed backdrop request did not
            // throw out of GetArtistImages.
            Assert.Equal(2, Discogsv2.GetArtistImages("Simon & Garfunkel").NormalImages.Count);
        }

        [Fact]
        public void HtbackdropsFindsBackdropsOfArtist()
        {
            var backdrops = Htbackdrops.FindBackdrops("Simon & Garfunkel");
            Assert.Equal(new[] { Htb(301, "fullsize"), Htb(302, "fullsize") }, backdrops.NormalImages.Cast<string>());
            Assert.Equal(new[] { Htb(301, "thumbnail"), Htb(302, "thumbnail") }, backdrops.ThumbImages.Cast<string>());
            Assert.Equal(Htb(301, "fullsize"), Htbackdrops.FindBackdrop("Simon & Garfunkel"));
        }

        [Fact]
        public void NothingIsFoundForUnknownName()
        {
            // An unknown name gives null for an album, empty lists for image sets and an empty
            // string for a single image, so callers must check each result in its own way.
            Assert.Null(Discogsv2.GetAlbum("Nobody Known", "Nothing"));
            Assert.Empty(Discogsv2.GetAlbumImages("Nobody Known", "Nothing").NormalImages);
            Assert.Equal("", Discogsv2.GetArtistImage("Nobody Known"));
            Assert.Empty(Discogsv2.GetArtistImages("Nobody Known").NormalImages);
            Assert.Equal("", Htbackdrops.FindBackdrop("Nobody Known"));
        }

        [Fact]
        public void JsonObjectSerializerGivesNullForEmptyOrInvalidInput()
        {
            var serializer = new JsonObjectSerializer();
            // Empty text, non-JSON text, and JSON whose results field has the wrong type each give
            // null rather than an exception.
            Assert.Null(serializer.Deserialize<SearchResult>(""));
            Assert.Null(serializer.Deserialize<SearchResult>("<html>not found</html>"));
            Assert.Null(serializer.Deserialize<SearchResult>("{\"results\": 5}"));
        }
    }
}
