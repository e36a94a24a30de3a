// Part of the online-services stand-in (see Program.cs): The Movie Database's API, version 3.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Xml;

namespace WebServices
{
    /// <summary>
    /// /3/configuration, /3/search/movie?query=&amp;year=, /3/movie/{id} (append_to_response
    /// credits, releases) and /3/movie/{id}/images, answered in JSON from data/tmdb/movies.xml.
    /// Every call needs an api_key. The images, /t/p/{size}/{file}, are the placeholder image.
    /// </summary>
    public class TmdbEndpoint : IEndpoint
    {
        private static readonly Regex MoviePath = new Regex(@"^/3/movie/(\d+)(/images)?$");
        private static readonly Regex ImagePath = new Regex(@"^/t/p/(?:original|[wh]\d+)(/[^/]+)$");

        public bool Handle(HttpListenerContext context, Data data)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            var image = ImagePath.Match(path);
            if (image.Success)
                return WebServer.SendImage(context, data, data.Xml("tmdb/movies.xml").SelectNodes("/movies/movie/poster | /movies/movie/backdrop").Cast<XmlNode>().Any(i => i.InnerText == image.Groups[1].Value));
            if (!path.StartsWith("/3/"))
                return false;

            // Any non-empty api_key is accepted; TMDb checks that the key is a valid one.
            if (string.IsNullOrEmpty(request.QueryString["api_key"]))
                return Send(context, 401, Status(7, "Invalid API key: You must be granted a valid key."));

            if (path == "/3/configuration")
            {
                var images = string.Format("http://{0}/t/p/", request.Url.Authority);
                // Only base_url and secure_base_url are given, both over http on this server.
                // TMDb's configuration also lists the image sizes and serves the secure address
                // over https.
                return Send(context, 200, new Dictionary<string, object> { { "images", new Dictionary<string, object> { { "base_url", images }, { "secure_base_url", images } } } });
            }

            var movies = data.Xml("tmdb/movies.xml").SelectNodes("/movies/movie").Cast<XmlElement>().ToList();
            if (path == "/3/search/movie")
            {
                var words = Words(request.QueryString["query"]);
                var year = request.QueryString["year"];
                var found = movies.Where(m => words.Length > 0 && words.All(Words(m.GetAttribute("title")).Contains) &&
                                              (string.IsNullOrEmpty(year) || m.GetAttribute("date").StartsWith(year)))
                                  .Select(Summary).ToList();
                // All hits come back on one page, whereas TMDb pages search results twenty at a
                // time and honours a page parameter.
                return Send(context, 200, new Dictionary<string, object> { { "page", 1 }, { "results", found }, { "total_results", found.Count }, { "total_pages", 1 } });
            }

            var match = MoviePath.Match(path);
            var movie = match.Success ? movies.FirstOrDefault(m => m.GetAttribute("id") == match.Groups[1].Value) : null;
            if (movie == null)
                return Send(context, 404, Status(34, "The resource you requested could not be found."));

            if (match.Groups[2].Success)
            {
                return Send(context, 200, new Dictionary<string, object>
                {
                    { "id", int.Parse(movie.GetAttribute("id")) },
                    { "posters", Images(movie, "poster") },
                    { "backdrops", Images(movie, "backdrop") }
                });
            }

            var details = Summary(movie);
            details["tagline"] = Text(movie, "tagline");
            details["runtime"] = int.Parse(movie.GetAttribute("runtime"));
            // Genre ids number this movie's genres from 1, unlike TMDb's fixed genre ids.
            details["genres"] = movie.SelectNodes("genre").Cast<XmlNode>().Select((g, i) => new Dictionary<string, object> { { "id", i + 1 }, { "name", g.InnerText } }).ToList();
            var append = (request.QueryString["append_to_response"] ?? string.Empty).Split(',');
            if (append.Contains("credits"))
            {
                // Cast entries hold only name and order, and crew holds only the directors,
                // whereas TMDb also gives characters, departments and the rest of the crew.
                details["credits"] = new Dictionary<string, object>
                {
                    { "cast", movie.SelectNodes("cast").Cast<XmlNode>().Select((c, i) => new Dictionary<string, object> { { "name", c.InnerText }, { "order", i } }).ToList() },
                    { "crew", movie.SelectNodes("director").Cast<XmlNode>().Select(d => new Dictionary<string, object> { { "name", d.InnerText }, { "job", "Director" } }).ToList() }
                };
            }
            if (append.Contains("releases"))
            {
                details["releases"] = new Dictionary<string, object>
                {
                    { "countries", movie.SelectNodes("certification").Cast<XmlElement>().Select(c => new Dictionary<string, object> { { "iso_3166_1", c.GetAttribute("country") }, { "certification", c.InnerText } }).ToList() }
                };
            }
            return Send(context, 200, details);
        }

        private static Dictionary<string, object> Summary(XmlElement movie)
        {
            return new Dictionary<string, object>
            {
                { "id", int.Parse(movie.GetAttribute("id")) },
                { "title", movie.GetAttribute("title") },
                { "release_date", movie.GetAttribute("date") },
                { "overview", Text(movie, "overview") },
                { "vote_average", double.Parse(movie.GetAttribute("rating"), System.Globalization.CultureInfo.InvariantCulture) },
                { "poster_path", Text(movie, "poster") },
                { "backdrop_path", Text(movie, "backdrop") }
            };
        }

        private static List<Dictionary<string, object>> Images(XmlElement movie, string kind)
        {
            return movie.SelectNodes(kind).Cast<XmlNode>().Select(i => new Dictionary<string, object> { { "file_path", i.InnerText } }).ToList();
        }

        private static string Text(XmlElement movie, string name)
        {
            var node = movie.SelectSingleNode(name);
            return node == null ? null : node.InnerText;
        }

        private static string[] Words(string text)
        {
            return Regex.Split((text ?? string.Empty).ToLowerInvariant(), @"\W+").Where(w => w.Length > 0).ToArray();
        }

        private static Dictionary<string, object> Status(int code, string message)
        {
            return new Dictionary<string, object> { { "status_code", code }, { "status_message", message } };
        }

        private static bool Send(HttpListenerContext context, int status, object body)
        {
            WebServer.Send(context, status, "application/json", new JavaScriptSerializer().Serialize(body));
            return true;
        }
    }
}
