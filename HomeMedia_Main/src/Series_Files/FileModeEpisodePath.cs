using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using HomeMedia_Main.Properties;

namespace HomeMedia_Main.Series_Files
{
    /// <summary>
    /// An episode file found on disk, and the series title, season, episode and episode title
    /// parsed from its name. Equal by Path, ignoring case.
    /// </summary>
    public class FileModeEpisodePath
    {
        public string Path { get; private set; }

        public string ParsedSeriesTitle { get; private set; }
        public int ParsedSeason { get; private set; }
        public int ParsedEpisode { get; private set; }
        public string ParsedEpisodeTitle { get; private set; }

        /// <summary>
        /// True after Parse() when no pattern fits the file name.
        /// </summary>
        public bool HasParseFailed { get; private set; }

        public FileModeEpisodePath(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Matches the file name with the patterns of EPISODE_REGEX, then (when BUILT_IN_REGEX is
        /// set) with GlobalSettings.GetDefaultRegex(); the first that fits the whole name wins.
        /// </summary>
        public void Parse()
        {
            // The code names paths with backslashes; both separators are taken here.
            var parts = (Path ?? string.Empty).Split('\\', '/');
            var name = parts[parts.Length - 1];

            var patterns = (Settings.Default.EPISODE_REGEX ?? new StringCollection()).Cast<string>();
            if (Settings.Default.BUILT_IN_REGEX)
                patterns = patterns.Concat(GlobalSettings.GetDefaultRegex().Cast<string>());

            foreach (var pattern in patterns)
            {
                var match = ToRegex(pattern).Match(name);
                if (match.Success)
                {
                    ParsedSeriesTitle = Clean(match.Groups["series"].Value);
                    ParsedSeason = int.Parse(match.Groups["season"].Value);
                    ParsedEpisode = int.Parse(match.Groups["episode"].Value);
                    ParsedEpisodeTitle = Clean(match.Groups["title"].Value);
                    HasParseFailed = false;
                    return;
                }
            }
            HasParseFailed = true;
        }

        /// <summary>
        /// The pattern as a regular expression over the whole name: &lt;series&gt; and
        /// &lt;title&gt; are text, &lt;season&gt; and &lt;episode&gt; digits, &lt;extension&gt;
        /// word characters. The '.' before &lt;extension&gt; is a dot, so that a title cannot end
        /// in the extension's first letters.
        /// </summary>
        private static Regex ToRegex(string pattern)
        {
            var expression = pattern.Replace(".<extension>", @"\.<extension>")
                                    .Replace("<series>", @"(?<series>.+?)")
                                    .Replace("<season>", @"(?<season>\d+)")
                                    .Replace("<episode>", @"(?<episode>\d+)")
                                    .Replace("<title>", @"(?<title>.+?)")
                                    .Replace("<extension>", @"(?<extension>\w+)");
            return new Regex("^" + expression + "$", RegexOptions.IgnoreCase);
        }

        private static string Clean(string text)
        {
            return text.Replace('.', ' ').Replace('_', ' ').Trim();
        }

        public override bool Equals(object obj)
        {
            var other = obj as FileModeEpisodePath;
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
