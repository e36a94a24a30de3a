// Part of the online-services stand-in (see Program.cs): the backdrop site's search API, under
// /htbackdrops.
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace WebServices
{
    /// <summary>
    /// /htbackdrops/api/{key}/searchXML?keywords=&amp;default_operator=and|or&amp;cid=, answered in
    /// XML from data/htbackdrops/images.xml: the images of the category whose artist name holds
    /// every (and) or any (or) keyword. The images, /htbackdrops/api/{key}/download/{id}/fullsize
    /// and /thumbnail, are the placeholder image.
    /// </summary>
    public class HtbackdropsEndpoint : IEndpoint
    {
        private static readonly Regex SearchPath = new Regex(@"^/htbackdrops/api/[^/]+/searchXML$");
        private static readonly Regex DownloadPath = new Regex(@"^/htbackdrops/api/[^/]+/download/(\d+)/(?:fullsize|thumbnail)$");

        public bool Handle(HttpListenerContext context, Data data)
        {
            var request = context.Request;
            if (!request.Url.AbsolutePath.StartsWith("/htbackdrops/"))
                return false;
            var download = DownloadPath.Match(request.Url.AbsolutePath);
            if (download.Success)
                return WebServer.SendImage(context, data, data.Xml("htbackdrops/images.xml").SelectNodes("/images/image").Cast<XmlElement>().Any(i => i.GetAttribute("id") == download.Groups[1].Value));
            if (!SearchPath.IsMatch(request.Url.AbsolutePath))
            {
                WebServer.Send(context, 404, "text/plain", "not found");
                return true;
            }

            var keywords = Words(request.QueryString["keywords"]);
            var any = request.QueryString["default_operator"] == "or";
            var category = request.QueryString["cid"];
            var found = data.Xml("htbackdrops/images.xml").SelectNodes("/images/image").Cast<XmlElement>()
                .Where(i => string.IsNullOrEmpty(category) || i.GetAttribute("category") == category)
                .Where(i =>
                {
                    var name = Words(i.GetAttribute("name"));
                    return keywords.Length > 0 && (any ? keywords.Any(name.Contains) : keywords.All(name.Contains));
                });

            var answer = new XElement("search", new XElement("images", found.Select(i => new XElement("image",
                new XElement("id", i.GetAttribute("id")),
                new XElement("title", i.GetAttribute("title")),
                new XElement("mb_name", i.GetAttribute("name")),
                new XElement("cid", i.GetAttribute("category"))))));
            WebServer.Send(context, 200, "text/xml", new XDeclaration("1.0", "utf-8", null) + Environment.NewLine + answer);
            return true;
        }

        private static string[] Words(string text)
        {
            return Regex.Split((text ?? string.Empty).ToLowerInvariant(), @"\W+").Where(w => w.Length > 0).ToArray();
        }
    }
}
