using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using HomeMedia_Main.logging;

namespace HomeMedia_Main.Movie_Files
{
    /// <summary>
    /// A movie file found on disk, and the title parsed from its name: the file name, or the
    /// folder name when FOLDER_IS_MOVIETITLE is set, without the words of info\ignorelist.xml
    /// (&lt;file&gt; or &lt;folder&gt; respectively). Equal by Path, ignoring case.
    /// </summary>
    public class FileModeMoviePath
    {
        private static readonly char[] Separators = { ' ', '.', '_', '-', '(', ')', '[', ']', '{', '}' };

        public string Path { get; private set; }

        public string ParsedMovieTitle { get; private set; }

        /// <summary>
        /// True after Parse() when nothing usable was left of the name.
        /// </summary>
        public bool HasParseFailed { get; private set; }

        public FileModeMoviePath(string path)
        {
            Path = path;
        }

        public void Parse()
        {
            bool folder = Properties.Settings.Default.FOLDER_IS_MOVIETITLE;
            // The code names paths with backslashes; both separators are taken here.
            var parts = (Path ?? string.Empty).Split('\\', '/');
            string name = parts[parts.Length - 1];
            if (folder)
            {
                name = parts.Length > 1 ? parts[parts.Length - 2] : string.Empty;
            }
            else if (name.LastIndexOf('.') > 0)
            {
                name = name.Remove(name.LastIndexOf('.'));
            }

            var ignore = GetIgnoreWords(folder ? "folder" : "file");
            var words = name.Split(Separators, StringSplitOptions.RemoveEmptyEntries)
                            .Where(w => !ignore.Contains(w.ToLowerInvariant()));
            ParsedMovieTitle = string.Join(" ", words);
            HasParseFailed = ParsedMovieTitle.Length == 0;
        }

        /// <summary>
        /// The words of one list of info\ignorelist.xml, lower-case; the default list when the
        /// file is missing or unreadable.
        /// </summary>
        private static HashSet<string> GetIgnoreWords(string list)
        {
            var file = System.IO.Path.Combine(GlobalSettings.INFO_FOLDER, "ignorelist.xml");
            try
            {
                if (System.IO.File.Exists(file))
                    return new HashSet<string>(XDocument.Load(file).Root.Elements(list).Select(e => e.Value.Trim().ToLowerInvariant()));
            }
            catch (Exception ex) when (ex is XmlException || ex is IOException)
            {
                ErrorLogger.Log("FileModeMoviePath.GetIgnoreWords(l); info\\ignorelist.xml could not be read", ex);
            }
            return new HashSet<string>(list == "folder" ? GlobalSettings.GetDefaultFolderIgnoreList() : GlobalSettings.GetDefaultFileIgnoreList());
        }

        public override bool Equals(object obj)
        {
            var other = obj as FileModeMoviePath;
            return other != null && string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (Path ?? string.Empty).ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
