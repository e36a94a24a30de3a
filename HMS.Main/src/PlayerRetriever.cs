/*
 * Keeps one path per media player in a small XML file under the info folder. Every read and write
 * runs under one lock, so a save's load, change and write cycle cannot interleave with another.
 * GetPlayers always returns the three fixed names in their set order, and SavePlayer rewrites the
 * whole file each time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using HomeMedia_Main;

namespace HMS.Main
{
    /// <summary>
    /// The players of the service, one for each kind of media, with their paths kept in
    /// info\players.xml.
    /// </summary>
    public static class PlayerRetriever
    {
        public const string MOVIE_PLAYER = "Movies";
        public const string SERIES_PLAYER = "Series";
        public const string MUSIC_PLAYER = "Music";

        private static readonly string[] Names = { MOVIE_PLAYER, SERIES_PLAYER, MUSIC_PLAYER };
        private static readonly object _lock = new object();

        private static string FilePath
        {
            get { return Path.Combine(GlobalSettings.INFO_FOLDER, "players.xml"); }
        }

        /// <summary>
        /// Every player with its saved path (empty when none is saved).
        /// </summary>
        public static IEnumerable<Player> GetPlayers()
        {
            lock (_lock)
            {
                var paths = Load();
                // Names missing from the file get an empty path. Entries in the file with other
                // names are not returned.
                return Names.Select(name => new Player(name, paths.ContainsKey(name) ? paths[name] : string.Empty)).ToList();
            }
        }

        public static void SavePlayer(Player player)
        {
            lock (_lock)
            {
                var paths = Load();
                // The other entries already in the file, even those with unknown names, are
                // written back unchanged. A null path is saved as empty.
                paths[player.Name] = player.Path ?? string.Empty;

                Directory.CreateDirectory(GlobalSettings.INFO_FOLDER);
                new XElement("players", paths.Select(p => new XElement("player", new XAttribute("name", p.Key), p.Value))).Save(FilePath);
            }
        }

        private static Dictionary<string, string> Load()
        {
            var paths = new Dictionary<string, string>();
            if (File.Exists(FilePath))
            {
                foreach (var element in XDocument.Load(FilePath).Root.Elements("player"))
                    paths[(string)element.Attribute("name")] = element.Value;
            }
            return paths;
        }
    }
}
