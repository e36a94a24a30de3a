// Part of the online-services stand-in (see Program.cs): YouTube's search page, which the
// Watcher reads to find a movie's trailer.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace WebServices
{
    /// <summary>
    /// /results?search_query=...: the videos of data/youtube.xml whose titles share words with the
    /// query, most shared words first, in the ytInitialData script of a search page.
    /// </summary>
    public class YoutubeEndpoint : IEndpoint
    {
        public bool Handle(HttpListenerContext context, Data data)
        {
            if (context.Request.Url.AbsolutePath != "/results")
                return false;

            var query = Words(context.Request.QueryString["search_query"] ?? string.Empty);
            var videos = data.Xml("youtube.xml").SelectNodes("/videos/video").Cast<XmlElement>()
                .Select(v => new { Id = v.GetAttribute("id"), Title = v.GetAttribute("title") })
                .Select(v => new { v.Id, v.Title, Score = Words(v.Title).Intersect(query).Count() })
                .Where(v => v.Score > 0)
                .OrderByDescending(v => v.Score);

            var items = string.Join(",", videos.Select(v => string.Format(
                "{{\"videoRenderer\":{{\"videoId\":\"{0}\",\"title\":{{\"runs\":[{{\"text\":\"{1}\"}}]}}}}}}",
                v.Id, Json(v.Title))));
            var page = "<!DOCTYPE html><html><head><title>YouTube</title></head><body><script>var ytInitialData = "
                + "{\"contents\":{\"twoColumnSearchResultsRenderer\":{\"primaryContents\":{\"sectionListRenderer\":"
                + "{\"contents\":[{\"itemSectionRenderer\":{\"contents\":[" + items + "]}}]}}}}};</script></body></html>";
            WebServer.Send(context, 200, "text/html", page);
            return true;
        }

        private static string[] Words(string text)
        {
            return Regex.Matches(text.ToLowerInvariant(), @"[\p{L}\p{N}]+").Cast<Match>().Select(m => m.Value).Distinct().ToArray();
        }

        private static string Json(string text)
        {
            var json = new StringBuilder();
            foreach (var c in text)
            {
                if (c == '"' || c == '\\' || c == '&' || c < ' ')
                    json.AppendFormat("\\u{0:x4}", (int)c);
                else
                    json.Append(c);
            }
            return json.ToString();
        }
    }
}
