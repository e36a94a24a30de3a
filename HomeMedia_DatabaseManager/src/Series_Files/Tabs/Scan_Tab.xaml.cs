/*
 * Runs the three-step TV series scan behind this tab. Step 1 drops database episodes whose files
 * are gone, step 2 refreshes series and episode details from TheTVDB, and step 3 adds new video
 * files found in the configured local folders. A click on the scan button builds a
 * BackgroundWorker that runs Do_SeriesScan off the UI thread; that code reaches the log box and
 * progress bar only through the Dispatcher and ReportProgress. Each online request runs on its own
 * thread, kept in _grabberThread, while the worker waits for that thread or a one-shot timeout
 * timer, so Stop can both cancel the worker and abort a hanging request. Title matches persist in
 * matchmaker.xml, fetched series are cached per scan, and the server time is saved only after a
 * run with no cancel and no failed update.
 */
using HomeMedia_Main.Series_Files;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using HomeMedia_DatabaseManager.Series_Files.Grabber;
using HomeMedia_Main.logging;
using HomeMedia_DatabaseManager.Settings_Files.Objects;
using System.Text;
using HomeMedia_Main;
using HomeMedia_Main.Common_Files;
using HomeMedia_DatabaseManager.Properties;
using HomeMedia_DatabaseManager.Common_Files;
using HomeMedia_Main.language;
using HomeMedia_Main.Series_Files.DatabaseObjects;

namespace HomeMedia_DatabaseManager.Series_Files.Tabs
{
    public partial class Scan_Tab : UserControl
    {
        /// <summary>
        /// Signature of the two notifiers below, which take no arguments and return nothing.
        /// </summary>
        public delegate void Notifier();

        /// <summary>
        /// Worker that runs Do_SeriesScan; a new one is built on each scan start, and Stop and the
        /// click handler test IsBusy on it to tell whether a scan is running.
        /// </summary>
        private BackgroundWorker _scan_bw;
        /// <summary>
        /// Folder paths read from folderlist.xml on the UI thread just before the worker starts;
        /// step 3 walks them in order.
        /// </summary>
        private StringCollection _localFolders;
        /// <summary>
        /// Time at which the worker began, read by Scan_Completed to show how long the scan took.
        /// </summary>
        private DateTime _start;
        /// <summary>
        /// Thread of the online request now in progress. Each fetch helper overwrites it with a
        /// fresh thread, so Stop can only abort the latest one.
        /// </summary>
        private Thread _grabberThread;
        // Set when a step 2 update fails, so the scan keeps the old server time.
        private bool _updateFailed;

        /// <summary>
        /// Local series title to online match, refilled from matchmaker.xml at the start of step 3
        /// and extended as GetMatch finds new series. Keys compare without case, so "Lost" and
        /// "lost" share one entry.
        /// </summary>
        Dictionary<string, MatchMaker> _matchMakerDict;

        // updates information whether a local series folder scan is going on
        public Notifier LocalSeriesFolderScan;
        // stops a local series folder scan
        public Notifier LocalSeriesFolderScanCompleted;


        /// <summary>
        /// Database the scan reads and writes. It must be set before a scan starts, since
        /// Do_SeriesScan uses it directly.
        /// </summary>
        public SeriesDatabase SeriesDatabase { get; set; }


        public Scan_Tab()
        {
            this.InitializeComponent();
            _matchMakerDict = new Dictionary<string, MatchMaker>(StringComparer.InvariantCultureIgnoreCase);
        }


        /// <summary>
        /// Resets the tab: a running scan is asked to stop and the log is emptied at once, even
        /// though the worker may still write a few lines while it winds down.
        /// </summary>
        public void Update()
        {          
            Stop();
            scan_LogBox.Clear();  
        }

        /// <summary>
        /// CancelAsync only raises CancellationPending; the worker stops at its next check between
        /// items. Aborting the request thread runs its finally block, which sets the wait signal,
        /// so the blocked worker goes on at once instead of waiting out the timeout.
        /// </summary>
        public void Stop()
        {
            if (_scan_bw != null && _scan_bw.IsBusy)
            {
                _scan_bw.CancelAsync();
            }

            if (_grabberThread != null && _grabberThread.IsAlive)
            {
                _grabberThread.Abort();
            }    
        }

        /// <summary>
        /// Appends one line to the log box from any thread. Dispatcher.Invoke runs the update on
        /// the UI thread and blocks the caller until it is done, so lines keep the order in which
        /// they were logged.
        /// </summary>
        private void Log(string message, bool error)
        {
            Dispatcher.Invoke(new Action(
                delegate()
                {
                    bool scrollToEnd = false;
                    // Auto-scroll only when the last line was visible before the append, so a user
                    // who scrolled up to read earlier output is not pulled back down.
                    if (scan_LogBox.GetLastVisibleLineIndex() == scan_LogBox.LineCount - 1)
                        scrollToEnd = true;

                    // Error lines are indented and tagged with the localized error word and carry
                    // no time stamp; normal lines start with the current time.
                    if (error)
                        scan_LogBox.AppendText("\t[" + Internationalization.Error + "] " + message + Environment.NewLine);
                    else
                        scan_LogBox.AppendText("[" + DateTime.Now.ToLongTimeString() + "] " + message + Environment.NewLine);

                    if (scrollToEnd)
                        scan_LogBox.ScrollToEnd();
                }
                ));
        }

