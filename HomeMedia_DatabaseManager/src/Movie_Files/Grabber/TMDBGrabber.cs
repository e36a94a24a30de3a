/*
 * Talks to The Movie Database's JSON API. Every call goes through Get, which builds the URL from
 * the settings and returns the decoded object as nested dictionaries; List turns any JSON array
 * into its objects. Searches feed both the movie lists and the image lookups. ToResult maps the
 * fields shared by search hits and full records, and GetMovieInfo adds credits, genres and
 * certification from one combined request. The image base address is fetched once per instance, on
 * the first image URL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using HomeMedia_DatabaseManager.Properties;

namespace HomeMedia_DatabaseManager.Movie_Files.Grabber
{
    /// <summary>
    /// The built-in grabber: The Movie Database's API (version 3) at the TMDB_URL setting, with
    /// the key of TMDB_API_KEY. Network errors are thrown to the caller.
    /// </summary>
    public class TMDBGrabber : IGrabber
    {
        private readonly string _language;
        // The address images are served from, as the API's configuration gives it
        private string _imageUrl;

        public TMDBGrabber() : this("en")
        {
        }

        /// <param name="language">The culture name the information is asked in.</param>
        public TMDBGrabber(string language)
        {
            _language = language;
        }

        public string GetLanguage()
        {
            return _language;
        }

        public string GetName()
        {
            return "TMDb";
        }

        public List<MovieResult> FindMovie(string title)
        {
            var found = Search(title);
            // A single hit is taken as it is, so it comes with all information
            if (found.Count == 1)
                return new List<MovieResult> { GetMovieInfo(Id(found[0])) };
            // No hit gives an empty list. Several hits give the short search records, each of
            // which still needs GetMovieInfo for its details.
            return found.Select(ToResult).ToList();
        }

        public MovieResult GetMovieInfo(string id)
        {
            IDictionary movie;
            try
            {
                // Credits and release data are appended to the same request, which saves two
                // calls.
                movie = Get("movie/" + Uri.EscapeDataString(id ?? string.Empty), "append_to_response=credits,releases");
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                // An unknown id (HTTP 404) gives an empty result instead of an exception. Every
                // other web error reaches the caller.
                if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                    return new MovieResult();
                throw;
            }

            var result = ToResult(movie);
            result.Tagline = movie["tagline"] as string;
            result.Runtime = Convert.ToInt32(movie["runtime"] ?? 0, CultureInfo.InvariantCulture);
            result.Genres = new StringCollection();
            result.Genres.AddRange(List(movie["genres"]).Select(g => g["name"] as string).ToArray());

            var credits = movie["credits"] as IDictionary;
            // Directors are the crew members whose job is exactly "Director". The cast follows the
            // API's billing order, with a missing order counting as 0.
            result.Director = List(credits == null ? null : credits["crew"]).Where(c => "Director".Equals(c["job"]))
                                  .Select(c => new PersonResult(c["name"] as string)).ToList();
            result.Cast = List(credits == null ? null : credits["cast"]).OrderBy(c => Convert.ToInt32(c["order"] ?? 0, CultureInfo.InvariantCulture))
                              .Select(c => new PersonResult(c["name"] as string)).ToList();

            // The certification of the United States, else the first one given
            var releases = movie["releases"] as IDictionary;
            // Countries with an empty certification are dropped first, so the fallback is the
            // first country that has one.
            var certified = List(releases == null ? null : releases["countries"]).Where(c => !string.IsNullOrEmpty(c["certification"] as string)).ToList();
            var certification = certified.FirstOrDefault(c => "US".Equals(c["iso_3166_1"])) ?? certified.FirstOrDefault();
            result.Certification = certification == null ? null : (string)certification["certification"];
            return result;
        }

        public CoverResult FindCovers(string title)
        {
            return FindImages(title, "posters", "w185");
        }

        public CoverResult FindBackdrops(string title)
        {
            return FindImages(title, "backdrops", "w300");
        }

        /// <summary>
        /// The images of the first movie found for the title.
        /// </summary>
        private CoverResult FindImages(string title, string kind, string thumbSize)
        {
            var covers = new CoverResult();
            var found = Search(title);
            if (found.Count == 0)
                return covers;

            // Asks for images in the grabber's language and for those with no language at all:
            // with "en" the query is include_image_language=en,null.
            var images = Get(string.Format("movie/{0}/images", Id(found[0])), "include_image_language=" + _language + ",null");
            foreach (var image in List(images[kind]))
            {
                var path = image["file_path"] as string;
                if (string.IsNullOrEmpty(path))
                    continue;
                // Each image gives a full-size URL and a thumbnail URL at the given size, added at
                // the same index of the two lists.
                covers.NormalCovers.Add(ImageUrl("original", path));
                covers.ThumbCovers.Add(ImageUrl(thumbSize, path));
            }
            return covers;
        }

        /// <summary>
        /// The search results; a year at the end of the title ("Alien 1979") narrows the search.
        /// </summary>
        private List<IDictionary> Search(string title)
        {
            var query = "query=" + Uri.EscapeDataString((title ?? string.Empty).Trim());
            // A title ending in a year from 1800 to 2099, with or without brackets, is split:
            // "Alien (1979)" searches "Alien" with year=1979. The name part needs at least one
            // character, so "1984" alone stays a plain query.
            var match = Regex.Match(title ?? string.Empty, @"^(.+?)\s*\(?((?:18|19|20)\d\d)\)?\s*$");
            if (match.Success)
                query = string.Format("query={0}&year={1}", Uri.EscapeDataString(match.Groups[1].Value), match.Groups[2].Value);
            return List(Get("search/movie", query)["results"]);
        }

        private MovieResult ToResult(IDictionary movie)
        {
            var date = movie["release_date"] as string;
            int year;
            return new MovieResult
            {
                Id = Id(movie),
                Title = movie["title"] as string,
                Plot = movie["overview"] as string,
                Rating = Convert.ToDouble(movie["vote_average"] ?? 0, CultureInfo.InvariantCulture),
                Year = date != null && date.Length >= 4 && int.TryParse(date.Substring(0, 4), out year) ? year : 0,
                CoverPath = ImageUrl("original", movie["poster_path"] as string),
                BackdropPath = ImageUrl("original", movie["backdrop_path"] as string),
                IsSet = true
            };
        }

        private static string Id(IDictionary movie)
        {
            // Ids arrive as JSON numbers and are turned into invariant-culture text, the form the
            // API paths use.
            return Convert.ToString(movie["id"], CultureInfo.InvariantCulture);
        }

        private string ImageUrl(string size, string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            // The configuration call runs once per instance, and its base address is cached for
            // every later URL.
            if (_imageUrl == null)
            {
                var images = (IDictionary)Get("configuration", null)["images"];
                _imageUrl = (string)images["base_url"];
            }
            // Size and path are joined with no separator, so the path must begin with a slash:
            // base "…/p/", size w185 and path "/x.jpg" give "…/p/w185/x.jpg".
            return _imageUrl.TrimEnd('/') + "/" + size + path;
        }

        /// <summary>
        /// The answer of the API to path?api_key=…&amp;language=…&amp;query.
        /// </summary>
        private IDictionary Get(string path, string query)
        {
            // The key is escaped and the language is inserted as given. The caller's query,
            // already escaped, follows after an ampersand when there is one.
            var url = string.Format("{0}/{1}?api_key={2}&language={3}{4}", Settings.Default.TMDB_URL.TrimEnd('/'), path,
                                    Uri.EscapeDataString(Settings.Default.TMDB_API_KEY), _language,
                                    string.IsNullOrEmpty(query) ? string.Empty : "&" + query);
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.Accept] = "application/json";
                // The root must be a JSON object. The serializer yields dictionaries for objects
                // and arrays for arrays, which List then reads.
                return (IDictionary)new JavaScriptSerializer().DeserializeObject(client.DownloadString(url));
            }
        }

        /// <summary>
        /// The objects of a JSON array; none when it is missing.
        /// </summary>
        private static List<IDictionary> List(object array)
        {
            var items = array as IEnumerable;
            // Anything that is not a sequence gives an empty list, and elements that are not
            // objects are dropped.
            return items == null ? new List<IDictionary>() : items.OfType<IDictionary>().ToList();
        }
    }
}
