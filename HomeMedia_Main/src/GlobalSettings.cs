using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Xml;
using HomeMedia_Main.logging;

namespace HomeMedia_Main
{
    /// <summary>
    /// Values shared by every HomeMedia program: the version, the folders beside the programs,
    /// the grab timeouts and the default lists of the settings.
    /// </summary>
    public static class GlobalSettings
    {
        /// <summary>
        /// Compared part by part, as numbers, with the version that HtmlUtil.GetOnlineVersion returns.
        /// </summary>
        public const string VERSION = "1.0.0";

        /// <summary>
        /// Milliseconds a lookup of online information may take.
        /// </summary>
        public const int GRAB_INFO_TIMEOUT = 30000;

        /// <summary>
        /// Milliseconds a lookup of online images may take.
        /// </summary>
        public const int GRAB_IMAGE_TIMEOUT = 60000;

        public const string IGNORELIST_COMMENT = "Words left out of movie titles: <file> for titles taken from file names, <folder> for titles taken from folder names";

        private static readonly string ProgramFolder = AppDomain.CurrentDomain.BaseDirectory;

        public static readonly string INFO_FOLDER = Path.Combine(ProgramFolder, "info");
        public static readonly string DATABASE_FOLDER = Path.Combine(ProgramFolder, "database");
        public static readonly string THUMBS_FOLDER = Path.Combine(ProgramFolder, "thumbs");
        public static readonly string LOG_FOLDER = Path.Combine(ProgramFolder, "log");

        /// <summary>
        /// Days a log file is kept after its last change.
        /// </summary>
        private const int LOG_DAYS = 30;

        /// <summary>
        /// Deletes the log files that were not written for LOG_DAYS days.
        /// </summary>
        public static void ClearLogFolder()
        {
            try
            {
                if (!Directory.Exists(LOG_FOLDER))
                    return;

                foreach (var file in Directory.GetFiles(LOG_FOLDER, "*.log"))
                {
                    if (File.GetLastWriteTime(file) < DateTime.Now.AddDays(-LOG_DAYS))
                        File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("GlobalSettings.ClearLogFolder()", ex);
            }
        }

        public static List<string> GetDefaultFileIgnoreList()
        {
            return new List<string> { "dvdrip", "xvid", "divx", "x264", "h264", "bluray", "brrip", "hdtv", "720p", "1080p", "ac3", "dts", "cd1", "cd2" };
        }

        public static List<string> GetDefaultFolderIgnoreList()
        {
            return new List<string> { "dvdrip", "xvid", "divx", "x264", "bluray", "720p", "1080p" };
        }

        /// <summary>
        /// Writes info\ignorelist.xml with the default file and folder words.
        /// </summary>
        public static void CreateDefaultIgnoreList()
        {
            try
            {
                if (!Directory.Exists(INFO_FOLDER))
                    Directory.CreateDirectory(INFO_FOLDER);

                using (var writer = new XmlTextWriter(Path.Combine(INFO_FOLDER, "ignorelist.xml"), Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    writer.WriteComment(IGNORELIST_COMMENT);
                    writer.WriteStartElement("ignorelist");
                    foreach (var word in GetDefaultFileIgnoreList())
                        writer.WriteElementString("file", word);
                    foreach (var word in GetDefaultFolderIgnoreList())
                        writer.WriteElementString("folder", word);
                    writer.WriteEndElement();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("GlobalSettings.CreateDefaultIgnoreList()", ex);
            }
        }

        /// <summary>
        /// Episode file-name patterns: regular expressions, matched on the file name ignoring case,
        /// in which &lt;series&gt;, &lt;season&gt; and &lt;episode&gt; (and the optional
        /// &lt;title&gt; and &lt;extension&gt;) stand for the parts of the name.
        /// </summary>
        public static StringCollection GetDefaultRegex()
        {
            return new StringCollection
            {
                "<series>.s<season>e<episode>.<title>.<extension>",
                "<series>.s<season>e<episode>.<extension>",
                "<series>.<season>x<episode>.<title>.<extension>",
                "<series>.<season>x<episode>.<extension>"
            };
        }
    }
}
