// Part of the online-services stand-in (see Program.cs): TheTVDB's XML API (the one with a key in
// the path, mirrors and zipped series).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace WebServices
{
    /// <summary>
    /// /api/{key}/mirrors.xml (this server is the one mirror), /api/Updates.php?type=none (the
    /// server time) and ?type=all&amp;time= (the series and episodes changed since then),
    /// /api/GetSeries.php?seriesname=&amp;language=, /api/{key}/series/{id}/all/{lang}.zip (the
    /// series with its episodes, then banners.xml, then actors.xml),
    /// /api/{key}/episodes/{id}/{lang}.xml and /api/{key}/languages.xml, answered from
    /// data/thetvdb/series.xml and languages.xml. Times are seconds since 1970. The banners and
    /// episode images, /banners/{path} and their thumbnails /banners/_cache/{path}, are the
    /// placeholder image.
    /// </summary>
    public class TheTvdbEndpoint : IEndpoint
    {
        private static readonly Regex KeyPath = new Regex(@"^/api/[^/]+/(mirrors\.xml|languages\.xml|series/(\d+)/all/(\w+)\.zip|episodes/(\d+)/(\w+)\.xml)$");
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        public bool Handle(HttpListenerContext context, Data data)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            var query = request.QueryString;
            var match = KeyPath.Match(path);
            if (path == "/api/Updates.php")
                return Updates(context, data, query["type"], query["time"]);
            if (path == "/api/GetSeries.php")
                return Search(context, data, query["seriesname"], query["language"] ?? "en");
            if (path.StartsWith("/banners/"))
                return WebServer.SendImage(context, data, Images(data).Contains(Regex.Replace(path, "^/banners/(_cache/)?", "")));
            if (!match.Success)
                return false;

            if (match.Groups[1].Value == "mirrors.xml")
            {
                return SendXml(context, w => {
                    w.WriteStartElement("Mirrors");
                    w.WriteStartElement("Mirror");
                    w.WriteElementString("id", "1");
                    w.WriteElementString("mirrorpath", "http://" + request.Url.Authority);
                    w.WriteElementString("typemask", "7");
                    w.WriteEndElement();
                    w.WriteEndElement();
                });
            }
            if (match.Groups[1].Value == "languages.xml")
            {
                return SendXml(context, w => {
                    w.WriteStartElement("Languages");
                    foreach (XmlElement language in data.Xml("thetvdb/languages.xml").SelectNodes("/languages/language"))
                    {
                        w.WriteStartElement("Language");
                        w.WriteElementString("name", language.InnerText);
                        w.WriteElementString("abbreviation", language.GetAttribute("abbreviation"));
                        w.WriteElementString("id", language.GetAttribute("id"));
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                });
            }

            var shows = Shows(data);
            if (match.Groups[2].Success)
            {
                var show = shows.FirstOrDefault(s => s.GetAttribute("id") == match.Groups[2].Value);
                if (show == null)
                    return NotFound(context);
                WebServer.Send(context, 200, "application/zip", Zip(show, match.Groups[3].Value));
                return true;
            }

            var episode = shows.SelectMany(s => s.SelectNodes("season/episode").Cast<XmlElement>())
                               .FirstOrDefault(e => e.GetAttribute("id") == match.Groups[4].Value);
            if (episode == null)
                return NotFound(context);
            return SendXml(context, w => {
                w.WriteStartElement("Data");
                WriteEpisode(w, episode, match.Groups[5].Value);
                w.WriteEndElement();
            });
        }

        private static List<XmlElement> Shows(Data data)
        {
            return data.Xml("thetvdb/series.xml").SelectNodes("/series/show").Cast<XmlElement>().ToList();
        }

        /// <summary>
        /// The paths under the banner address: the banners and the episode images.
        /// </summary>
        private static IEnumerable<string> Images(Data data)
        {
            return Shows(data).SelectMany(s => s.SelectNodes("banner").Cast<XmlNode>().Select(b => b.InnerText)
                                                .Concat(s.SelectNodes("season/episode").Cast<XmlElement>().Select(EpisodeImage)));
        }

        private static bool Updates(HttpListenerContext context, Data data, string type, string time)
        {
            long since = 0;
            if (type != "none" && (type != "all" || !long.TryParse(time, out since)))
            {
                WebServer.Send(context, 400, "text/plain", "type=none, or type=all with a time");
                return true;
            }
            var shows = Shows(data);
            return SendXml(context, w => {
                w.WriteStartElement("Items");
                w.WriteElementString("Time", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString());
                if (type == "all")
                {
                    foreach (var show in shows.Where(s => long.Parse(s.GetAttribute("updated")) > since))
                        w.WriteElementString("Series", show.GetAttribute("id"));
                    foreach (XmlElement episode in shows.SelectMany(s => s.SelectNodes("season/episode").Cast<XmlElement>()))
                        if (long.Parse(episode.GetAttribute("updated")) > since)
                            w.WriteElementString("Episode", episode.GetAttribute("id"));
                }
                w.WriteEndElement();
            });
        }

        /// <summary>
        /// Every series one of whose titles holds the name (case ignored), an exact title first.
        /// </summary>
        private static bool Search(HttpListenerContext context, Data data, string name, string language)
        {
            name = (name ?? string.Empty).Trim();
            var found = Shows(data).Where(s => name.Length > 0 && Titles(s).Any(t => t.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0))
                                   .OrderBy(s => Titles(s).Any(t => string.Equals(t, name, StringComparison.OrdinalIgnoreCase)) ? 0 : 1)
                                   .ToList();
            return SendXml(context, w => {
                w.WriteStartElement("Data");
                foreach (var show in found)
                {
                    var title = Text(show, "title", language);
                    w.WriteStartElement("Series");
                    w.WriteElementString("seriesid", show.GetAttribute("id"));
                    w.WriteElementString("language", title.GetAttribute("lang"));
                    w.WriteElementString("SeriesName", title.InnerText);
                    w.WriteElementString("Overview", Text(show, "overview", language).InnerText);
                    w.WriteElementString("id", show.GetAttribute("id"));
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            });
        }

        private static IEnumerable<string> Titles(XmlElement show)
        {
            return show.SelectNodes("title").Cast<XmlNode>().Select(t => t.InnerText);
        }

        /// <summary>
        /// The child in the language, else the first one.
        /// </summary>
        private static XmlElement Text(XmlElement element, string name, string language)
        {
            return (XmlElement)(element.SelectSingleNode(string.Format("{0}[@lang='{1}']", name, language.Replace("'", ""))) ?? element.SelectSingleNode(name));
        }

        private static byte[] Zip(XmlElement show, string language)
        {
            var buffer = new MemoryStream();
            using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
            {
                AddEntry(zip, language + ".xml", w => {
                    w.WriteStartElement("Data");
                    var title = Text(show, "title", language);
                    // The series record holds only id, Language, Overview and SeriesName, a small
                    // part of what TheTVDB gives, such as the first-aired date, network and genre.
                    w.WriteStartElement("Series");
                    w.WriteElementString("id", show.GetAttribute("id"));
                    w.WriteElementString("Language", title.GetAttribute("lang"));
                    w.WriteElementString("Overview", Text(show, "overview", language).InnerText);
                    w.WriteElementString("SeriesName", title.InnerText);
                    w.WriteEndElement();
                    foreach (XmlElement episode in show.SelectNodes("season/episode"))
                        WriteEpisode(w, episode, language);
                    w.WriteEndElement();
                });
                AddEntry(zip, "banners.xml", w => {
                    w.WriteStartElement("Banners");
                    int id = 1;
                    foreach (XmlElement banner in show.SelectNodes("banner"))
                    {
                        w.WriteStartElement("Banner");
                        // Banner ids count from 1 within each series zip, so they repeat from one
                        // series to the next, unlike TheTVDB's own banner ids.
                        w.WriteElementString("id", (id++).ToString());
                        w.WriteElementString("BannerPath", banner.InnerText);
                        w.WriteElementString("BannerType", banner.GetAttribute("type"));
                        if (banner.HasAttribute("season"))
                            w.WriteElementString("Season", banner.GetAttribute("season"));
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                });
                // actors.xml always holds an empty Actors element, whereas TheTVDB lists the
                // series' actors there.
                AddEntry(zip, "actors.xml", w => w.WriteElementString("Actors", string.Empty));
            }
            return buffer.ToArray();
        }

        private static void AddEntry(ZipArchive zip, string name, Action<XmlWriter> write)
        {
            var bytes = Xml(write);
            using (var stream = zip.CreateEntry(name).Open())
                stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The fields in TheTVDB's order: seasonid comes after SeasonNumber and filename.
        /// </summary>
        private static void WriteEpisode(XmlWriter w, XmlElement episode, string language)
        {
            var season = (XmlElement)episode.ParentNode;
            var show = (XmlElement)season.ParentNode;
            // Only these ten fields are written; TheTVDB's episode records carry more, such as the
            // first-aired date, the director and the writer.
            w.WriteStartElement("Episode");
            w.WriteElementString("id", episode.GetAttribute("id"));
            w.WriteElementString("EpisodeName", Text(episode, "title", language).InnerText);
            w.WriteElementString("EpisodeNumber", episode.GetAttribute("number"));
            w.WriteElementString("Language", Text(episode, "title", language).GetAttribute("lang"));
            w.WriteElementString("Overview", Text(episode, "overview", language).InnerText);
            w.WriteElementString("SeasonNumber", season.GetAttribute("number"));
            w.WriteElementString("filename", EpisodeImage(episode));
            w.WriteElementString("lastupdated", episode.GetAttribute("updated"));
            w.WriteElementString("seasonid", season.GetAttribute("id"));
            w.WriteElementString("seriesid", show.GetAttribute("id"));
            w.WriteEndElement();
        }

        private static string EpisodeImage(XmlElement episode)
        {
            return string.Format("episodes/{0}/{1}.jpg", ((XmlElement)episode.ParentNode.ParentNode).GetAttribute("id"), episode.GetAttribute("id"));
        }

        private static byte[] Xml(Action<XmlWriter> write)
        {
            var buffer = new MemoryStream();
            using (var w = XmlWriter.Create(buffer, new XmlWriterSettings { Encoding = Utf8, Indent = true }))
            {
                w.WriteStartDocument();
                write(w);
                w.WriteEndDocument();
            }
            return buffer.ToArray();
        }

        private static bool SendXml(HttpListenerContext context, Action<XmlWriter> write)
        {
            WebServer.Send(context, 200, "text/xml", Xml(write));
            return true;
        }

        private static bool NotFound(HttpListenerContext context)
        {
            WebServer.Send(context, 404, "text/plain", "not found");
            return true;
        }
    }
}
