using System;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web;
using RESTService;

namespace HMS.Main.Service
{
    /// <summary>
    /// /file/{movie|episode|track}/{id}: the bytes of the file (of a movie, its first file).
    /// With a byte range (Range: bytes=from-to, read as long) it answers 206 with that part, so
    /// a player can stream and seek; a range that starts past the end gets 416.
    /// </summary>
    public class FileService : IRESTService
    {
        private static readonly Regex FilePath = new Regex(@"^/file/(movie|episode|track)/(\d{1,9})$", RegexOptions.IgnoreCase);

        public bool HandleRequest(string httpRequest, int from, int to, Socket client)
        {
            var match = FilePath.Match(HttpUtil.GetPath(httpRequest));
            if (!match.Success)
                return false;

            string path;
            if (ServiceUtil.TryGetFilePath(match.Groups[1].Value, int.Parse(match.Groups[2].Value), client, out path))
            {
                // from and to end at 2 GiB; a large movie's range is read again as long.
                long start, end;
                HttpUtil.GetRange(httpRequest, out start, out end);
                SendFile(client, path, start, end);
            }
            return true;
        }

        private static void SendFile(Socket client, string path, long from, long to)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                long length = stream.Length, start = 0, end = length - 1;
                bool partial = from >= 0 || to >= 0;
                if (from >= 0)
                {
                    start = from;
                    if (to >= 0 && to < end)
                        end = to;
                }
                else if (to >= 0)
                {
                    // bytes=-n: the last n bytes
                    start = Math.Max(0, length - to);
                }

                if (partial && (start >= length || start > end))
                {
                    HttpUtil.SendHeader(client, "416 Range Not Satisfiable", "text/plain", 0, "Content-Range: bytes */" + length);
                    return;
                }

                var contentRange = string.Format("Content-Range: bytes {0}-{1}/{2}", start, end, length);
                HttpUtil.SendHeader(client, partial ? "206 Partial Content" : "200 OK", MimeMapping.GetMimeMapping(path), end - start + 1,
                    partial ? new[] { "Accept-Ranges: bytes", contentRange } : new[] { "Accept-Ranges: bytes" });

                stream.Position = start;
                var buffer = new byte[65536];
                try
                {
                    for (long left = end - start + 1; left > 0; )
                    {
                        int count = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                        if (count <= 0)
                            break;
                        client.Send(buffer, count, SocketFlags.None);
                        left -= count;
                    }
                }
                catch (SocketException)
                {
                    // The client closed the connection, as a player does when it seeks.
                }
            }
        }
    }
}
