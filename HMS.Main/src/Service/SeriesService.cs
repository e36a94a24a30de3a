using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using HomeMedia_Main.Series_Files;
using HomeMedia_Main.Series_Files.DatabaseObjects;
using RESTService;

namespace HMS.Main.Service
{
    /// <summary>
    /// /series: every series; /series/{id}: the series with its seasons and their episodes. The
    /// ids are those the series database goes by, the online (TheTVDB) ids; /file/episode/{id}
    /// takes the same episode id.
    /// </summary>
    public class SeriesService : IRESTService
    {
        private static readonly Regex SeriesPath = new Regex(@"^/series(?:/(\d{1,9}))?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Set by the service window, which connects it after the host has started.
        /// </summary>
        public static SeriesDatabase SeriesDatabase { get; set; }

        public bool HandleRequest(string httpRequest, int from, int to, Socket client)
        {
            var match = SeriesPath.Match(HttpUtil.GetPath(httpRequest));
            if (!match.Success)
                return false;

            if (!ServiceUtil.IsReady(SeriesDatabase, client))
                return true;

            if (!match.Groups[1].Success)
            {
                HttpUtil.SendXml(client, GetList());
                return true;
            }

            var series = SeriesDatabase.GetSeries(int.Parse(match.Groups[1].Value));
            if (series == null)
            {
                HttpUtil.SendStatus(client, "404 Not Found");
                return true;
            }

            var element = ToXml(series);
            element.Add(new XElement("plot", series.Plot ?? string.Empty),
                series.Seasons.Select(s => new XElement("season",
                    new XAttribute("id", s.OnlineId),
                    new XAttribute("number", s.Number),
                    new XAttribute("watched", s.Watched),
                    s.Episodes.Select(e => new XElement("episode",
                        new XAttribute("id", e.OnlineId),
                        new XAttribute("number", e.Number),
                        new XAttribute("title", e.Title ?? string.Empty),
                        new XAttribute("watched", e.Watched))))));
            HttpUtil.SendXml(client, element);
            return true;
        }

        /// <summary>
        /// The answer to /series, also the list of the web page: &lt;serieslist&gt; with a
        /// &lt;series&gt; for each series. The database must be connected.
        /// </summary>
        internal static XElement GetList()
        {
            return new XElement("serieslist", SeriesDatabase.GetSeries(false).Select(ToXml));
        }

        private static XElement ToXml(Series series)
        {
            return new XElement("series",
                new XAttribute("id", series.OnlineId),
                new XAttribute("title", series.Title ?? string.Empty),
                new XAttribute("seasons", series.Count),
                new XAttribute("watched", series.Watched));
        }
    }
}
