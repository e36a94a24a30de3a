// Part of the online-services stand-in (see Program.cs): the Discogs API, under /discogs.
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
    /// /discogs/database/search (type=release with artist and release_title, type=artist with q;
    /// per_page), /discogs/releases/{id}, /discogs/artists/{id} and /discogs/artists/{id}/releases,
    /// answered in JSON from data/discogs/discogs.xml. A search hit holds every word asked for;
    /// hits come in the order of the file. The images, /discogs/images/{file} and
    /// /discogs/images/150/{file}, are the placeholder image.
    /// </summary>
    public class DiscogsEndpoint : IEndpoint
    {
        private const string PREFIX = "/discogs";
        private static readonly Regex ItemPath = new Regex(@"^/discogs/(releases|artists)/(\d+)(/releases)?$");
        private static readonly Regex ImagePath = new Regex(@"^/discogs/images/(?:150/)?([^/]+)$");

        public bool Handle(HttpListenerContext context, Data data)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            if (!path.StartsWith(PREFIX + "/"))
                return false;

            var root = string.Format("http://{0}{1}", request.Url.Authority, PREFIX);
            var artists = data.Xml("discogs/discogs.xml").SelectNodes("/discogs/artist").Cast<XmlElement>().ToList();
            var releases = artists.SelectMany(a => a.SelectNodes("release").Cast<XmlElement>()).ToList();
            var image = ImagePath.Match(path);
            if (image.Success)
                return WebServer.SendImage(context, data, artists.Concat(releases).SelectMany(e => e.SelectNodes("image").Cast<XmlNode>()).Any(i => i.InnerText == image.Groups[1].Value));

            // No token or key is checked here, whereas Discogs requires authentication for a
            // database search.
            if (path == PREFIX + "/database/search")
            {
                var query = request.QueryString;
                List<XmlElement> found;
                // Hits need every asked word as a whole word and come in file order, unlike
                // Discogs, which ranks its search results by relevance.
                if (query["type"] == "release")
                    found = releases.Where(r => Holds(((XmlElement)r.ParentNode).GetAttribute("name"), query["artist"]) &&
                                                Holds(r.GetAttribute("title"), query["release_title"])).ToList();
                else if (query["type"] == "artist")
                    found = artists.Where(a => Holds(a.GetAttribute("name"), query["q"])).ToList();
                else
                    found = new List<XmlElement>();

                int perPage;
                // Any positive per_page is taken and page is ignored. Pagination always reports
                // page 1 with only page, per_page and items, whereas Discogs caps per_page at 100,
                // honours page and also gives the page count and links.
                if (!int.TryParse(query["per_page"], out perPage) || perPage < 1)
                    perPage = 50;
                var results = found.Take(perPage).Select(e => new Dictionary<string, object>
                {
                    { "id", int.Parse(e.GetAttribute("id")) },
                    { "type", e.Name },
                    { "title", e.Name == "release" ? ((XmlElement)e.ParentNode).GetAttribute("name") + " - " + e.GetAttribute("title") : e.GetAttribute("name") },
                    { "resource_url", string.Format("{0}/{1}s/{2}", root, e.Name, e.GetAttribute("id")) }
                }).ToList();
                return Send(context, 200, new Dictionary<string, object>
                {
                    { "pagination", new Dictionary<string, object> { { "page", 1 }, { "per_page", perPage }, { "items", found.Count } } },
                    { "results", results }
                });
            }

            var match = ItemPath.Match(path);
            if (match.Success && match.Groups[1].Value == "releases" && !match.Groups[3].Success)
            {
                var release = releases.FirstOrDefault(r => r.GetAttribute("id") == match.Groups[2].Value);
                if (release != null)
                    return Send(context, 200, Release(release, root));
            }
            else if (match.Success && match.Groups[1].Value == "artists")
            {
                var artist = artists.FirstOrDefault(a => a.GetAttribute("id") == match.Groups[2].Value);
                if (artist != null && match.Groups[3].Success)
                {
                    // The artist's release list has no pagination block, unlike Discogs, which
                    // pages it.
                    return Send(context, 200, new Dictionary<string, object>
                    {
                        { "releases", artist.SelectNodes("release").Cast<XmlElement>().Select(r => new Dictionary<string, object>
                            {
                                { "id", int.Parse(r.GetAttribute("id")) },
                                { "title", r.GetAttribute("title") },
                                { "resource_url", root + "/releases/" + r.GetAttribute("id") }
                            }).ToList() }
                    });
                }
                if (artist != null)
                {
                    return Send(context, 200, new Dictionary<string, object>
                    {
                        { "id", int.Parse(artist.GetAttribute("id")) },
                        { "name", artist.GetAttribute("name") },
                        { "images", Images(artist, root) },
                        { "releases_url", string.Format("{0}/artists/{1}/releases", root, artist.GetAttribute("id")) }
                    });
                }
            }
            return Send(context, 404, new Dictionary<string, object> { { "message", "The requested resource was not found." } });
        }

        /// <summary>
        /// The release record; "genres" only when the release has any, as Discogs leaves it out.
        /// </summary>
        private static Dictionary<string, object> Release(XmlElement release, string root)
        {
            var result = new Dictionary<string, object>
            {
                { "id", int.Parse(release.GetAttribute("id")) },
                { "title", release.GetAttribute("title") },
                { "released", release.GetAttribute("released") },
                { "images", Images(release, root) },
                { "tracklist", release.SelectNodes("track").Cast<XmlElement>().Select(t => new Dictionary<string, object>
                    {
                        { "position", t.GetAttribute("position") },
                        { "title", t.GetAttribute("title") }
                    }).ToList() }
            };
            var genres = release.SelectNodes("genre").Cast<XmlNode>().Select(g => g.InnerText).ToList();
            if (genres.Count > 0)
                result["genres"] = genres;
            return result;
        }

        private static List<Dictionary<string, object>> Images(XmlElement item, string root)
        {
            return item.SelectNodes("image").Cast<XmlNode>().Select((i, n) => new Dictionary<string, object>
            {
                { "type", n == 0 ? "primary" : "secondary" },
                { "uri", root + "/images/" + i.InnerText },
                { "uri150", root + "/images/150/" + i.InnerText }
            }).ToList();
        }

        /// <summary>
        /// True when text holds every word of the asked value (nothing asked: true).
        /// </summary>
        private static bool Holds(string text, string asked)
        {
            var words = Words(text);
            return Words(asked).All(words.Contains);
        }

        private static string[] Words(string text)
        {
            return Regex.Split((text ?? string.Empty).ToLowerInvariant(), @"\W+").Where(w => w.Length > 0).ToArray();
        }

        private static bool Send(HttpListenerContext context, int status, object body)
        {
            WebServer.Send(context, status, "application/json", new JavaScriptSerializer().Serialize(body));
            return true;
        }
    }
}
