using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace RESTService
{
    /// <summary>
    /// Reading a request and writing an answer, for the host and its services.
    /// </summary>
    public static class HttpUtil
    {
        private static readonly Regex RangeHeader = new Regex(@"^Range:\s*bytes\s*=\s*(\d*)\s*-\s*(\d*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        /// <summary>
        /// The path of the request line, unescaped, without query and trailing slash ("/movie/3"
        /// for "GET /movie/3/?x=1 HTTP/1.1"); an empty string when the request has none.
        /// </summary>
        public static string GetPath(string httpRequest)
        {
            if (string.IsNullOrEmpty(httpRequest))
                return string.Empty;

            var end = httpRequest.IndexOf('\n');
            var parts = (end < 0 ? httpRequest : httpRequest.Substring(0, end)).Trim().Split(' ');
            if (parts.Length < 2)
                return string.Empty;

            var path = parts[1];
            var query = path.IndexOf('?');
            if (query >= 0)
                path = path.Substring(0, query);

            path = Uri.UnescapeDataString(path);
            return path.Length > 1 ? path.TrimEnd('/') : path;
        }

        /// <summary>
        /// The bounds of the request's byte range (Range: bytes=from-to), -1 where it gives none.
        /// </summary>
        public static void GetRange(string httpRequest, out long from, out long to)
        {
            from = to = -1;
            var range = RangeHeader.Match(httpRequest);
            if (range.Success)
            {
                if (!long.TryParse(range.Groups[1].Value, out from)) from = -1;
                if (!long.TryParse(range.Groups[2].Value, out to)) to = -1;
            }
        }

        /// <summary>
        /// Writes the status line and the headers of an answer whose body of contentLength bytes
        /// follows; headers are further "Name: value" lines.
        /// </summary>
        public static void SendHeader(Socket client, string status, string contentType, long contentLength, params string[] headers)
        {
            var header = new StringBuilder();
            header.Append("HTTP/1.1 ").Append(status).Append("\r\n");
            header.Append("Content-Type: ").Append(contentType).Append("\r\n");
            header.Append("Content-Length: ").Append(contentLength).Append("\r\n");
            foreach (var line in headers)
                header.Append(line).Append("\r\n");
            header.Append("Connection: close\r\n\r\n");
            client.Send(Encoding.ASCII.GetBytes(header.ToString()));
        }

        /// <summary>
        /// Writes a whole answer, status for example "200 OK".
        /// </summary>
        public static void Send(Socket client, string status, string contentType, byte[] body)
        {
            SendHeader(client, status, contentType, body.Length);
            client.Send(body);
        }

        /// <summary>
        /// Writes an answer whose body is the status itself, for example "404 Not Found".
        /// </summary>
        public static void SendStatus(Socket client, string status)
        {
            Send(client, status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(status));
        }

        /// <summary>
        /// Writes root as a UTF-8 XML answer (200 OK).
        /// </summary>
        public static void SendXml(Socket client, XElement root)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                    root.Save(writer);
                Send(client, "200 OK", "text/xml; charset=utf-8", stream.ToArray());
            }
        }
    }
}
