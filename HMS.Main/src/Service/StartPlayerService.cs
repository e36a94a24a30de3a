using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using HomeMedia_Main.logging;
using RESTService;

namespace HMS.Main.Service
{
    /// <summary>
    /// /play/{movie|episode|track}/{id}: starts the file (of a movie, its first file) on the
    /// server: with the player PlayerRetriever has for that kind when its program exists, else
    /// with Windows Media Player when StartWMP (so the WMP remote controls it), else with the
    /// program the system opens the file with.
    /// </summary>
    public class StartPlayerService : IRESTService
    {
        private static readonly Regex PlayPath = new Regex(@"^/play/(movie|episode|track)/(\d{1,9})$", RegexOptions.IgnoreCase);

        private static readonly Dictionary<string, string> Players = new Dictionary<string, string>
        {
            { "movie", PlayerRetriever.MOVIE_PLAYER },
            { "episode", PlayerRetriever.SERIES_PLAYER },
            { "track", PlayerRetriever.MUSIC_PLAYER }
        };

        /// <summary>
        /// Set by the service program: true when the WMP remote is there.
        /// </summary>
        public static bool StartWMP { get; set; }

        public bool HandleRequest(string httpRequest, int from, int to, Socket client)
        {
            var match = PlayPath.Match(HttpUtil.GetPath(httpRequest));
            if (!match.Success)
                return false;

            var kind = match.Groups[1].Value.ToLowerInvariant();
            string path;
            if (!ServiceUtil.TryGetFilePath(kind, int.Parse(match.Groups[2].Value), client, out path))
                return true;

            var player = PlayerRetriever.GetPlayers().First(p => p.Name == Players[kind]);
            // Quoting keeps a path with spaces as one argument.
            var arguments = string.Format("\"{0}\"", path);
            try
            {
                if (!string.IsNullOrEmpty(player.Path) && File.Exists(player.Path))
                    Process.Start(player.Path, arguments);
                else if (StartWMP)
                    Process.Start("wmplayer.exe", arguments);
                else
                    Process.Start(path);
            }
            catch (Win32Exception exc)
            {
                ErrorLogger.Log("StartPlayerService.HandleRequest(); " + path + " could not be started", exc);
                HttpUtil.SendStatus(client, "500 Internal Server Error");
                return true;
            }

            HttpUtil.SendXml(client, new XElement("play", new XElement("file", path)));
            return true;
        }
    }
}
