using System.IO;
using System.Linq;
using System.Net.Sockets;
using HomeMedia_Main.Common_Files;
using RESTService;

namespace HMS.Main.Service
{
    /// <summary>
    /// What the media services share: the check that a database can answer, and the file of a
    /// movie, an episode or a track.
    /// </summary>
    internal static class ServiceUtil
    {
        /// <summary>
        /// True when the database is connected; else answers 503, since the window connects the
        /// databases only after the host has started.
        /// </summary>
        public static bool IsReady(XmlDatabase database, Socket client)
        {
            if (database != null && database.IsConnected)
                return true;

            HttpUtil.SendStatus(client, "503 Service Unavailable");
            return false;
        }

        /// <summary>
        /// The file of the movie, episode or track (kind) with that id: for a movie its first
        /// file, the start of a movie kept in parts. False, with the answer written (503 or 404),
        /// when the database is not connected or there is no such file.
        /// </summary>
        public static bool TryGetFilePath(string kind, int id, Socket client, out string path)
        {
            path = null;
            switch (kind.ToLowerInvariant())
            {
                case "movie":
                    if (!IsReady(MovieService.MovieDatabase, client))
                        return false;
                    var movie = MovieService.MovieDatabase.GetMovies().FirstOrDefault(m => m.Id == id);
                    if (movie != null && movie.Files.Count > 0)
                        path = movie.Files[0].Path;
                    break;
                case "episode":
                    if (!IsReady(SeriesService.SeriesDatabase, client))
                        return false;
                    var episode = SeriesService.SeriesDatabase.GetEpisode(id);
                    if (episode != null)
                        path = episode.Path;
                    break;
                case "track":
                    if (!IsReady(MusicService.MusicDatabase, client))
                        return false;
                    var track = MusicService.MusicDatabase.GetTrack(id);
                    if (track != null)
                        path = track.Path;
                    break;
            }

            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                return true;

            HttpUtil.SendStatus(client, "404 Not Found");
            return false;
        }
    }
}
