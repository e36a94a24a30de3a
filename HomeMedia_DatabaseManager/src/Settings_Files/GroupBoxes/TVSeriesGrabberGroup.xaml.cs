/*
 * Backs the TV series grabber panel with two independent parts. The language part lists the
 * languages cached in lang.xml and reads and writes SERIES_LANGUAGE through SeriesLanguage. It
 * refreshes that cache from TheTVDB on a background worker when the cache is empty, or on request.
 * The match part keeps a case-insensitive dictionary and an observable list holding the same
 * MatchMaker objects. It reloads both from matchmaker.xml whenever the panel is shown and rewrites
 * the whole file after every add or remove.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using HomeMedia_DatabaseManager.Common_Files;
using HomeMedia_DatabaseManager.Dialogs;
using HomeMedia_DatabaseManager.Properties;
using HomeMedia_DatabaseManager.Series_Files.Grabber;
using HomeMedia_DatabaseManager.Settings_Files.Objects;
using HomeMedia_Main;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;

namespace HomeMedia_DatabaseManager.Settings_Files.GroupBoxes
{
    /// <summary>
    /// The TV series grabber settings: the language of TheTVDB (SERIES_LANGUAGE, chosen from
    /// info\lang.xml, which TheTVDB.FetchLanguages writes) and the matchmaker list
    /// (info\matchmaker.xml, read and written as the series scan does).
    /// </summary>
    public partial class TVSeriesGrabberGroup : UserControl, INotifyPropertyChanged
    {
        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;

        public string SeriesLanguage
        {
            get { return Settings.Default.SERIES_LANGUAGE; }
            set
            {
                // Null comes from a list without the stored language: the stored one is kept.
                if (string.IsNullOrEmpty(value))
                    return;

                // Each choice is saved at once; there is no separate apply step.
                Settings.Default.SERIES_LANGUAGE = value;
                Settings.Default.Save();

                OnChanged("SeriesLanguage");
            }
        }

        private List<KeyValuePair<string, string>> _languages;
        /// <summary>
        /// Key: the abbreviation TheTVDB is asked with, Value: the name shown.
        /// </summary>
        public List<KeyValuePair<string, string>> Languages
        {
            get { return _languages; }
            private set
            {
                _languages = value;
                OnChanged("Languages");
                // SeriesLanguage is raised too, so its bindings re-read the stored language
                // against the new list.
                OnChanged("SeriesLanguage");
            }
        }

        /// <summary>
        /// The matches by lower-cased local title; the list shows the same entries.
        /// </summary>
        private Dictionary<string, MatchMaker> _matchMakerDict = new Dictionary<string, MatchMaker>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// The order of this list is the order written to the file.
        /// </summary>
        public ObservableCollection<MatchMaker> Matches { get; private set; }

        private MatchMaker _currentMatch;
        public MatchMaker CurrentMatch
        {
            get { return _currentMatch; }
            set
            {
                _currentMatch = value;
                OnChanged("CurrentMatch");
            }
        }
        #endregion

        public TVSeriesGrabberGroup()
        {
            InitializeComponent();
            Matches = new ObservableCollection<MatchMaker>();
            DataContext = this;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Hiding the panel does nothing.
                if (!(e.NewValue is bool) || !(bool)e.NewValue)
                    return;

                // The scan may have added matches since the panel was last shown
                LoadMatchMakerList();
                // Languages load once per control. The online fetch runs only when the cached file
                // gave none; refreshing after that needs the button.
                if (Languages == null || Languages.Count == 0)
                {
                    LoadLanguages();
                    if (Languages.Count == 0)
                        FetchLanguages();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("TVSeriesGrabberGroup.UserControl_IsVisibleChanged(s,e)", ex);
            }
        }

        #region Languages

        private void RefreshLangButton_Click(object sender, RoutedEventArgs e)
        {
            FetchLanguages();
        }

        /// <summary>
        /// Asks TheTVDB for its languages (written to info\lang.xml), then lists them.
        /// </summary>
        private void FetchLanguages()
        {
            try
            {
                BackgroundGrabWorker bg = new BackgroundGrabWorker(GlobalSettings.GRAB_INFO_TIMEOUT);
                bg.IsProgressIndeterminate = true;
                bg.ProgressTitle = bg.ProgressLabel = Internationalization.Grabbing_Language;
                bg.DoGrabbing += delegate(object s, DoWorkEventArgs args) { new TheTVDB().FetchLanguages(); };
                // LoadLanguages runs after every fetch, failed or not, so the list shows whatever
                // the file then holds.
                bg.GrabbingCompleted += delegate(object s, RunWorkerCompletedEventArgs args) { LoadLanguages(); };
                bg.StartGrabbing();
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("TVSeriesGrabberGroup.FetchLanguages()", ex);
            }
        }

        /// <summary>
        /// Lists the languages of info\lang.xml (&lt;Language&gt; with &lt;name&gt; and
        /// &lt;abbreviation&gt;) by name; none when the file is missing or unreadable.
        /// </summary>
        private void LoadLanguages()
        {
            var languages = new List<KeyValuePair<string, string>>();
            string file = GlobalSettings.INFO_FOLDER + "\\lang.xml";
            if (File.Exists(file))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // Without a resolver, no external entities or DTDs named in the file are
                    // fetched.
                    doc.XmlResolver = null;
                    doc.Load(file);
                    foreach (XmlNode node in doc.GetElementsByTagName("Language"))
                    {
                        XmlNode name = node.SelectSingleNode("name"), abbreviation = node.SelectSingleNode("abbreviation");
                        // A Language node lacking either child is skipped.
                        if (name != null && abbreviation != null)
                            languages.Add(new KeyValuePair<string, string>(abbreviation.InnerText, name.InnerText));
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("TVSeriesGrabberGroup.LoadLanguages(); An error occurred while trying to read the xml file 'info\\lang.xml'", ex);
                }
            }
            // The list is sorted by shown name in the user's culture, ignoring case. The setter
            // notifies both properties, even when a read error leaves the list empty.
            Languages = languages.OrderBy(l => l.Value, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        #endregion

        #region Match maker

        private void AddMatchButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MatchMakerDialog dialog = new MatchMakerDialog(_matchMakerDict);
                dialog.Owner = Application.Current.MainWindow;
                // A cancelled dialog, or a title already matched (compared ignoring case), adds
                // nothing.
                if (dialog.ShowDialog() != true || _matchMakerDict.ContainsKey(dialog.MatchResult.Title))
                    return;

                // The dictionary, the list and the file are changed together so that they keep the
                // same entries.
                _matchMakerDict.Add(dialog.MatchResult.Title, dialog.MatchResult);
                Matches.Add(dialog.MatchResult);
                SaveMatchMakerList();
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("TVSeriesGrabberGroup.AddMatchButton_Click(s,e)", ex);
            }
        }

        private void RemoveMatchButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CurrentMatch == null)
                    return;

                // The entry leaves the dictionary by title and the list by object. Both hold the
                // same instance, so they stay in step.
                _matchMakerDict.Remove(CurrentMatch.Title);
                Matches.Remove(CurrentMatch);
                SaveMatchMakerList();
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("TVSeriesGrabberGroup.RemoveMatchButton_Click(s,e)", ex);
            }
        }

        /// <summary>
        /// Every element with attributes title, id and onlineTitle is a match; an entry without a
        /// numeric id is skipped, and on a duplicate title the first entry wins.
        /// </summary>
        private void LoadMatchMakerList()
        {
            // Both collections are emptied first, so a missing file leaves an empty list.
            _matchMakerDict.Clear();
            Matches.Clear();

            string file = GlobalSettings.INFO_FOLDER + "\\matchmaker.xml";
            if (!File.Exists(file))
                return;

            using (XmlReader reader = XmlReader.Create(file))
            {
                try
                {
                    while (reader.Read())
                    {
                        // Any element with attributes is a candidate whatever its name, so the
                        // root element is read too when it has attributes.
                        if (reader.NodeType != XmlNodeType.Element || !reader.HasAttributes)
                            continue;

                        string title = reader.GetAttribute("title");
                        int onlineId;
                        // A missing or non-integer id skips the entry. onlineTitle may be absent
                        // and is then null.
                        if (title == null || !int.TryParse(reader.GetAttribute("id"), out onlineId) || _matchMakerDict.ContainsKey(title))
                            continue;

                        MatchMaker match = new MatchMaker(title, onlineId, reader.GetAttribute("onlineTitle"));
                        _matchMakerDict.Add(title, match);
                        Matches.Add(match);
                    }
                }
                catch (XmlException x)
                {
                    ErrorLogger.Log("TVSeriesGrabberGroup.LoadMatchMakerList(); An error occurred while trying to read the xml file 'info\\matchmaker.xml'", x);
                }
            }
        }

        private void SaveMatchMakerList()
        {
            if (!Directory.Exists(GlobalSettings.INFO_FOLDER))
                Directory.CreateDirectory(GlobalSettings.INFO_FOLDER);

            // The whole file is rebuilt from Matches on every save, in list order, replacing what
            // was there.
            using (XmlTextWriter writer = new XmlTextWriter(GlobalSettings.INFO_FOLDER + "\\matchmaker.xml", Encoding.UTF8))
            {
                try
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    writer.WriteStartElement("matchmaker");

                    foreach (MatchMaker m in Matches)
                    {
                        writer.WriteStartElement("match");
                        writer.WriteAttributeString("title", m.Title);
                        // Written in the form that LoadMatchMakerList parses back with
                        // int.TryParse.
                        writer.WriteAttributeString("id", m.OnlineId.ToString());
                        writer.WriteAttributeString("onlineTitle", m.OnlineTitle);
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.Flush();
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("TVSeriesGrabberGroup.SaveMatchMakerList(); An error occurred while trying to write to the xml file 'info\\matchmaker.xml'", ex);
                }
            }
        }

        #endregion

        public void OnChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