        /// <summary>
        /// Starts a new progress phase: the bar goes back to zero and max becomes the number of
        /// single steps that fill it. It runs through the Dispatcher because the worker calls it.
        /// </summary>
        private void UpdateProgressMaximum(int max)
        {
            Dispatcher.Invoke(new Action(
                delegate()
                {
                    scan_progressBar.Value = 0d;
                    scan_progressBar.Maximum = max;
                }
                ));
        }

        /// <summary>
        /// The same button starts and cancels. While a scan runs, a click only stops it;
        /// Scan_Completed later restores the button text.
        /// </summary>
        private void Scan_ScanButton_Click(object sender, RoutedEventArgs e)
        {
            if (_scan_bw != null && _scan_bw.IsBusy)
            {
                Stop();
                return;
            }

            // Empties the series cache so this scan fetches each series afresh, and at most once.
            DatabaseManager.ActiveManager.GrabbedSeries.Clear();
            scan_LogBox.Clear();

                    // A single step until step 1 sets the real count.
                    scan_progressBar.Maximum = 1;

            _scan_bw = new BackgroundWorker();
            _scan_bw.WorkerReportsProgress = true;
            _scan_bw.WorkerSupportsCancellation = true;
            _scan_bw.DoWork += new DoWorkEventHandler(Do_SeriesScan);
            _scan_bw.ProgressChanged += new ProgressChangedEventHandler(Scan_ProgressChanged);
            _scan_bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Scan_Completed);

            // Tells listeners a folder scan has begun; Scan_Completed fires the matching completed
            // notifier.
            if (LocalSeriesFolderScan != null)
                LocalSeriesFolderScan.Invoke();

            Log(Internationalization.Starting_Scan, false);
            // Read here, before the worker starts, so the worker only reads _localFolders. Read
            // errors go to the log and leave the paths read so far.
            _localFolders = GetLocalFolders();

            _scan_bw.RunWorkerAsync();
            // The button shows the cancel text for as long as the worker runs.
            scan_scanButton.Content = Internationalization.Cancel;
        }


        /// <summary>
        /// Returns the content of each series element in folderlist.xml as a folder path. A missing
        /// file gives an empty list, and an XML error keeps the paths read before it.
        /// </summary>
        StringCollection GetLocalFolders()
        {
            StringCollection localFolderList = new StringCollection();
            if (File.Exists(GlobalSettings.INFO_FOLDER + "\\folderlist.xml"))
            {
                using (XmlReader reader = XmlReader.Create(GlobalSettings.INFO_FOLDER + "\\folderlist.xml"))
                {
                    try
                    {
                        // read xml document and add links listed between <series></series> tags
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("series"))
                            {
                                // Steps to the node after the start tag and takes its value as the
                                // path. An empty element gives an empty string, which step 3 then
                                // logs as a path that does not exist.
                                reader.Read();
                                localFolderList.Add(reader.Value);
                            }
                        }
                    }
                    catch (XmlException x)
                    {
                        ErrorLogger.Log("Scan_Tab.GetLocalFolders(m); An error occurred while trying to read the xml file 'info\\folderlist.xml'", x);
                        Log(Internationalization.Error_Folderlist, true);
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            return localFolderList;
        }

        /// <summary>
        /// Rebuilds _matchMakerDict from matchmaker.xml. Every element with attributes is read as a
        /// match, so the root element, which has none, is passed over.
        /// </summary>
        void GetMatchMakerList()
        {
            _matchMakerDict.Clear();

            if (File.Exists(GlobalSettings.INFO_FOLDER + "\\matchmaker.xml"))
            {
                using (XmlReader reader = XmlReader.Create(GlobalSettings.INFO_FOLDER + "\\matchmaker.xml"))
                {
                    try
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element && reader.HasAttributes)
                            {
                                try
                                {
                                    string title = reader.GetAttribute("title");
                                    // int.Parse throws when the id attribute is missing or not a
                                    // number; the inner catch then skips only that element and
                                    // reading goes on.
                                    int onlineId = int.Parse(reader.GetAttribute("id"));
                                    string onlineTitle = reader.GetAttribute("onlineTitle");

                                    // When a title appears twice (compared without case), the
                                    // first entry in the file wins.
                                    if (!_matchMakerDict.ContainsKey(title))
                                    {
                                        _matchMakerDict.Add(title, new MatchMaker(title, onlineId, onlineTitle));
                                    }
                                }
                                catch
                                {
                                    /* 
                                        matchmaker.xml will be completed while scanning so a match with only title and id is possible.
                                        Just ignore those matches until they are completed.    
                                      */
                                }
                            }
                        }
                    }
                    catch (XmlException x)
                    {
                        ErrorLogger.Log("Scan_Tab.GetMatchMakerList(); An error occurred while trying to read the xml file 'info\\matchmaker.xml'", x);
                        Log(Internationalization.Error_MatchMakerList, true);
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }            
        }

