using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using HomeMedia_Main.Music_Files;
using HomeMedia_Main.Music_Files.DatabaseObjects;
using RESTService;

namespace HMS.Main.Service
{
    /// <summary>
    /// /music: every artist; /music/{artistId}: the artist with its albums and their tracks.
    /// </summary>
    public class MusicService : IRESTService
    {
        private static readonly Regex MusicPath = new Regex(@"^/music(?:/(\d{1,9}))?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Set by the service window, which connects it after the host has started.
        /// </summary>
        public static MusicDatabase MusicDatabase { get; set; }

        public bool HandleRequest(string httpRequest, int from, int to, Socket client)
        {
            var match = MusicPath.Match(HttpUtil.GetPath(httpRequest));
            if (!match.Success)
                return false;

            if (!ServiceUtil.IsReady(MusicDatabase, client))
                return true;

            if (!match.Groups[1].Success)
            {
                HttpUtil.SendXml(client, GetList());
                return true;
            }

            var artist = MusicDatabase.GetArtist(int.Parse(match.Groups[1].Value));
            if (artist == null)
            {
                HttpUtil.SendStatus(client, "404 Not Found");
                return true;
            }

            var element = ToXml(artist);
            element.Add(artist.Albums.Select(a => new XElement("album",
                new XAttribute("id", a.Id),
                new XAttribute("title", a.Title ?? string.Empty),
                new XAttribute("year", a.Year),
                new XAttribute("genre", a.Genre != null ? a.Genre.Name : string.Empty),
                a.Tracks.Select(t => new XElement("track",
                    new XAttribute("id", t.Id),
                    new XAttribute("disc", t.Disc),
                    new XAttribute("number", t.Number),
                    new XAttribute("title", t.Title ?? string.Empty),
                    new XAttribute("duration", t.Duration),
                    new XAttribute("rating", t.Rating))))));
            HttpUtil.SendXml(client, element);
            return true;
        }

        /// <summary>
        /// The answer to /music, also the list of the web page: &lt;music&gt; with an
        /// &lt;artist&gt; for each artist. The database must be connected.
        /// </summary>
        internal static XElement GetList()
        {
            return new XElement("music", MusicDatabase.GetArtists(false).Select(ToXml));
        }

        private static XElement ToXml(Artist artist)
        {
            return new XElement("artist",
                new XAttribute("id", artist.Id),
                new XAttribute("name", artist.Name ?? string.Empty),
                new XAttribute("albums", artist.Count));
        }
    }
}
