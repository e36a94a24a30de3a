/*
 * Tests the YouTube trailer lookup against a local web server by pointing the YOUTUBE_URL setting
 * at it, then restores the setting.
 */
using HomeMedia_Main.Movie_Files.DatabaseObjects;
using HomeMedia_Main.Movie_Files.YouTube;
using Xunit;

namespace HomeMedia.Tests
{
    public class WatcherTests
    {
        [Fact]
        public void TrailerSearchFindsTheMoviesTrailerAndNothingForAnUnknownTitle()
        {
            var settings = HomeMedia_Main.Properties.Settings.Default;
            // Saved so the finally block can put it back, so that later reads of the default
            // settings do not get the test server's address.
            var original = settings.YOUTUBE_URL;
            try
            {
                using (var server = new WebServices.WebServer(TestSupport.FreePort()))
                {
                    server.Start();
                    // Set after Start so that Find sends its search to this local server.
                    settings.YOUTUBE_URL = server.BaseAddress;

                    var trailer = YoutubeTrailer.Find(new Movie { Title = "Alien", Year = 1979 });
                    Assert.Equal("aLn1979trLr", trailer.VideoId);
                    Assert.Equal("Alien (1979) Official Trailer", trailer.Title);

                    // The search still answers other trailers; none of them has the title.
                    Assert.Null(YoutubeTrailer.Find(new Movie { Title = "No Such Film", Year = 1999 }));
                }
            }
            finally
            {
                // This runs even when an assertion throws.
                settings.YOUTUBE_URL = original;
            }
        }
    }
}
