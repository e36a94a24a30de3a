/*
 * Renders the media lists as HTML pages. A matching path picks a media kind, and that kind's
 * service supplies both the database checked for readiness and the XML list. An XSLT file chosen
 * by the TEMPLATE setting then turns the list into the page. Once the path matches, the request
 * counts as handled whatever the outcome.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using HMS.Main.External;
using HomeMedia_Main.Common_Files;
using RESTService;

namespace HMS.Main.Service
{
    /// <summary>
    /// The web interface, while HomeMediaSettings.ENABLE_WEB_INTERFACE is on:
    /// /web/{movie|series|music} is the list that /movie, /series or /music answers, turned into
    /// a page by template\&lt;TEMPLATE&gt;\{name}.xslt beside the program.
    /// </summary>
    public class XSLTService : IRESTService
    {
        private static readonly Regex WebPath = new Regex(@"^/web/(movie|series|music)$", RegexOptions.IgnoreCase);

        public bool HandleRequest(string httpRequest, int from, int to, Socket client)
        {
            // Returning false while the interface is disabled lets the request fall through to
            // other services.
            if (!HomeMediaSettings.ENABLE_WEB_INTERFACE)
                return false;

            var match = WebPath.Match(HttpUtil.GetPath(httpRequest));
            if (!match.Success)
                return false;

            // The lower-cased capture also names the template file: "/WEB/Movie" gives "movie" and
            // so movie.xslt.
            var name = match.Groups[1].Value.ToLowerInvariant();
            XmlDatabase database;
            Func<XElement> list;
            switch (name)
            {
                case "movie":
                    database = MovieService.MovieDatabase;
                    list = MovieService.GetList;
                    break;
                case "series":
                    database = SeriesService.SeriesDatabase;
                    list = SeriesService.GetList;
                    break;
                default:
                    database = MusicService.MusicDatabase;
                    list = MusicService.GetList;
                    break;
            }
            if (!ServiceUtil.IsReady(database, client))
                return true;

            // With TEMPLATE unset, the empty segment drops out and the file is looked for directly
            // in the template folder.
            var template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "template", HomeMediaSettings.TEMPLATE ?? string.Empty, name + ".xslt");
            if (!File.Exists(template))
            {
                HttpUtil.SendStatus(client, "404 Not Found");
                return true;
            }

            // The stylesheet is loaded and compiled anew on every request, so an edited template
            // shows on the next page load.
            var transform = new XslCompiledTransform();
            transform.Load(template);
            var settings = transform.OutputSettings.Clone();
            // The settings are cloned because the transform's own output settings cannot be
            // changed. The encoding becomes UTF-8 without a byte-order mark, matching the charset
            // sent in the header.
            settings.Encoding = new UTF8Encoding(false);
            using (var page = new MemoryStream())
            {
                // The writer is disposed before ToArray, so all of its buffered output is in the
                // stream when the page is sent.
                using (var writer = XmlWriter.Create(page, settings))
                    transform.Transform(list().CreateReader(), writer);
                HttpUtil.Send(client, "200 OK", "text/html; charset=utf-8", page.ToArray());
            }
            return true;
        }
    }
}
