/*
 * Keeps all interface texts in public static string fields and swaps them between English and a
 * translation loaded from an XML file. On the first Apply, English() records every string field's
 * declared value through reflection. Each Apply restores those values before overlaying the texts
 * of the requested file, so texts missing from a file remain English. LoadLanguage applies the
 * saved choice, ChangeLanguageTo applies and saves a new one, and GetLanguageList offers English
 * plus one entry per file found. Code that has already read a field keeps the old text until it
 * reads the field again after Apply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using HomeMedia_Main.logging;

namespace HomeMedia_Main.language
{
    /// <summary>
    /// Every interface text, as a public static string field holding the English text until a
    /// language file is loaded. A language file lies in the language folder beside the programs as
    /// &lt;code&gt;.xml, in the format TranslatorHelper exports:
    /// &lt;resources&gt;&lt;string name="Field"&gt;text&lt;/string&gt;&lt;/resources&gt;.
    /// </summary>
    public static class Internationalization
    {
        /// <summary>
        /// Each field's name is the name attribute a language file uses to replace it, and the text
        /// given here is what English() records as the fallback.
        /// </summary>
        public static string Album_Found_Plural = "{0} Albums found.";
        public static string All_File_Filter = "All Files";
        public static string All_Genres = "All Genres";
        public static string All_Languages = "All Languages";
        public static string Allow_Connection = "Allow connection";
        public static string Allow_Connection_Msg = "Do you want to allow connection for {0} (IP: {1})?";
        public static string Artist_Found_Plural = "{0} Artists found.";
        public static string Audio_File_Filter = "Common Audio Files";
        public static string Browse = "Browse";
        public static string Cancel = "Cancel";
        public static string Database_Check_Completed = "Database check completed.";
        public static string Database_Update_Completed = "Database update completed.";
        public static string Delete_From_Database = "Deleting {0} from database";
        public static string Disabled = "Disabled";
        public static string Episode_Found_Plural = "{0} Episodes found.";
        public static string Error = "Error";
        public static string Error_Empty_Artist = "No artist";
        public static string Error_Empty_Artist_Msg = "Please choose an artist or enter the name of a new one.";
        public static string Error_Empty_Genre = "No genre";
        public static string Error_Empty_Genre_Msg = "Please enter the name of the genre.";
        public static string Error_Empty_Name = "No name";
        public static string Error_Empty_Name_Msg = "Please enter a name.";
        public static string Error_Empty_Title = "No title";
        public static string Error_Empty_Title_Msg = "Please enter a title.";
        public static string Error_Extension = "Invalid extension";
        public static string Error_Extension_Not_Valid = "The extension must look like *.ext";
        public static string Error_File_In_DB = "The file is already in the database";
        public static string Error_Folderlist = "The list of folders could not be read.";
        public static string Error_Ignore_Exists = "The word is already in the list";
        public static string Error_MatchMakerList = "The matchmaker list could not be read.";
        public static string Error_Match_Exists = "The title is already matched";
        public static string Error_No_Matches = "No matches for {0}.";
        public static string Error_Occurred = "An error occurred";
        public static string Error_Parse_Failed = "The file name could not be parsed";
        public static string Error_Path = "Invalid path";
        public static string Error_Path_Exists = "The path is already in the list";
        public static string Error_Path_Not_Exist = "The path does not exist.";
        public static string Error_Port = "Invalid port";
        public static string Error_Port_inuse = "The port is already in use.";
        public static string Error_Port_numerical = "The port must be a number.";
        public static string Error_Port_range = "The port must lie between 1 and 65535.";
        public static string Error_Regex_Contain = "The pattern must contain <series>, <season> and <episode>.";
        public static string Error_Regex_Exists = "The pattern is already in the list";
        public static string Error_Regex_Not_Valid = "Invalid pattern";
        public static string Error_Season_Not_Found = "Season {0} of {1} not found.";
        public static string Error_Service_notstarted = "The service could not be started.";
        public static string Error_TV_Series_Not_Found = "TV series {0} not found.";
        public static string Error_TheTVDB = "TheTVDB could not be reached.";
        public static string Error_Too_Many_Matches = "{0} matches for {1} => Could not grab movie information.";
        public static string Error_Track_Contain = "Please enter a title and a track number.";
        public static string Error_Track_Invalid = "Invalid track";
        public static string Error_Track_Path = "Every track needs a file.";
        public static string Error_Update_Failed = "Update failed:";
        public static string Exe_File_Filter = "Exe Files";
        public static string Fetching_Info = "Fetching information";
        public static string File_Found = "1 file found.";
        public static string File_Found_Plural = "{0} files found.";
        public static string Grabbing = "Grabbing...";
        public static string Grabbing_Images = "Grabbing images";
        public static string Grabbing_Language = "Grabbing languages";
        public static string Grabbing_TV_Series_Episodes = "Grabbing TV series episodes";
        public static string Grabbing_TV_Series_Info = "Grabbing TV series information";
        public static string Grabbing_Track_Info = "Grabbing track information";
        public static string Hours = "hours";
        public static string Info_Add_Album = "Do you want to add album '{0}' to artist '{1}'?";
        public static string Info_Drag_Drop = "Drag and drop";
        public static string Info_Episode_Exists = "The episode is already in the database";
        public static string Info_Merge_Album = "Do you want to merge album '{0}' with album '{1}'?";
        public static string Info_Merge_Artist = "Do you want to merge the artist '{0}' with artist '{1}'?";
        public static string Info_Name_In_List = "The name is already in the list";
        public static string Info_New_Version = "A new version is available";
        public static string Info_Nothing_Found = "Nothing found";
        public static string Info_Track_Exists = "The track is already in the database";
        public static string JPG_File_Filter = "JPEG Images";
        public static string Loading = "Loading...";
        public static string Loading_Artists = "Loading artists";
        public static string Loading_TV_Series = "Loading TV series";
        public static string Manage_Genres = "Manage genres";
        public static string Milliseconds = "milliseconds";
        public static string Minutes = "minutes";
        public static string Movie_Found_Plural = "{0} Movies found.";
        public static string Movie_Scan_Step_1 = "Step 1: removing movies whose files are gone";
        public static string Movie_Scan_Step_2 = "Step 2: adding new movie files";
        public static string Music_Scan_Step_1 = "Step 1: removing tracks whose files are gone";
        public static string Music_Scan_Step_2 = "Step 2: adding new music files";
        public static string Parsed_Episode = "Parsed episode";
        public static string Parsed_Movie_Title = "Parsed movie title";
        public static string Parsed_Track = "Parsed track";
        public static string Path_Not_Exists = "Path does not exist:";
        public static string Port_Service = "Port";
        public static string Restart_HomeMedia_Service = "Restart HomeMedia Service";
        public static string Restart_HomeMedia_Service_Msg = "The new port is used after a restart of the service. Restart now?";
        public static string Restart_Service = "Restarting service";
        public static string Running = "Running";
        public static string Saving_Server_Time = "Saving server time";
        public static string Scan = "Scan";
        public static string Scan_Completed = "Scan completed in {0}.";
        public static string Searching = "Searching {0}";
        public static string Season = "Season";
        public static string Season_Found_Plural = "{0} Seasons found.";
        public static string Seconds = "seconds";
        public static string Service_Balloon = "HomeMedia Service is still running.";
        public static string Service_Balloon_Exit = "Exit";
        public static string Service_Balloon_Show = "Show";
        public static string Star_Plural = "{0} Stars";
        public static string Started_Service = "Service started";
        public static string Starting_Scan = "Starting scan";
        public static string Stopped = "Stopped";
        public static string Stopped_Service = "Service stopped";
        public static string TV_Series_Found_Plural = "{0} TV Series found.";
        public static string TV_Series_Scan_Step_1 = "Step 1: removing episodes whose files are gone";
        public static string TV_Series_Scan_Step_2 = "Step 2: updating TV series from TheTVDB";
        public static string TV_Series_Scan_Step_3 = "Step 3: adding new episode files";
        public static string Track_Found_Plural = "{0} Tracks found.";
        public static string Updating = "Updating...";
        public static string Updating_Database = "Updating database";
        public static string Video_File_Filter = "Common Video Files";
        public static string Warning_Delete_Genre = "Deleting genre";
        public static string Warning_Delete_Item = "Delete";
        public static string Warning_Delete_Item_Msg = "Do you really want to delete the selected items?";

        /// <summary>
        /// The code of the built-in language, which needs no file and is always in GetLanguageList.
        /// </summary>
        private const string ENGLISH = "en";

        /// <summary>
        /// Serializes Apply, so two language switches cannot interleave their field writes.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Maps each field to its English text; filled once, lazily, and never changed afterwards.
        /// </summary>
        private static Dictionary<FieldInfo, string> _english;
        /// <summary>
        /// Code of the language the fields now hold; it stays ENGLISH when a file is missing or
        /// fails to load.
        /// </summary>
        private static string _current = ENGLISH;

        private static string LanguageFolder
        {
            // The folder beside the programs' base directory, so code "de" is looked up as
            // <base>\language\de.xml.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "language"); }
        }

        /// <summary>
        /// Loads the language chosen last time.
        /// </summary>
        public static void LoadLanguage()
        {
            // Falls back to English if reading the setting throws; a null or empty saved code also
            // gives English in Apply.
            string code = ENGLISH;
            try { code = Properties.Settings.Default.LANGUAGE; }
            catch (Exception ex) { ErrorLogger.Log("Internationalization.LoadLanguage()", ex); }
            // Read errors are only logged, so a failed read still applies English.
            Apply(code);
        }

        /// <summary>
        /// The short code of the current language, a key of GetLanguageList().
        /// </summary>
        public static string GetLanguage()
        {
            // Only ENGLISH or a code whose file loaded without error is ever stored here.
            return _current;
        }

        /// <summary>
        /// Short code to display name: English and one entry for each language file.
        /// </summary>
        public static SortedDictionary<string, string> GetLanguageList()
        {
            // English is added first, so an en.xml file fails the ContainsKey check and is never
            // listed twice; entries are ordered by code, not by display name.
            var list = new SortedDictionary<string, string> { { ENGLISH, "English" } };
            try
            {
                if (Directory.Exists(LanguageFolder))
                {
                    // Only the file name matters: "fr.xml" yields code "fr" with that culture's
                    // native name, and a name that is no known culture is shown as the bare code.
                    foreach (var file in Directory.GetFiles(LanguageFolder, "*.xml"))
                    {
                        var code = Path.GetFileNameWithoutExtension(file);
                        if (!list.ContainsKey(code))
                            list.Add(code, DisplayName(code));
                    }
                }
            }
            catch (Exception ex)
            {
                // An unreadable folder is logged and leaves only the entries gathered so far,
                // always including English.
                ErrorLogger.Log("Internationalization.GetLanguageList()", ex);
            }
            return list;
        }

        /// <summary>
        /// Loads the texts of the language shortName and keeps the choice for the next
        /// LoadLanguage(). An unknown code or a missing file gives English.
        /// </summary>
        public static void ChangeLanguageTo(string shortName)
        {
            // Apply runs before saving, so the saved code reflects what actually loaded.
            Apply(shortName);
            try
            {
                // Saves _current, not shortName, so a code whose file is missing or broken is
                // stored as English.
                Properties.Settings.Default.LANGUAGE = _current;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Internationalization.ChangeLanguageTo(shortName)", ex);
            }
        }

        private static void Apply(string code)
        {
            lock (_lock)
            {
                // English() runs before any field is overwritten, so its first call captures the
                // declared English texts.
                var fields = English();
                // Resetting to English first means a switch from one translation to another leaves
                // no text of the old one behind.
                foreach (var pair in fields)
                    pair.Key.SetValue(null, pair.Value);
                _current = ENGLISH;

                // A null or empty code, like "en", stops here with every field in English.
                if (string.IsNullOrEmpty(code) || code == ENGLISH)
                    return;

                var file = Path.Combine(LanguageFolder, code + ".xml");
                // A missing file is not an error: the fields stay English and nothing is logged.
                if (!File.Exists(file))
                    return;

                try
                {
                    // With no resolver, external entities and DTDs referenced by the file are not
                    // fetched.
                    var doc = new XmlDocument { XmlResolver = null };
                    doc.Load(file);
                    // Only string elements directly under a resources root are read; other
                    // elements are ignored.
                    foreach (XmlElement text in doc.SelectNodes("/resources/string"))
                    {
                        // The name attribute picks the field. A missing or unknown name, or one
                        // naming a field absent from the English map, matches nothing and is
                        // skipped.
                        var field = typeof(Internationalization).GetField(text.GetAttribute("name"), BindingFlags.Public | BindingFlags.Static);
                        if (field != null && fields.ContainsKey(field))
                            field.SetValue(null, text.InnerText);
                    }
                    // Set only after every element is applied, so an exception leaves _current as
                    // ENGLISH.
                    _current = code;
                }
                catch (Exception ex)
                {
                    // A failure midway would leave a mix of languages, so every field is reset to
                    // English again before logging.
                    foreach (var pair in fields)
                        pair.Key.SetValue(null, pair.Value);
                    ErrorLogger.Log("Internationalization; the file 'language\\" + code + ".xml' could not be read", ex);
                }
            }
        }

        private static Dictionary<FieldInfo, string> English()
        {
            // Not locked itself, because it runs only inside Apply's lock.
            if (_english == null)
            {
                _english = new Dictionary<FieldInfo, string>();
                foreach (var field in typeof(Internationalization).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    // Only string fields are kept; private fields such as _current are already
                    // excluded by BindingFlags.Public.
                    if (field.FieldType == typeof(string))
                        _english.Add(field, (string)field.GetValue(null));
                }
            }
            return _english;
        }

        private static string DisplayName(string code)
        {
            // NativeName is the language's name in that language; a code that is no culture is
            // returned unchanged.
            try { return CultureInfo.GetCultureInfo(code).NativeName; }
            catch (CultureNotFoundException) { return code; }
        }
    }
}
