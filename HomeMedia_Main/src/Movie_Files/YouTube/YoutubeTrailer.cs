using System;
using System.Text;
using System.Text.RegularExpressions;
using HomeMedia_Main.logging;
using HomeMedia_Main.Movie_Files.DatabaseObjects;

namespace HomeMedia_Main.Movie_Files.YouTube
{
    /// <summary>
    /// A trailer on YouTube: the title of the video and its id, which the embedded player plays.
    /// </summary>
    public class YoutubeTrailer
    {
        /// <summary>
        /// A video of the search page: its id, then its title as a JSON string.
        /// </summary>
        private static readonly Regex Video = new Regex(
            "\"videoRenderer\":\\{\"videoId\":\"(?<id>[\\w-]+)\".*?\"title\":\\{\"runs\":\\[\\{\"text\":\"(?<title>(?:[^\"\\\\]|\\\\.)*)\"",
            RegexOptions.Singleline);

        public string Title { get; set; }

        public string VideoId { get; set; }

        public YoutubeTrailer(string videoId, string title)
        {
            VideoId = videoId;
            Title = title;
        }

        /// <summary>
        /// Searches YouTube (the YOUTUBE_URL setting) for "title year trailer" and returns the
        /// first video whose title contains the movie's title, ignoring case; null when there is
        /// none or the search fails.
        /// </summary>
        public static YoutubeTrailer Find(Movie movie)
        {
            if (movie == null || string.IsNullOrWhiteSpace(movie.Title))
                return null;

            try
            {
                var query = movie.Year > 0
                    ? string.Format("{0} {1} trailer", movie.Title, movie.Year)
                    : string.Format("{0} trailer", movie.Title);
                var page = HtmlUtil.GetPageContent(Properties.Settings.Default.YOUTUBE_URL.TrimEnd('/')
                    + "/results?search_query=" + Uri.EscapeDataString(query), Encoding.UTF8);

                foreach (Match match in Video.Matches(page))
                {
                    var title = Regex.Unescape(match.Groups["title"].Value);
                    if (title.IndexOf(movie.Title.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                        return new YoutubeTrailer(match.Groups["id"].Value, title);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(string.Format("YoutubeTrailer.Find({0}); the trailer search failed", movie.Title), ex);
            }
            return null;
        }
    }
}
