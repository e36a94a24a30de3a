/*
 * Fetches TV series, episode, artwork and update data from TheTVDB's XML API and maps it into
 * OnlineSeries, OnlineSeason and OnlineEpisode objects. Most calls first make sure mirrors are
 * loaded. FetchMirrors sorts the mirror list into three lists by type bit and then records
 * ServerTime, and later requests pick a random mirror from the list for their kind: XML, banner or
 * zip. A full series record arrives as a zip whose XML entries FetchEpisodes and FetchBanners
 * parse into one OnlineSeries. Read loops poll the Cancel flag so a running fetch can be stopped
 * early.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using HomeMedia_DatabaseManager.Properties;
using HomeMedia_Main;
using HomeMedia_Main.logging;

namespace HomeMedia_DatabaseManager.Series_Files.Grabber
{
    /// <summary>
    /// http://www.thetvdb.com/wiki/index.php?title=Programmers_API
    /// </summary>
    public class TheTVDB
    {
        #region fields

        /// <summary>
        /// thetvdb api-key
        /// </summary>
        private const string API_KEY = "YOUR_THETVDB_API_KEY";
        /// <summary>
        /// Mirrors whose type mask has bit 1 set, used for XML requests. FetchMirrors fills this
        /// list together with the two below, and one Mirror object can sit in several lists.
        /// </summary>
        private List<Mirror> _xmlMirrors;
        /// <summary>
        /// Mirrors with bit 2 set; their path plus "/banners/" is put in front of image file names.
        /// </summary>
        private List<Mirror> _bannerMirrors;
        /// <summary>
        /// Mirrors with bit 4 set, used to download zipped full series records.
        /// </summary>
        private List<Mirror> _zipMirrors;
        /// <summary>
        /// Picks a random mirror index for each request. It is created anew whenever FetchMirrors
        /// runs.
        /// </summary>
        private Random _random;

        #endregion

        #region properties

        /// <summary>
        /// True only when all three mirror lists exist and are non-empty. If the mirror list lacks
        /// any one type, every caller runs FetchMirrors again and repeats the download each time.
        /// </summary>
        private bool Connected
        {
            get
            {
                return _xmlMirrors != null && _xmlMirrors.Count != 0 && _bannerMirrors != null
                       && _bannerMirrors.Count != 0 && _zipMirrors != null && _zipMirrors.Count != 0;
            }
        }

        /// <summary>
        /// Server time string from a Time element. GetCurrentServerTime sets it and
        /// GetUpdateInformation refreshes it; it stays null until one of them has read one.
        /// </summary>
        public string ServerTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Polled inside the read loops. Setting it makes a running fetch stop early, usually
        /// returning null or the object built so far.
        /// </summary>
        public bool Cancel
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Opens a reader over the URL with DTD processing set to Ignore, so a DOCTYPE declaration
        /// in a reply is skipped rather than processed.
        /// </summary>
        private static XmlTextReader CreateReader(string url)
        {
            XmlTextReader reader = new XmlTextReader(url);
            reader.DtdProcessing = DtdProcessing.Ignore;
            return reader;
        }

        #region Connecting

        /// <summary>
        /// Rebuilds all three mirror lists from mirrors.xml on the main THETVDB_URL, then reads the
        /// server time. Errors are logged and leave the lists partly or wholly empty, which keeps
        /// Connected false.
        /// </summary>
        private void FetchMirrors()
        {
            _xmlMirrors = new List<Mirror>();
            _bannerMirrors = new List<Mirror>();
            _zipMirrors = new List<Mirror>();
            _random = new Random();

            string uri = Settings.Default.THETVDB_URL + "/api/" + API_KEY + "/mirrors.xml";
            XmlReader reader = CreateReader(uri);
            if (Cancel)
                return;

            try
            {
                // Placeholder so that a typemask seen before any mirrorpath has an object to write
                // to.
                Mirror mirror = new Mirror();
                while (reader.Read())
                {
                    if (Cancel)
                        return;
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name.Equals("mirrorpath"))
                        {
                            // Moves to the text node inside the element, so reader.Value is that
                            // text.
                            reader.Read();
                            mirror = new Mirror();
                            mirror.MirrorPath = reader.Value;
                        }
                        else if (reader.Name.Equals("typemask"))
                        {
                            reader.Read();
                            // Each typemask applies to the mirror from the latest mirrorpath. A
                            // value of 7 puts the mirror in all three lists, and 5 puts it in the
                            // XML and zip lists only. A non-numeric mask throws, which ends
                            // parsing through the catch below.
                            mirror.TypeMask = int.Parse(reader.Value);
                            if ((mirror.TypeMask & 1) == 1)
                            {
                                _xmlMirrors.Add(mirror);
                            }
                            if ((mirror.TypeMask & 2) == 2)
                            {
                                _bannerMirrors.Add(mirror);
                            }
                            if ((mirror.TypeMask & 4) == 4)
                            {
                                _zipMirrors.Add(mirror);
                            }
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException tae)
            {
                throw tae;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("TheTVDB.GetMirrors(); An error occurred while trying to fetch mirrors", ex);
            }
            finally
            {
                reader.Close();
            }
            // Runs once the mirror list has been read, including after a logged parse error.
            GetCurrentServerTime();
        }

        /// <summary>
        /// Reads the Time element from Updates.php with type=none, so ServerTime holds the server's
        /// current time.
        /// </summary>
        private void GetCurrentServerTime()
        {
            XmlReader reader = CreateReader(Settings.Default.THETVDB_URL + "/api/Updates.php?type=none");
            try
            {
                while (reader.Read())
                {
                    if (Cancel)
                        return;
                    if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Time"))
                    {
                        reader.Read();
                        ServerTime = reader.Value;
                    }
                }
            }
            catch (System.Threading.ThreadAbortException tae)
            {
                throw tae;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("TheTVDB.GetCurrentServerTime(); An error occurred while trying to get the server time of theTVDB", ex);
            }
            finally
            {
                reader.Close();
            }
        }

        #endregion

        /// <summary>
        /// Copies the language list from a random XML mirror into lang.xml in the info folder,
        /// creating the folder first. Nothing happens when no XML mirror is known, and errors are
        /// only logged.
        /// </summary>
        public void FetchLanguages()
        {
            if (!Connected)
                FetchMirrors();
            if (_xmlMirrors.Count != 0)
            {
                int rand = _random.Next(_xmlMirrors.Count);
                XmlReader reader = null;
                XmlWriter writer = null;
                try
                {
                    if (!Directory.Exists(GlobalSettings.INFO_FOLDER))
                        Directory.CreateDirectory(GlobalSettings.INFO_FOLDER);
                    String url = String.Format("{0}/api/{1}/languages.xml", _xmlMirrors[rand].MirrorPath, API_KEY);
                    reader = CreateReader(url);
                    writer = XmlWriter.Create(GlobalSettings.INFO_FOLDER + "\\lang.xml");
                    // Copies the whole reply into the file, node by node.
                    writer.WriteNode(reader, true);
                    writer.Flush();
                    writer.Close();
                }
                catch (System.Threading.ThreadAbortException tae)
                {
                    throw tae;
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("TheTVDB.FetchLanguages(); An error occurred while trying to fetch languages", ex);
                }
                finally
                {
                    if (writer != null)
                        writer.Close();
                    if (reader != null)
                        reader.Close();
                }
            }
        }

        /// <summary>
        /// Searches series by name on the main THETVDB_URL rather than a mirror, so it does not
        /// need FetchMirrors. Each seriesid element starts a new OnlineSeries, and language,
        /// SeriesName and Overview fill the most recent one. Such elements before the first
        /// seriesid go into a placeholder that is never returned. Returns null on cancel or error.
        /// </summary>
        public List<OnlineSeries> GetSeries(string title)
        {
            List<OnlineSeries> series = new List<OnlineSeries>();
            // An empty language setting is replaced with "en" in the settings object itself, so
            // later calls see it too.
            if (String.IsNullOrEmpty(Settings.Default.SERIES_LANGUAGE))
            {
                Settings.Default.SERIES_LANGUAGE = "en";
            }
            XmlTextReader reader = null;
            OnlineSeries current = new OnlineSeries();
            try
            {
                String url = String.Format("{0}/api/GetSeries.php?seriesname={1}&language={2}",
                    Settings.Default.THETVDB_URL, Uri.EscapeDataString(title), Settings.Default.SERIES_LANGUAGE);
                reader = CreateReader(url);
                while (reader.Read())
                {
                    if (Cancel)
                        return null;
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "seriesid":
                                reader.Read();
                                current = new OnlineSeries();
                                // The object is added to the list when it is created, so fields
                                // read afterwards still reach the listed object.
                                current.SeriesId = Int32.Parse(reader.Value);
                                series.Add(current);
                                break;
                            case "language":
                                reader.Read();
                                current.Language = reader.Value;
                                break;
                            case "SeriesName":
                                reader.Read();
                                current.SeriesName = reader.Value;
                                break;
                            case "Overview":
                                reader.Read();
                                current.Overview = reader.Value;
                                break;
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException tae)
            {
                throw tae;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("TheTVDB.GetSeries(t); An error occurred while trying to get series results", ex);
                return null;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return series;
        }

        /// <summary>
        /// Downloads the zipped full record of one series, in the configured language, from a
        /// random zip mirror and merges its XML entries into one OnlineSeries. Returns null when no
        /// zip mirror is known, when the zip has no entry before actors.xml, on cancel or on error.
        /// </summary>
        public OnlineSeries GetSeries(int seriesId)
        {
            OnlineSeries result = null;
            if (!Connected)
                FetchMirrors();
            if (_zipMirrors.Count != 0)
            {
                if (String.IsNullOrEmpty(Settings.Default.SERIES_LANGUAGE))
                {
                    Settings.Default.SERIES_LANGUAGE = "en";
                }
                int rand = _random.Next(_zipMirrors.Count);
                String url = String.Format("{0}/api/{1}/series/{2}/all/{3}.zip",
                    _zipMirrors[rand].MirrorPath, API_KEY, seriesId, Settings.Default.SERIES_LANGUAGE);
                WebClient client = new WebClient();
                Stream stream = null;
                try
                {
                    client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
                    stream = client.OpenRead(url);
                    UTF8Encoding enc = new UTF8Encoding();
                    // The starting value only sizes the buffer; after that the variable holds the
                    // byte count of each read.
                    int bytesRead = 2048;
                    byte[] buffer = new byte[bytesRead];
                    ZipInputStream zipis = new ZipInputStream(stream);
                    StringBuilder sb = new StringBuilder();
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external references in the loaded XML are not fetched.
                    doc.XmlResolver = null;
                    ZipEntry entry;
                    while ((entry = zipis.GetNextEntry()) != null)
                    {
                        if (Cancel)
                            return null;

                        // Stops at actors.xml, so neither it nor any entry after it is read.
                        if (entry.Name.Equals("actors.xml"))
                            break;

                        // Created on the first entry that is processed, so a zip whose first entry
                        // is actors.xml returns null.
                        if (result == null)
                        {
                            result = new OnlineSeries();
                        }
                        // The whole entry is read before it is decoded, so a multi-byte UTF-8
                        // character split between two reads stays whole.
                        MemoryStream entryBytes = new MemoryStream();
                        while ((bytesRead = zipis.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            entryBytes.Write(buffer, 0, bytesRead);
                        }
                        sb.Append(enc.GetString(entryBytes.ToArray()));
                        doc.LoadXml(sb.ToString());
                        // Takes the children of the second top-level node, which is the root
                        // element when the entry starts with an XML declaration.
                        XmlNodeList nl = doc.FirstChild.NextSibling.ChildNodes;
                        // banners.xml supplies artwork, and every other entry is treated as series
                        // and episode data.
                        if (entry.Name.Equals("banners.xml"))
                        {
                            result = FetchBanners(result, nl);
                            
                        }
                        else
                        {
                            result = FetchEpisodes(result, nl);
                            
                        }
                        // Clears the builder so that the next entry is parsed on its own.
                        sb.Remove(0, sb.Length);
                    }

                }
                catch (System.Threading.ThreadAbortException tae)
                {
                    throw tae;
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("TheTVDB.GetSeriesEpisodes(s); An error occurred while trying to get the episodes of a series", ex);
                    return null;
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds artwork URLs from banners.xml, reading each banner node child by child. BannerPath
        /// must therefore come before BannerType and Season in that node, or empty strings are
        /// added. With mirror M and path P, the full URL is "M/banners/P" and the thumbnail is
        /// "M/banners/_cache/P".
        /// </summary>
        private OnlineSeries FetchBanners(OnlineSeries series, XmlNodeList nodes)
        {
            // Falls back to the main site when no banner mirror is known.
            String mirror = Settings.Default.THETVDB_URL + "/banners/";
            if (!Connected)
                FetchMirrors();
            if (_bannerMirrors.Count != 0)
            {
                Int32 rand = _random.Next(_bannerMirrors.Count);
                mirror = _bannerMirrors[rand].MirrorPath + "/banners/";
            }
            foreach (XmlNode node in nodes)
            {
                String banner = "", banner_thumb = "";
                foreach (XmlNode n in node.ChildNodes)
                {
                    if (Cancel)
                        return series;
                    switch (n.Name)
                    {
                        case "BannerPath":
                            banner = mirror + n.InnerText;
                            banner_thumb = String.Format("{0}_cache/{1}", mirror, n.InnerText);
                            continue;
                        case "BannerType":
                            // Banner types other than these three are ignored.
                            switch (n.InnerText)
                            {
                                case "fanart":
                                    series.Fanart.Add(banner);
                                    series.Fanart_Thumbs.Add(banner_thumb);
                                    break;
                                case "poster":
                                    series.Poster.Add(banner);
                                    series.Poster_Thumbs.Add(banner_thumb);
                                    break;
                                case "series":
                                    series.Banner.Add(banner);
                                    series.Banner_Thumbs.Add(banner_thumb);
                                    break;
                            }
                            continue;
                        // The season banner goes to the season that IndexOf finds, which relies on
                        // OnlineSeason's equality; with no match, the new season holding this
                        // banner is added. A non-numeric season number throws, and GetSeries
                        // catches that and returns null.
                        case "Season":
                            OnlineSeason s = new OnlineSeason();
                            s.Banner.Add(banner);
                            s.Banner_Thumbs.Add(banner_thumb);
                            s.Number = Int32.Parse(n.InnerText);
                            Int32 idx = series.Seasons.IndexOf(s);
                            if (idx != -1)
                            {
                                series.Seasons[idx].Banner.Add(banner);
                                series.Seasons[idx].Banner_Thumbs.Add(banner_thumb);
                            }
                            else
                            {
                                series.Seasons.Add(s);
                            }
                            break;
                    }
                }
            }
            return series;
        }

        /// <summary>
        /// Fills series fields from the Series node and files each Episode under its season. The
        /// episode is placed in a season as soon as its seasonid is read. Because that same object
        /// is stored, fields read afterwards still land on it.
        /// </summary>
        private OnlineSeries FetchEpisodes(OnlineSeries series, XmlNodeList nodes)
        {
            String mirror = Settings.Default.THETVDB_URL + "/banners/";
            if (!Connected)
                FetchMirrors();
            if (_bannerMirrors.Count != 0)
            {
                Int32 rand = _random.Next(_bannerMirrors.Count);
                mirror = _bannerMirrors[rand].MirrorPath + "/banners/";
            }
            foreach (XmlNode node in nodes)
            {
                if (node.Name.Equals("Series"))
                {
                    foreach (XmlNode n in node.ChildNodes)
                    {
                        if (Cancel)
                            return series;
                        switch (n.Name)
                        {
                            case "id":
                                series.SeriesId = Int32.Parse(n.InnerText);
                                break;
                            case "Language":
                                series.Language = n.InnerText;
                                break;
                            case "Overview":
                                series.Overview = n.InnerText;
                                break;
                            case "SeriesName":
                                series.SeriesName = n.InnerText;
                                break;
                        }
                    }
                }
                else if (node.Name.Equals("Episode"))
                {
                    OnlineEpisode episode = new OnlineEpisode();
                    episode.Series = series;
                    OnlineSeason season = new OnlineSeason();
                    foreach (XmlNode n in node.ChildNodes)
                    {
                        switch (n.Name)
                        {
                            case "id":
                                episode.EpisodeId = Int32.Parse(n.InnerText);
                                break;
                            case "EpisodeName":
                                episode.EpisodeName = n.InnerText;
                                break;
                            case "EpisodeNumber":
                                episode.EpisodeNumber = Int32.Parse(n.InnerText);
                                break;
                            case "Overview":
                                episode.Overview = n.InnerText;
                                break;
                            case "SeasonNumber":
                                episode.SeasonNumber = Int32.Parse(n.InnerText);
                                // The season's number comes from the episode's SeasonNumber. When
                                // seasonid comes first, the number is set on the season after the
                                // lookup.
                                season.Number = Int32.Parse(n.InnerText);
                                break;
                            case "filename":
                                if (!Settings.Default.LOAD_EPISODE_IMG)
                                    break;
                                // Episode images are kept only when LOAD_EPISODE_IMG is on;
                                // otherwise BannerPath stays unset.
                                episode.BannerPath = mirror + n.InnerText;
                                break;
                            case "seasonid":
                                season.SeasonId = Int32.Parse(n.InnerText);

                                // If IndexOf finds an equal existing season, the new season is
                                // dropped and the episode joins the existing one. An episode
                                // without a seasonid element is never placed in any season.
                                Int32 index = series.Seasons.IndexOf(season);
                                if (index != -1)
                                    series.Seasons[index].Episodes.Add(episode);
                                else
                                {
                                    season.Episodes.Add(episode);
                                    series.Seasons.Add(season);
                                }
                                break;
                        }
                    }
                }
            }
            return series;
        }

        /// <summary>
        /// Reads one episode, in the configured language, from a random XML mirror and puts a
        /// random banner mirror in front of its filename. Unlike FetchEpisodes, this sets the image
        /// path whatever LOAD_EPISODE_IMG says. Returns null when no XML mirror is known, on cancel
        /// or on error; an empty reply yields an OnlineEpisode with default fields.
        /// </summary>
        public OnlineEpisode GetEpisode(int episodeId)
        {
            OnlineEpisode result = null;
            if (!Connected)
                FetchMirrors();
            if (_xmlMirrors.Count != 0)
            {
                if (String.IsNullOrEmpty(Settings.Default.SERIES_LANGUAGE))
                {
                    Settings.Default.SERIES_LANGUAGE = "en";
                }
                int rand = _random.Next(_xmlMirrors.Count);
                String url = String.Format("{0}/api/{1}/episodes/{2}/{3}.xml",
                    _xmlMirrors[rand].MirrorPath, API_KEY, episodeId, Settings.Default.SERIES_LANGUAGE);
                XmlReader reader = null;
                try
                {
                    reader = CreateReader(url);
                    String mirror = Settings.Default.THETVDB_URL + "/banners/";
                    if (_bannerMirrors.Count != 0)
                    {
                        // rand is reused here for the banner list, which has its own length.
                        rand = _random.Next(_bannerMirrors.Count);
                        mirror = _bannerMirrors[rand].MirrorPath + "/banners/";
                    }
                    result = new OnlineEpisode();
                    while (reader.Read())
                    {
                        if (Cancel)
                            return null;
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case "id":
                                    reader.Read();
                                    result.EpisodeId = Int32.Parse(reader.Value);
                                    break;
                                case "EpisodeNumber":
                                    reader.Read();
                                    result.EpisodeNumber = Int32.Parse(reader.Value);
                                    break;
                                case "EpisodeName":
                                    reader.Read();
                                    result.EpisodeName = reader.Value;
                                    break;
                                case "Overview":
                                    reader.Read();
                                    result.Overview = reader.Value;
                                    break;
                                case "filename":
                                    reader.Read();
                                    result.BannerPath = mirror + reader.Value;
                                    break;
                                case "SeasonNumber":
                                    reader.Read();
                                    result.SeasonNumber = Int32.Parse(reader.Value);
                                    break;
                            }
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException tae)
                {
                    throw tae;
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("TheTVDB.GetEpisode(e); An error occurred while trying to get episode information", ex);
                    return null;
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Reads Updates.php with type=all since the given time and lists changed series and
        /// episodes as objects holding only their ids, refreshing ServerTime on the way. Returns
        /// true on success. On cancel or error it returns false, and the out lists may then hold
        /// part of the results.
        /// </summary>
        public bool GetUpdateInformation(String time, out List<OnlineSeries> series, out List<OnlineEpisode> episodes)
        {
            series = new List<OnlineSeries>();
            episodes = new List<OnlineEpisode>();
            XmlReader xml = null;
            try
            {
                String url = String.Format("{0}/api/Updates.php?type=all&time={1}",
                    Settings.Default.THETVDB_URL, time);
                xml = CreateReader(url);
                while (xml.Read())
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        // Cancel is checked only when an element is reached, not for every node.
                        if (Cancel)
                            return false;
                        switch (xml.Name)
                        {
                            case "Time":
                                xml.Read();
                                ServerTime = xml.Value;
                                break;
                            case "Series":
                                xml.Read();
                                OnlineSeries changedSeries = new OnlineSeries();
                                changedSeries.SeriesId = Int32.Parse(xml.Value);
                                series.Add(changedSeries);
                                break;
                            case "Episode":
                                xml.Read();
                                OnlineEpisode changedEpisode = new OnlineEpisode();
                                changedEpisode.EpisodeId = Int32.Parse(xml.Value);
                                episodes.Add(changedEpisode);
                                break;
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException tae)
            {
                throw tae;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("TheTVDB.GetUpdateInformation(t); An error occurred while trying to get update information", ex);
                return false;
            }
            finally
            {
                if (xml != null)
                    xml.Close();
            }
            return true;
        }

        #region subclasses

        /// <summary>
        /// Mirror object from thetvdb api http://www.thetvdb.com/wiki/index.php/TVDB_API
        /// </summary>
        private class Mirror
        {
            /// <summary>
            /// Base URL of the mirror; request paths are appended after it.
            /// </summary>
            public string MirrorPath;
            /// <summary>
            /// Bit flags: 1 for XML, 2 for banners and 4 for zip files. One mirror can serve
            /// several kinds.
            /// </summary>
            public Int32 TypeMask;
        }

        #endregion
    }
}