        /// <summary>
        /// Rewrites matchmaker.xml from the whole dictionary, creating the info folder first if
        /// needed. Write errors reach only the error logger, not the scan log, and the scan carries
        /// on.
        /// </summary>
        void SaveMatchMakerList()
        {
            if (!Directory.Exists(GlobalSettings.INFO_FOLDER))
                Directory.CreateDirectory(GlobalSettings.INFO_FOLDER);

            using (XmlTextWriter writer = new XmlTextWriter(GlobalSettings.INFO_FOLDER + "\\matchmaker.xml", Encoding.UTF8))
            {
                try
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    writer.WriteStartElement("matchmaker");

                    foreach (MatchMaker m in _matchMakerDict.Values)
                    {
                        writer.WriteStartElement("match");
                        writer.WriteAttributeString("title", m.Title);
                        writer.WriteAttributeString("id", m.OnlineId.ToString());
                        writer.WriteAttributeString("onlineTitle", m.OnlineTitle);
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.Flush();
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("Scan_Tab.SetMatchMakerList(); An error occurred while trying to write to the xml file 'info\\matchmaker.xml'", ex);
                }
                finally
                {
                    writer.Close();
                }
            }
        }


        /// <summary>
        /// Worker body. Between steps and inside each step's loops it checks CancellationPending;
        /// on cancel it sets e.Cancel and returns, which also skips saving the server time.
        /// </summary>
        private void Do_SeriesScan(object sender, DoWorkEventArgs e)
        {
            try
            {
                _start = DateTime.Now;
                // The flag lives in a field and would otherwise carry over from the previous scan.
                _updateFailed = false;

                // is database connected
                Log(Internationalization.TV_Series_Scan_Step_1, false);

                // Connects lazily; a failed connect throws into the catch at the end.
                if (!SeriesDatabase.IsConnected)
                    SeriesDatabase.Connect();

                // SCAN 1 - delete episodes with wrong/insufficient paths
                List<FileModeEpisodePath> allEpisodeFiles = SeriesDatabase.GetAllEpisodeFiles(); 

                // One bar step per stored episode file.
                UpdateProgressMaximum(allEpisodeFiles.Count);

                foreach (FileModeEpisodePath fme in allEpisodeFiles)
                {
                    // user cancels scan
                    if (_scan_bw.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    _scan_bw.ReportProgress(1);

                    // A stored path that no longer exists on disk is removed from the database;
                    // paths that exist are only counted.
                    if (!File.Exists(fme.Path))
                    {
                        // if not exists in the file system, delete from database
                        try { Log(string.Format(Internationalization.Delete_From_Database, fme.Path), false); }
                        catch (FormatException x)
                        {
                            ErrorLogger.Log("Internationalization.Delete_From_Database; Not in correct format, see [language].xml file", x);
                            Log("Deleting " + fme.Path + " from database", false);
                        }

                        int deleteId;
                        SeriesDatabase.DeleteEpisode(fme.Path, out deleteId);
                    }
                }

                // user cancels scan
                if (_scan_bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                Log(Internationalization.Database_Check_Completed, false);

                // SCAN 2 - update entire series, seasons and episodes from TheTVDB.com 
                UpdateProgressMaximum(2);
                // Step 2 bar has two steps: one before reading the previous server time and one
                // after choosing the full or the incremental update.
                Log(Internationalization.Fetching_Info, false);

                // One grabber serves steps 2 and 3; its ServerTime is what gets saved at the end.
                TheTVDB grabber = new TheTVDB();

                _scan_bw.ReportProgress(1);
                // Empty when no earlier scan has saved a time. Then every stored series is
                // refreshed in full; otherwise only what changed online since that time is
                // fetched.
                string previousTime = SeriesDatabase.GetPreviousTime();

                List<Series> allSeries = SeriesDatabase.GetSeries(false);

                if (string.IsNullOrEmpty(previousTime))
                {
                    _scan_bw.ReportProgress(1);
                    UpdateProgressMaximum(allSeries.Count);
                    Log(Internationalization.TV_Series_Scan_Step_2, false);

                    UpdateDatabase(allSeries, grabber, e);
                }
                else
                {
                    _scan_bw.ReportProgress(1);

                    List<OnlineSeries> updatedSeries;
                    List<OnlineEpisode> updatedEpisodes;

                    // A failure here (timeout, grabber error or a missing list) skips the whole
                    // update and marks the run, so the old server time is kept.
                    if (!GetUpdateInformation(grabber, previousTime, out updatedSeries, out updatedEpisodes))
                    {
                        _updateFailed = true;
                        Log(Internationalization.Error_TheTVDB, true);
                    }
                    else
                    {
                        // One bar step per changed series plus one per changed episode.
                        UpdateProgressMaximum(updatedSeries.Count + updatedEpisodes.Count);
                        Log(Internationalization.TV_Series_Scan_Step_2, false);

                        UpdateDatabase(grabber, updatedSeries, updatedEpisodes, e);
                    }
                }

                // user cancels scan
                if (_scan_bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                Log(Internationalization.Database_Update_Completed, false);

                // SCAN 3 - add new episodes

                UpdateProgressMaximum(1);
                Log(Internationalization.TV_Series_Scan_Step_3, false);

                // Gets the list from step 1. Paths deleted there no longer exist on disk, so they
                // cannot turn up among the files found in the folders.
                AddEpisodeFiles(grabber, allEpisodeFiles, e);

                // The server time is saved only after all three steps reach this point. A
                // cancelled scan or a failed update keeps the old time, so the next scan asks again
                // for the same range of changes.
                if (!e.Cancel && !_updateFailed && !string.IsNullOrEmpty(grabber.ServerTime))
                {
                    Log(Internationalization.Saving_Server_Time, false);
                    SeriesDatabase.SetPreviousTime(grabber.ServerTime);
                }
            }
            catch (Exception x)
            {
                // Any unexpected error ends the scan. It goes to the error log and the scan log, and
                // the completion handler still runs as if the scan had finished.
                ErrorLogger.Log("Scan_Tab.Do_SeriesScan(s,e)", x);
                // The message reaches the user; the full exception goes to the error logger above.
                Log(Internationalization.Error_Occurred + ": " + x.Message, true);
            }
        }

        /// <summary>
        /// Updates all series and episodes in the database from the online metadata provider
        /// </summary>
        private void UpdateDatabase(List<Series> allSeries, TheTVDB grabber, DoWorkEventArgs e)
        {
            foreach (Series sDB in allSeries)
            {
                // The series comes from this scan's cache or from one online request under the
                // timeout.
                OnlineSeries onlineSeries = GetOnlineSeries(grabber, sDB.OnlineId);

                // One failed series fetch stops the whole full update, and the rest of the series
                // are left as they were. The scan then goes on to step 3, and the server time is
                // not saved.
                if (onlineSeries == null)
                {
                    _updateFailed = true;
                    Log(Internationalization.Error_TheTVDB, true);
                    return;
                }

                // Title and plot take the online values. For the images only the first banner,
                // poster and fanart are kept, each null when its online list is empty.
                sDB.Title = onlineSeries.SeriesName;
                sDB.Plot = onlineSeries.Overview;
                string banner = null, poster = null, fanart = null;
                if (onlineSeries.Banner.Count > 0)
                    banner = onlineSeries.Banner[0];
                if (onlineSeries.Poster.Count > 0)
                    poster = onlineSeries.Poster[0];
                if (onlineSeries.Fanart.Count > 0)
                    fanart = onlineSeries.Fanart[0];

                // The stored watched state is passed back unchanged, so a refresh keeps what the
                // user marked.
                SeriesDatabase.SaveSeries(sDB, sDB.Watched, banner, poster, fanart);

                foreach (Season seasonDB in sDB.Seasons)
                {
                    int onlineSeasonIndex = -1;
                    // in order to use .Contains()
                    for (int i = 0; i < onlineSeries.Seasons.Count; i++)
                    {
                        if (onlineSeries.Seasons[i].Equals(seasonDB))
                        {
                            onlineSeasonIndex = i;
                            break;
                        }
                    }
                    if (onlineSeasonIndex != -1)
                    {
                        OnlineSeason onlineSeason = onlineSeries.Seasons[onlineSeasonIndex];

                        seasonDB.Number = onlineSeason.Number;

                        banner = null;
                        if (onlineSeason.Banner.Count > 0)
                        {
                            banner = onlineSeason.Banner[0];
                        }
                        SeriesDatabase.SaveSeason(seasonDB, seasonDB.Watched, banner);

                        // Cancellation and progress are checked per episode, so a series with no
                        // matching seasons adds no steps.
                        foreach (Episode episodeDB in seasonDB.Episodes)
                        {
                            // user cancels scan
                            if (_scan_bw.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }
                            _scan_bw.ReportProgress(1);

                            // in order to use .IndexOf() with the episodeDB.OnlineId as search string
                            if ((onlineSeasonIndex = onlineSeason.Episodes.IndexOf(new OnlineEpisode(episodeDB.OnlineId))) != -1)
                            {
                                OnlineEpisode onlineEpisode = onlineSeason.Episodes[onlineSeasonIndex];

                                episodeDB.Number = onlineEpisode.EpisodeNumber;
                                episodeDB.Title = onlineEpisode.EpisodeName;
                                episodeDB.Plot = onlineEpisode.Overview;

                                // The object's banner path is filled only when empty, while
                                // SaveEpisode is handed the online banner path as its own
                                // argument.
                                if (string.IsNullOrEmpty(episodeDB.BannerPath))
                                    episodeDB.BannerPath = onlineEpisode.BannerPath;

                                Log(string.Format("{0}: {1}x{2} - {3}", Internationalization.Updating_Database, seasonDB.Number, episodeDB.Number, episodeDB.Title), false);
                                SeriesDatabase.SaveEpisode(episodeDB, episodeDB.Watched, onlineEpisode.BannerPath);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Incremental update from the lists of series and episodes that changed online. Unlike the
        /// full update, a failed fetch marks the run and moves on to the next entry instead of
        /// stopping.
        /// </summary>
        private void UpdateDatabase(TheTVDB grabber, List<OnlineSeries> series, List<OnlineEpisode> episodes, DoWorkEventArgs e)
        {
            Series sDB;  // database series object and its properties
            OnlineSeries onlineSeries;  // online series object and its properties

            // pull all online updates for series and add it to the database

            foreach (OnlineSeries s in series)
            {
                // user cancels scan
                if (_scan_bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                _scan_bw.ReportProgress(1);

                // Only series already stored locally are refreshed; entries for series this
                // database never held are skipped.
                if ((sDB = SeriesDatabase.GetSeries(s.SeriesId)) != null)
                {
                    // The update list entry carries only the id, so the full record is fetched (or
                    // taken from the cache) by the stored online id.
                    onlineSeries = GetOnlineSeries(grabber, sDB.OnlineId);
                    if (onlineSeries == null)
                    {
                        _updateFailed = true;
                        Log(Internationalization.Error_Update_Failed + " " + sDB.Title, true);
                        continue;
                    }

                    sDB.Title = onlineSeries.SeriesName;
                    sDB.Plot = onlineSeries.Overview;
                    string banner = null, poster = null, fanart = null;
                    // The images come from the freshly fetched series, as the title and plot do
                    // (the update list entry s carries only the id).
                    if (onlineSeries.Banner.Count > 0)
                        banner = onlineSeries.Banner[0];
                    if (onlineSeries.Poster.Count > 0)
                        poster = onlineSeries.Poster[0];
                    if (onlineSeries.Fanart.Count > 0)
                        fanart = onlineSeries.Fanart[0];

                    Log(Internationalization.Updating_Database + ": " + sDB.Title, false);
                    SeriesDatabase.SaveSeries(sDB, sDB.Watched, banner, poster, fanart);
                }
            }

            Episode eDB;
            OnlineEpisode onlineEp;

            // pull all online episodes and add it to the database

            foreach (OnlineEpisode ep in episodes)
            {
                // user cancels scan
                if (_scan_bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                _scan_bw.ReportProgress(1);

                // As for series, only episodes already in the database are refreshed.
                if ((eDB = SeriesDatabase.GetEpisode(ep.EpisodeId)) != null)
                {
                    // Episodes are fetched one by one and not cached, so each changed episode
                    // costs one request.
                    onlineEp = GetOnlineEpisode(grabber, ep.EpisodeId);
                    if (onlineEp == null)
                    {
                        _updateFailed = true;
                        Log(Internationalization.Error_Update_Failed + " " + eDB.Title, true);
                        continue;
                    }

                    eDB.Title = onlineEp.EpisodeName;
                    eDB.Number = onlineEp.EpisodeNumber;
                    eDB.Plot = onlineEp.Overview;
                    string banner = null;
                    // The episode image is saved only when the setting allows it; otherwise a null
                    // banner is passed.
                    if (Settings.Default.LOAD_EPISODE_IMG)
                            banner = onlineEp.BannerPath;

                    Log(Internationalization.Updating_Database + ": " + onlineEp.SeasonNumber + "x" + onlineEp.EpisodeNumber + " - " + onlineEp.EpisodeName, false);
                    SeriesDatabase.SaveEpisode(eDB, eDB.Watched, banner);
                }
            }
        }

        /// <summary>
        /// Parses each episode file with regex and looks for the correct match at the online metadata provider.
        /// </summary>
        private void AddEpisodeFiles(TheTVDB grabber, List<FileModeEpisodePath> allDBFiles, DoWorkEventArgs e)
        {
            // Matches must be loaded before any title lookup; reloading on each scan also picks up
            // edits made to matchmaker.xml between scans.
            GetMatchMakerList();

            StringCollection files;
            foreach (string path in _localFolders)
            {
                if (Directory.Exists(path))
                {
                    // GetFiles returns null only when the user cancelled while the folder was
                    // being listed.
                    if ((files = GetFiles(path)) == null)
                    {
                        e.Cancel = true;
                        return;
                    }

                    FileModeEpisodePath fme;

                    foreach (string file in files)
                    {
                        // user cancels scan
                        if (_scan_bw.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        // One step per file; GetFiles has just sized the bar for this folder.
                        _scan_bw.ReportProgress(1);

                        fme = new FileModeEpisodePath(file);

                        // if the path of a file is already in the database -> skip it
                        if (!allDBFiles.Contains(fme))
                        {
                            // parse episode for series title, season number and episode number
                            fme.Parse();

                            if (!fme.HasParseFailed)
                            {
                                Log(Internationalization.Parsed_Episode + ": " + fme.ParsedSeriesTitle + " " + fme.ParsedSeason + "x" + fme.ParsedEpisode + " - " + fme.ParsedEpisodeTitle + " (" + fme.Path + ")", false);

                                // look for the right episode on theTVDB and insert it in the database
                                GrabEpisodeInformation(grabber, fme);
                            }
                            else
                                Log(Internationalization.Error_Parse_Failed + " " + fme.Path, true);
                        }
                    }
                }
                else
                    Log(Internationalization.Path_Not_Exists + " " + path, true);
            }
        }

        /// <summary>
        /// Returns the list of files found at path that have a video file extension and reports scan progress.
        /// <para>Returns null when scan was canceled.</para>
        /// </summary>
        StringCollection GetFiles(string path)
        {
            StringCollection foundFiles = new StringCollection();

            try
            {
                // The bar is not reset until the listing ends, so it keeps the previous folder's
                // state while the files are gathered.
                Log(string.Format(Internationalization.Searching, path), false);
            }
            catch (FormatException x)
            {
                ErrorLogger.Log("Internationalization.Searching; Not in correct format, see [language].xml file", x);
                Log("Searching " + path, false);
            }

            // add files from path to collection dependent on extensions set
            foreach (string extension in Settings.Default.VIDEO_EXTENSIONS)
            {
                // user cancels scan
                if (_scan_bw.CancellationPending)
                {
                    return null;
                }

                try
                {
                    // Each extension is listed on its own, so an error with one is logged and the
                    // others still add their files. Cancellation is checked between extensions.
                    FileUtil.AddFilesTo(path, extension, ref foundFiles);
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log(string.Format("Scan_Tab.AddEpisodeFiles(g, a, e); An error occurred while trying to get files with extension '{0}'", extension), ex);
                }
            }

            // Exactly one file gets the singular text; zero and any larger count use the plural
            // template with the number.
            if (foundFiles.Count == 1)
                Log(Internationalization.File_Found, false);
            else
            {
                try
                {
                    Log(string.Format(Internationalization.File_Found_Plural, foundFiles.Count), false);
                }
                catch (FormatException x)
                {
                    ErrorLogger.Log("Internationalization.File_Found_Plural; Not in correct format, see [language].xml file", x);
                    Log(foundFiles.Count + " files found.", false);
                }
            }

            // Example: 10 files give a maximum of 11, so after the last file the bar stands at 10
            // of 11. Each folder starts the bar anew.
            UpdateProgressMaximum(foundFiles.Count + 1); // + 1 for readability

            return foundFiles;
        }

        /// <summary>
        /// Tries to find the episode of the localSeries at theTVDB depending on the match from the MatchMaker and saves it to the database.
        /// </summary>
        private void GrabEpisodeInformation(TheTVDB grabber, FileModeEpisodePath ep)
        {
            // Lowercased before lookup. The dictionary ignores case anyway, but new matches are
            // stored and saved under this lowercase title.
            string title = ep.ParsedSeriesTitle.ToLower();

            MatchMaker match;
            // False means the online search failed or timed out, already logged by GetMatch. True
            // with a null match means no series was found, which leaves id at -1 below.
            if (!GetMatch(grabber, title, out match))
                return;

            int id = -1;
            if (match != null)
                id = match.OnlineId;

            if (id != -1)
            {
                // One series fetch serves every file of that series in this scan, thanks to the
                // cache in GetOnlineSeries.
                OnlineSeries oSeries = GetOnlineSeries(grabber, id);

                if (oSeries == null)
                {
                    Log(Internationalization.Error_TheTVDB, true);
                    return;
                }

                int indexOfSeason = -1;

                // get season of the series
                // in order to use .IndexOf() with the season number as search string
                if ((indexOfSeason = oSeries.Seasons.IndexOf(new OnlineSeason(ep.ParsedSeason))) != -1)
                {
                    OnlineSeason oSeason = oSeries.Seasons[indexOfSeason];

                    // get episode of the season
                    foreach (OnlineEpisode oEp in oSeason.Episodes)
                    {
                        // The first online episode with the parsed number is inserted. When none
                        // matches, nothing is logged.
                        if (oEp.EpisodeNumber == ep.ParsedEpisode)
                        {
                            InsertEpisodeFile(oSeason, oEp, ep.Path);
                            break;
                        }
                    }
                }
                else
                {
                    try
                    {
                        Log(string.Format(Internationalization.Error_Season_Not_Found, ep.ParsedSeason, ep.ParsedSeriesTitle), true);
                    }
                    catch (FormatException x)
                    {
                        ErrorLogger.Log("Internationalization.Error_Season_Not_Found; Not in correct format, see [language].xml file", x);
                        Log("Season " + ep.ParsedSeason + " of " + ep.ParsedSeriesTitle + " could not be found.", true);
                    }
                }
            }
            else
            {
                try
                {
                    Log(string.Format(Internationalization.Error_TV_Series_Not_Found, ep.ParsedSeriesTitle), true);
                }
                catch (FormatException x)
                {
                    ErrorLogger.Log("Internationalization.Error_TV_Series_Not_Found; Not in correct format, see [language].xml file", x);
                    Log(ep.ParsedSeriesTitle + " could not be found on theTVDB.com", true);
                }
             }
        }

        /// <summary>
        /// Fetches the series and episodes changed since time, using the same thread-and-timeout
        /// pattern as the other fetch helpers. Returns false on timeout, on a grabber error or when
        /// either list comes back null.
        /// </summary>
        bool GetUpdateInformation(TheTVDB grabber, string time, out List<OnlineSeries> series, out List<OnlineEpisode> episodes)
        {
            List<OnlineSeries> tmpSeries = null;
            List<OnlineEpisode> tmpEpisodes = null;
            bool hasError = false;

            bool grabbingFinished = false;
            // Set once by whichever comes first: the fetch thread's finally block or the timer.
            AutoResetEvent signal = new AutoResetEvent(false);

            _grabberThread = new Thread(delegate()
              {
                  try
                  {
                      // hasError and the temporary lists are captured by the closure; the fetch
                      // thread writes them and the worker reads them after WaitOne returns.
                      hasError = !grabber.GetUpdateInformation(time, out tmpSeries, out tmpEpisodes);
                      grabbingFinished = true;
                  }
                  catch (ThreadAbortException)
                  {
                  }
                  finally
                  {
                      signal.Set();
                  }
              }
              );
            // A background thread, so a hung request cannot keep the process alive at exit.
            _grabberThread.IsBackground = true;

            // One-shot timer: it fires once after GRAB_INFO_TIMEOUT milliseconds, since the period
            // is Infinite, and only wakes the worker.
            Timer timer = new Timer(delegate(object o)
              {
                  signal.Set();
              }, null, GlobalSettings.GRAB_INFO_TIMEOUT, System.Threading.Timeout.Infinite);

            _grabberThread.Start();
            // Blocks the worker until the fetch ends, times out, or is aborted by Stop.
            signal.WaitOne();
            // Disposing the timer keeps a pending timeout from firing after the fetch has already
            // answered.
            timer.Dispose();

            series = tmpSeries;
            episodes = tmpEpisodes;

            // A live thread with grabbingFinished still false means the timeout came first; the
            // thread is aborted before false is returned.
            if ((!grabbingFinished && _grabberThread != null && _grabberThread.IsAlive)
                || hasError || series == null || episodes == null)
            {
                _grabberThread.Abort();
                return false;
            }

            return true;
        }

        /// <summary>
        /// HomeMedia DatabaseManager makes use of a local matchmaker which is a xml file of the form
        /// 
        /// &lt;matchmaker&gt;
        ///     &lt;match title="local series title" id="online series id" onlineTitle="online series title"/&gt;
        /// &lt;/matchmaker&gt;
        /// 
        /// it stores which online series title corresponds to each single local series title so the online series needs to be fetched only once
        /// </summary>
        bool GetMatch(TheTVDB grabber, string seriesTitle, out MatchMaker match)
        {
            // Null unless a match is found, so callers can tell "nothing found" from "request
            // failed" through the return value.
            match = null;

            // A stored match answers without any request, and the pairing is logged so the user
            // sees which online series was used.
            if (_matchMakerDict.ContainsKey(seriesTitle))
            {
                _matchMakerDict.TryGetValue(seriesTitle, out match);

                Log(string.Format("MatchMaker: {0} <<>> {1} ({2})", match.Title, match.OnlineTitle, match.OnlineId), false);
            }
            else
            {
                List<OnlineSeries> series = null;

                bool grabbingFinished = false;
                AutoResetEvent signal = new AutoResetEvent(false);

                _grabberThread = new Thread(delegate()
                  {
                      try
                      {
                          // Searches TheTVDB by the lowercase local title.
                          series = grabber.GetSeries(seriesTitle);
                          grabbingFinished = true;
                      }
                      catch (ThreadAbortException)
                      {
                      }
                      finally
                      {
                          signal.Set();
                      }
                  }
                  );
                _grabberThread.IsBackground = true;

                Timer timer = new Timer(delegate(object o)
                  {
                      signal.Set();
                  }, null, GlobalSettings.GRAB_INFO_TIMEOUT, System.Threading.Timeout.Infinite);

                _grabberThread.Start();
                signal.WaitOne();
                timer.Dispose();

                // Timeout or a null result counts as failure: false is returned and nothing is
                // added to the dictionary.
                if ((!grabbingFinished && _grabberThread != null && _grabberThread.IsAlive) ||
                        series == null)
                {
                    _grabberThread.Abort();
                    Log(Internationalization.Error_TheTVDB, true);

                    return false;
                }

                // found online series matching to the local series (DEFAULT only first result)
                if (series.Count > 0)
                {
                    // Only the first search result is used. An empty result leaves match null and
                    // stores nothing, so the next file with this title searches again.
                    match = new MatchMaker(seriesTitle, series[0].SeriesId, series[0].SeriesName);
                    _matchMakerDict.Add(seriesTitle, match);
                    // Saved at once, so the new match survives a cancelled or failed scan.
                    SaveMatchMakerList();
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the full series for seriesId from the per-scan cache or from an online request
        /// under the timeout. Returns null on timeout or when the grabber gives nothing; null is
        /// not cached, so a later call asks again.
        /// </summary>
        OnlineSeries GetOnlineSeries(TheTVDB grabber, int seriesId)
        {
            OnlineSeries os = null;

            // the full details of one series can now be retrieved multiple times at a later time to reduce queries to TheTVDB when
            // scanning multiple times in a short period of time

            if (DatabaseManager.ActiveManager.GrabbedSeries.ContainsKey(seriesId))
            {
                DatabaseManager.ActiveManager.GrabbedSeries.TryGetValue(seriesId, out os);
            }
            else
            {
                bool grabbingFinished = false;
                AutoResetEvent signal = new AutoResetEvent(false);

                _grabberThread = new Thread(delegate()
                  {
                      try
                      {
                          os = grabber.GetSeries(seriesId);
                          grabbingFinished = true;
                      }
                      catch (ThreadAbortException)
                      {
                      }
                      finally
                      {
                          signal.Set();
                      }
                  }
                  );
                _grabberThread.IsBackground = true;

                Timer timer = new Timer(delegate(object o)
                  {
                      signal.Set();
                  }, null, GlobalSettings.GRAB_INFO_TIMEOUT, System.Threading.Timeout.Infinite);

                _grabberThread.Start();
                signal.WaitOne();
                timer.Dispose();

                // On timeout the thread is aborted and null returned, which callers treat as a
                // failed fetch.
                if (!grabbingFinished && _grabberThread != null && _grabberThread.IsAlive)
                {
                    _grabberThread.Abort();
                    return null;
                }

                // if the series could be fetched from online manager cache it
                if (os != null)
                    DatabaseManager.ActiveManager.GrabbedSeries.Add(seriesId, os);
            }

            return os;
        }

        /// <summary>
        /// Same request pattern as GetOnlineSeries but without a cache; null on timeout or when the
        /// grabber returns none.
        /// </summary>
        OnlineEpisode GetOnlineEpisode(TheTVDB grabber, int episodeId)
        {
            OnlineEpisode oe = null;

            bool grabbingFinished = false;
            AutoResetEvent signal = new AutoResetEvent(false);

            _grabberThread = new Thread(delegate()
            {
                try
                {
                    oe = grabber.GetEpisode(episodeId);
                    grabbingFinished = true;
                }
                catch (ThreadAbortException)
                {
                }
                finally
                {
                    signal.Set();
                }
            }
            );
            _grabberThread.IsBackground = true;

            Timer timer = new Timer(delegate(object o)
            {
                signal.Set();
            }, null, GlobalSettings.GRAB_INFO_TIMEOUT, System.Threading.Timeout.Infinite);

            _grabberThread.Start();
            signal.WaitOne();
            timer.Dispose();

            if (!grabbingFinished && _grabberThread != null && _grabberThread.IsAlive)
            {
                _grabberThread.Abort();
                return null;
            }

            return oe;
        }


        /// <summary>
        /// Stores the episode for a found file, then its season if that is not stored yet, then its
        /// series if that is missing too. An episode whose online id is already in the database is
        /// skipped and logged in the error style.
        /// </summary>
        internal void InsertEpisodeFile(OnlineSeason oSeason, OnlineEpisode oEpisode, string path)
        {
            if (SeriesDatabase.IsEpisodeInDB(oEpisode.EpisodeId))
            {
                Log(Internationalization.Info_Episode_Exists + " (" + oEpisode.EpisodeId + ")", true);
                return;
            }

            Episode episode = new Episode(-1, oEpisode.EpisodeName, oEpisode.EpisodeNumber, path);
            episode.OnlineId = oEpisode.EpisodeId;
            episode.Plot = oEpisode.Overview;
            episode.SeasonId = oSeason.SeasonId;
            episode.BannerPath = oEpisode.BannerPath;

            // The episode goes in before its season and series, tied to them by the online season
            // id and the online series id.
            SeriesDatabase.InsertEpisode(episode, oEpisode.Series.SeriesId);

            // check if Season is already in Database. If not add it and if Series is not already in the database add it
            if (!SeriesDatabase.IsSeasonInDatabase(oSeason.SeasonId))
            {
                Season season = new Season(-1, oSeason.Number);
                season.OnlineId = oSeason.SeasonId;
                season.Number = oSeason.Number;
                season.SeriesId = oEpisode.Series.SeriesId;
                // The season's poster path takes the first online season banner, if any.
                if (oSeason.Banner.Count > 0)
                    season.PosterPath = oSeason.Banner[0];

                SeriesDatabase.InsertSeason(season);

                // The series is checked only when the season was new, so a missing series is added
                // only together with a new season.
                if (!SeriesDatabase.IsSeriesInDatabase(oEpisode.Series.SeriesId))
                {
                    Series series = new Series(-1, oEpisode.Series.SeriesName);

                    series.OnlineId = oEpisode.Series.SeriesId;
                    series.Plot = oEpisode.Series.Overview;
                    if (oEpisode.Series.Poster.Count > 0)
                        series.PosterPath = oEpisode.Series.Poster[0];
                    if (oEpisode.Series.Banner.Count > 0)
                        series.BannerPath = oEpisode.Series.Banner[0];
                    if (oEpisode.Series.Fanart.Count > 0)
                        series.BackdropPath = oEpisode.Series.Fanart[0];

                    SeriesDatabase.InsertSeries(series);
                }
            }
        }


        /// <summary>
        /// ProgressPercentage carries a step count, not a percent: each ReportProgress(1) adds one
        /// to the bar's value.
        /// </summary>
        private void Scan_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            scan_progressBar.Value += e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the UI thread once the worker ends, whether it finished, was cancelled or
        /// stopped on an error, and logs the same completion message in each case.
        /// </summary>
        private void Scan_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (LocalSeriesFolderScanCompleted != null)
                    LocalSeriesFolderScanCompleted.Invoke();

                scan_scanButton.Content = Internationalization.Scan;
                scan_progressBar.Value = 0;

                // Examples: 0.4 s gives "400" milliseconds, 42 s gives "42" seconds, 75 s gives
                // "1:15" minutes and 3725 s gives "1:02:05" hours.
                TimeSpan ts = DateTime.Now.Subtract(_start);
                string length = "";
                if ((int)ts.TotalHours == 0)
                    if ((int)ts.TotalMinutes == 0)
                        if ((int)ts.TotalSeconds == 0)
                            length = ts.Milliseconds + " " + Internationalization.Milliseconds;
                        else
                            length = ts.Seconds + " " + Internationalization.Seconds;
                    else
                        length = ts.Minutes + ":" + ts.Seconds.ToString().PadLeft(2, '0') + " " + Internationalization.Minutes;
                else
                    length = ts.Hours + ":" + ts.Minutes.ToString().PadLeft(2, '0') + ":" + ts.Seconds.ToString().PadLeft(2, '0') + " " + Internationalization.Hours;

                try { Log(string.Format(Internationalization.Scan_Completed, length), false); }
                catch (FormatException x)
                {
                    ErrorLogger.Log("Internationalization.Scan_Completed; Not in correct format, see [language].xml file", x);
                    Log("Scan completed in " + length + ".", false);
                }
            }
            catch (Exception x)
            {
                // Errors here reach only the error logger; the scan log is left as it is.
                ErrorLogger.Log("Scan_Tab.Bw_ScanCompleted(s,e) SERIES", x);
            }
        }
    }
}
