/*
 * Scans the configured music folders against the music database on a background worker, in two
 * passes. Clicking the scan button reads the folder list from an XML file and starts the worker.
 * The first pass deletes database tracks whose files are gone. The second walks each folder for
 * audio files and inserts parsed tracks for paths not already known, creating artist, album and
 * genre rows as needed and fetching artwork online on short-lived threads bounded by a timeout.
 * Log lines and progress changes reach the UI thread through the Dispatcher, and a second click or
 * Stop cancels the worker and aborts a live grabber thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using HomeMedia_Main;
using HomeMedia_Main.Common_Files;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.Music_Files;
using HomeMedia_Main.Music_Files.DatabaseObjects;

namespace HomeMedia_DatabaseManager.Music_Files.Tabs
{
    public partial class Scan_Tab
    {
        #region Variables

        /// <summary>
        /// Created anew on each scan start; its CancellationPending flag is polled by every loop of
        /// the scan, and each ReportProgress(1) it raises becomes a one-step bar advance.
        /// </summary>
        private BackgroundWorker _scan_bw;
        /// <summary>
        /// Filled on the UI thread just before RunWorkerAsync, so the worker reads a list that is
        /// complete before it starts.
        /// </summary>
        private StringCollection _localFolders;
        /// <summary>
        /// Set when the worker begins and read by Scan_Completed to compute the elapsed time.
        /// </summary>
        private DateTime _start;
        /// <summary>
        /// Holds whichever image-grabber thread was started last, so Stop can abort it while the
        /// worker is blocked waiting on it.
        /// </summary>
        private Thread _grabberThread;

        /// <summary>
        /// Parameterless callback type used for the scan-started and scan-completed hooks below.
        /// </summary>
        public delegate void Notifier();

        /// <summary>
        /// Must be assigned before a scan starts; the worker connects it if needed and uses it for
        /// every read, delete and insert.
        /// </summary>
        public MusicDatabase musicDatabase { get; set; }

        /// <summary>
        /// Invoked on the UI thread right before the worker starts, if anything is assigned.
        /// </summary>
        public Notifier LocalMusicFolderScan;
        /// <summary>
        /// Invoked from Scan_Completed on the UI thread, whether the scan finished, was cancelled
        /// or ended in a logged exception.
        /// </summary>
        public Notifier LocalMusicFolderScanCompleted;

        #endregion

        public Scan_Tab()
        {
            InitializeComponent();
        }

        public void Update()
        {
            Stop();
            scan_LogBox.Text = "";
        }

        /// <summary>
        /// Requests cancellation, which the worker notices at its next CancellationPending check.
        /// Aborting a live grabber runs its finally block, which sets the signal the worker is
        /// waiting on, so the worker gets back to its loop and sees the cancel.
        /// </summary>
        public void Stop()
        {
            if (_scan_bw != null && _scan_bw.IsBusy) _scan_bw.CancelAsync();
            if (_grabberThread != null && _grabberThread.IsAlive) _grabberThread.Abort();
        }

        private void Log(string message, bool error)
        {
            // Invoke blocks the caller until the UI thread has appended the text, so lines appear
            // in call order from both threads.
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                // Auto-scroll happens only when the last line was already visible before
                // appending; a user who scrolled up to read keeps their position.
                bool scrollDown = scan_LogBox.GetLastVisibleLineIndex() == scan_LogBox.LineCount - 1;

                // Error lines are indented and tagged instead of timestamped, so they sit under
                // the timestamped step they belong to.
                if (error) scan_LogBox.AppendText("\t[" + Internationalization.Error + "] " + message + Environment.NewLine);
                else scan_LogBox.AppendText("[" + DateTime.Now.ToLongTimeString() + "] " + message + Environment.NewLine);

                if (scrollDown)
                {
                    scan_LogBox.ScrollToEnd();
                }
            }));
        }

        /// <summary>
        /// Resets the bar to zero along with the new maximum; each pass or folder then counts up
        /// from zero by one per item.
        /// </summary>
        private void UpdateProgressMaximum(int max)
        {
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                scan_progressBar.Value = 0;
                scan_progressBar.Maximum = max;
            }));
        }

        /// <summary>
        /// Doubles as start and cancel: while a worker is busy, the click only calls Stop; the
        /// button label is switched back by Scan_Completed.
        /// </summary>
        private void Scan_ScanButton_Click(object sender, RoutedEventArgs e)
        {
            if (_scan_bw != null && _scan_bw.IsBusy)
            {
                Stop();
                return;
            }
            scan_LogBox.Clear();
            // A maximum of 1 gives the empty bar a valid range until the worker sets the real
            // count.
            scan_progressBar.Maximum = 1;

            _scan_bw = new BackgroundWorker();
            _scan_bw.WorkerReportsProgress = true;
            _scan_bw.WorkerSupportsCancellation = true;
            _scan_bw.DoWork += Do_MusicScan;
            _scan_bw.ProgressChanged += Scan_ProgressChanged;
            _scan_bw.RunWorkerCompleted += Scan_Completed;

            if (LocalMusicFolderScan != null) LocalMusicFolderScan();

            Log(Internationalization.Starting_Scan, false);
            _localFolders = this.GetLocalFolders();
            _scan_bw.RunWorkerAsync();

            scan_scanButton.Content = Internationalization.Cancel;
        }

        /// <summary>
        /// Collects the text of every "music" element in folderlist.xml under INFO_FOLDER; a
        /// missing file gives an empty list, so the second pass adds nothing.
        /// </summary>
        private StringCollection GetLocalFolders()
        {
            StringCollection folders = new StringCollection();

            if (File.Exists(GlobalSettings.INFO_FOLDER + "\\folderlist.xml"))
            {
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(GlobalSettings.INFO_FOLDER + "\\folderlist.xml"))
                {
                    try
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                if (reader.Name.Equals("music"))
                                {
                                    // Moves from the element to its content node; for
                                    // <music>D:\Music</music> that is the text node, whose Value
                                    // "D:\Music" is added. An empty element yields the end tag's
                                    // empty Value, which AddMusicFiles later logs as a path that
                                    // doesn't exist.
                                    reader.Read();
                                    folders.Add(reader.Value);
                                }
                            }
                        }
                    }
                    catch (System.Xml.XmlException e)
                    {
                        // A malformed file stops reading at the error; folders read before it are
                        // kept and returned.
                        ErrorLogger.Log("Scan_Tab.GetLocalFolders(); An error occurred while trying to read the xml file 'info\\folderlist.xml'", e);
                        Log(Internationalization.Error_Folderlist, true);
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }

            return folders;
        }

        /// <summary>
        /// Runs on the worker thread. Any exception is logged here and swallowed, so the worker
        /// ends normally and Scan_Completed still reports the elapsed time.
        /// </summary>
        private void Do_MusicScan(object sender, DoWorkEventArgs e)
        {
            try
            {
                _start = DateTime.Now;

                Log(Internationalization.Music_Scan_Step_1, false);
                if (!musicDatabase.IsConnected) musicDatabase.Connect();
                // The same list serves both passes: here it drives the delete check, and later it
                // is the lookup that keeps known paths from being inserted again.
                List<FileModeMusicPath> allDBFiles = musicDatabase.GetAllTrackFiles();
                // Step 1 progress is one unit per database track, e.g. 250 tracks give a maximum
                // of 250.
                UpdateProgressMaximum(allDBFiles.Count);
                int artistId = 0;
                foreach (FileModeMusicPath dbFile in allDBFiles)
                {
                    // Checked before each track, so a cancel stops at the next track boundary and
                    // step 2 never runs.
                    if (_scan_bw.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    _scan_bw.ReportProgress(1);

                    if (!File.Exists(dbFile.Path))
                    {
                        try
                        {
                            Log(String.Format(Internationalization.Delete_From_Database, dbFile.Path), false);
                        }
                        catch (FormatException fe)
                        {
                            ErrorLogger.Log("Internationalization.Delete_From_Database; Not in correct format, see [language].xml file", fe);
                            Log(String.Format("Deleting {0} from database", dbFile.Path), false);
                        }
                        musicDatabase.DeleteTrack(dbFile.Path, out artistId);
                    }
                }

                // Catches a cancel requested after the last track was checked.
                if (_scan_bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                Log(Internationalization.Database_Check_Completed, false);
                UpdateProgressMaximum(1);

                Log(Internationalization.Music_Scan_Step_2, false);
                this.AddMusicFiles(allDBFiles, e);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Scan_Tab.bw_DoMusicScan(s,e)", ex);
            }
        }

        /// <summary>
        /// Genres and artists are loaded once and kept as caches; the insert helpers append every
        /// new row to these lists, so later files by the same artist or genre reuse it instead of
        /// inserting a duplicate.
        /// </summary>
        private void AddMusicFiles(List<FileModeMusicPath> allDBFiles, DoWorkEventArgs e)
        {
            List<HomeMedia_Main.Common_Files.DatabaseObjects.Genre> allGenres = musicDatabase.GetGenres(false, null);
            List<Artist> allArtists = musicDatabase.GetArtists(false);

            foreach (string folder in _localFolders)
            {
                // A missing folder is logged and skipped; the remaining folders still run.
                if (Directory.Exists(folder))
                {
                    StringCollection localFiles = this.GetFiles(folder);

                    // GetFiles returns null only when it saw cancellation during its search.
                    if (localFiles == null)
                    {
                        e.Cancel = true;
                        return;
                    }

                    foreach (string path in localFiles)
                    {
                        if (_scan_bw.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        // The maximum for this folder was set by GetFiles, so each file advances
                        // the bar one step out of files plus one.
                        _scan_bw.ReportProgress(1);

                        FileModeMusicPath fileModePath = new FileModeMusicPath(path);

                        if (!allDBFiles.Contains(fileModePath))//Only add MusicFile if it isn't already in the database
                        {
                            // Tags are parsed only for paths not yet known, so unchanged files are
                            // skipped without being read.
                            fileModePath.Parse();
                            if (!fileModePath.HasParseFailed)
                            {
                                Log(String.Format("{0}: {1} [{2}] - {3} {4}", Internationalization.Parsed_Track, fileModePath.ParsedArtist, fileModePath.ParsedAlbum, fileModePath.ParsedTrack, fileModePath.ParsedTrackTitle), false);

                                this.InsertMusicFile(fileModePath, allGenres, allArtists);

                                // Marking the path known means that if the same path turns up
                                // again later in this scan, e.g. from another folder entry
                                // covering it, it is not inserted twice.
                                allDBFiles.Add(fileModePath);
                            }
                            else
                            {
                                // Files whose tags fail to parse are logged and skipped, and are
                                // not added to allDBFiles.
                                Log(String.Format("{0} {1}", Internationalization.Error_Parse_Failed, fileModePath.Path), true);
                            }
                        }
                    }
                }
                else
                {
                    Log(String.Format("{0} {1}", Internationalization.Path_Not_Exists, folder), true);
                }
            }
        }

        /// <summary>
        /// Searches one folder for each pattern in the AUDIO_EXTENSIONS setting and returns the
        /// collected paths, or null when cancellation is seen between patterns.
        /// </summary>
        private StringCollection GetFiles(string path)
        {
            // The defaults are patterns such as "*.mp3", passed to FileUtil.AddFilesTo one at a
            // time.
            string[] extensions = Properties.Settings.Default.AUDIO_EXTENSIONS.Cast<string>().ToArray();

            StringCollection allFiles = new StringCollection();

            try
            {
                // Localized format strings come from the language files and may lack a valid
                // placeholder; a FormatException falls back to built-in English text here and in
                // the other such blocks.
                Log(String.Format(Internationalization.Searching, path), false);
            }
            catch (FormatException ex)
            {
                ErrorLogger.Log("Internationalization.Searching; Not in correct format, see [language].xml file", ex);
                Log(String.Format("Searching {0}", path), false);
            }

            foreach (string ext in extensions)
            {
                if (_scan_bw.CancellationPending)
                {
                    return null;
                }
                try
                {
                    FileUtil.AddFilesTo(path, ext, ref allFiles);
                }
                catch (Exception ex)
                {
                    // An error for one pattern is logged and the remaining patterns still run.
                    ErrorLogger.Log(String.Format("Scan_Tab.GetFiles(a, e); MUSIC An error occurred while trying to get files with extension '{0}'", ext), ex);
                }
            }
            // Only exactly one file uses the singular text; zero and two or more use the plural,
            // e.g. "0 files found."
            if (allFiles.Count == 1)
            {
                Log(Internationalization.File_Found, false);
            }
            else
            {
                try
                {
                    Log(String.Format(Internationalization.File_Found_Plural, allFiles.Count), false);
                }
                catch (FormatException ex)
                {
                    ErrorLogger.Log("Internationalization.File_Found_Plural; Not in correct format, see [language].xml file", ex);
                    Log(String.Format("{0} files found.", allFiles.Count), false);
                }
            }

            // Resets the bar for this folder with one unit per file plus one, e.g. 40 files give a
            // maximum of 41.
            UpdateProgressMaximum(allFiles.Count + 1);

            return allFiles;
        }

        /// <summary>
        /// Inserts one parsed track after resolving its artist and then its album against the
        /// cached lists, inserting whichever is missing; each step depends on the one before it.
        /// </summary>
        private void InsertMusicFile(FileModeMusicPath musicPath, List<HomeMedia_Main.Common_Files.DatabaseObjects.Genre> allGenres, List<Artist> allArtists)
        {
            //Artist
            Artist artist = new Artist(-1, musicPath.ParsedArtist);
            // The lookup uses Artist's own equality against a throwaway instance with Id -1 built
            // from the parsed name.
            int artistIndex = allArtists.IndexOf(artist);
            if (artistIndex == -1)
            {
                // Images are fetched before InsertArtist so the poster and backdrop paths go in
                // with the row; this blocks the worker for up to GRAB_IMAGE_TIMEOUT.
                GrabArtistImages(ref artist);
                musicDatabase.InsertArtist(artist);
                allArtists.Add(artist);
            }
            else
            {
                artist = allArtists[artistIndex];
            }

            //Album
            Album album = new Album(-1, musicPath.ParsedAlbum);
            // Album work needs a non-negative artist Id; otherwise album keeps the -1 it was built
            // with, and the track step below is skipped as well.
            if (artist != null && artist.Id >= 0)
            {
                int albumIndex = -1;
                // Albums are matched only among this artist's cached albums, so the same title
                // under two artists gives two albums.
                if ((albumIndex = artist.Albums.IndexOf(album)) != -1)
                {
                    album = artist.Albums[albumIndex];
                }
                else
                {
                    album.Year = musicPath.ParsedYear;
                    album.ArtistId = artist.Id;
                    album.Genre = GetGenre(musicPath.ParsedGenres, allGenres);
                    //For albums always check the mp3 cover temp file first
                    //If no cover was found, use the online resource
                    string coverTempFile;
                    bool isTemp = musicPath.GetParsedCover(out coverTempFile);
                    album.CoverPath = coverTempFile;
                    // A null or empty cover path from the tags triggers the online lookup, which
                    // may also fill a Year of 0.
                    if (String.IsNullOrEmpty(album.CoverPath))
                    {
                        GrabAlbumCover(artist.Name, ref album);
                    }
                    // InsertAlbum runs before the temp file is deleted, so the cover path still
                    // names an existing file during the insert.
                    musicDatabase.InsertAlbum(album);
                    //Delete the temp file if it was a temp file
                    if (isTemp && !FileUtil.DeleteTempFile(coverTempFile))
                    {
                        ErrorLogger.LogWarning("Scan_Tab.InsertMusicFile(m,a,a);\nCouldn't delete temporary file: " + coverTempFile);
                    }
                    // Caching the album on the artist lets later tracks of the same album find it
                    // at the lookup above.
                    artist.Albums.Add(album);
                }
            }

            //Track
            if (album != null && album.Id >= 0)
            {
                // Disc, duration and number come straight from the parsed tags; the track is also
                // added to album.Tracks.
                Track track = new Track(-1, musicPath.ParsedTrackTitle, musicPath.Path);
                track.Disc = musicPath.ParsedDisc;
                track.Duration = musicPath.ParsedDuration;
                track.Number = musicPath.ParsedTrack;
                track.AlbumId = album.Id;
                musicDatabase.InsertTrack(track);
                album.Tracks.Add(track);
            }
        }

        /// <summary>
        /// Looks up poster and backdrop paths on a separate background thread while the worker
        /// waits on signal. Whichever comes first sets it: the grabber's finally block (after
        /// success, failure or abort) or the one-shot timer after GRAB_IMAGE_TIMEOUT. An unfinished
        /// grabber is then aborted. The lock and signalClosed keep a late setter from touching the
        /// event once it is closed.
        /// </summary>
        private void GrabArtistImages(ref Artist artist)
        {
            //Create temporary variables to pass values in and out of the thread
            Artist tmpArtist = artist;
            // Set only on a normal finish; false after the wait means the timer won, an exception
            // was logged, or the thread was aborted.
            bool grabbingFinished = false;
            // True once the signal is closed; a later Set is skipped.
            bool signalClosed = false;
            AutoResetEvent signal = new AutoResetEvent(false);
            _grabberThread = new Thread(() =>
            {
                try
                {
                    Log(Internationalization.Grabbing_Images + "...", false);
                    // Either lookup may return null or empty; both empty is logged as nothing
                    // found but still counts as finished.
                    tmpArtist.PosterPath = HomeMedia_DatabaseManager.Music_Files.Grabber.Discogsv2.GetArtistImage(tmpArtist.Name);
                    tmpArtist.BackdropPath = HomeMedia_DatabaseManager.Music_Files.Grabber.Htbackdrops.FindBackdrop(tmpArtist.Name);
                    if (String.IsNullOrEmpty(tmpArtist.PosterPath) && String.IsNullOrEmpty(tmpArtist.BackdropPath)) Log(Internationalization.Info_Nothing_Found, true);
                    grabbingFinished = true;
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    ErrorLogger.Log("Scan_Tab.GrabArtistImages(m); An error occurred while trying to find artist images online", ex);
                }
                finally
                {
                    // The finally block also runs on abort, so an aborted grabber still wakes the
                    // waiting worker.
                    lock (signal) { if (!signalClosed) signal.Set(); }
                }
            });

            _grabberThread.IsBackground = true;
            // A due time of GRAB_IMAGE_TIMEOUT with period -1 makes the timer fire once, e.g. a
            // timeout of 10000 wakes the worker after ten seconds if the grabber is still working.
            Timer timeout = new Timer(o => { lock (signal) { if (!signalClosed) signal.Set(); } }, null, GlobalSettings.GRAB_IMAGE_TIMEOUT, -1);

            _grabberThread.Start();
            signal.WaitOne();
            // Disposing stops a timer that has not fired yet.
            timeout.Dispose();

            // On timeout the grabber is still running, so it is aborted; whatever it had already
            // written to tmpArtist is kept.
            if (!grabbingFinished && _grabberThread != null && _grabberThread.IsAlive)
            {
                _grabberThread.Abort();
            }
            // Closing inside the lock with the flag set means any later Set is skipped instead of
            // reaching a closed handle.
            lock (signal) { signalClosed = true; signal.Close(); }

            // C# forbids a ref parameter inside a lambda, so the thread worked on tmpArtist and
            // the result is copied back here.
            artist = tmpArtist;
        }

        /// <summary>
        /// Uses the same thread, timer and signal pattern as GrabArtistImages, applied to one album
        /// lookup.
        /// </summary>
        private void GrabAlbumCover(string artistName, ref Album album)
        {
            //Create temporary variables to pass values in and out of the thread
            Album tmpAlbum = album;
            bool grabbingFinished = false;
            // True once the signal is closed; a later Set is skipped.
            bool signalClosed = false;
            AutoResetEvent signal = new AutoResetEvent(false);
            _grabberThread = new Thread(() =>
            {
                try
                {
                    Log(Internationalization.Grabbing_Images + "...", false);
                    HomeMedia_DatabaseManager.Music_Files.Grabber.OnlineAlbum onlineAlbum = HomeMedia_DatabaseManager.Music_Files.Grabber.Discogsv2.GetAlbum(artistName, tmpAlbum.Title);
                    // Only the first cover is used; the online year replaces the album's year only
                    // when the tags gave 0.
                    if (onlineAlbum != null && onlineAlbum.Covers.Count > 0)
                    {
                        tmpAlbum.CoverPath = onlineAlbum.Covers[0];
                        if (tmpAlbum.Year == 0)
                        {
                            tmpAlbum.Year = onlineAlbum.Year;
                        }
                    }

                    else Log(Internationalization.Info_Nothing_Found, true);
                    grabbingFinished = true;
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    ErrorLogger.Log("Scan_Tab.GrabAlbumCover(m); An error occurred while trying to find album cover online", ex);
                }
                finally
                {
                    lock (signal) { if (!signalClosed) signal.Set(); }
                }
            });

            _grabberThread.IsBackground = true;
            Timer timeout = new Timer(o => { lock (signal) { if (!signalClosed) signal.Set(); } }, null, GlobalSettings.GRAB_IMAGE_TIMEOUT, -1);
            _grabberThread.Start();
            signal.WaitOne();
            timeout.Dispose();

            if (!grabbingFinished && _grabberThread != null && _grabberThread.IsAlive)
            {
                _grabberThread.Abort();
            }
            lock (signal) { signalClosed = true; signal.Close(); }

            // Copies the result back to the ref parameter, which the lambda could not capture.
            album = tmpAlbum;
        }

        /// <summary>
        /// Returns the first matched genre if possible. Inserts a new genre if no match is found
        /// </summary>
        /// <param name="parsedGenres">Genre names</param>
        /// <param name="allGenres">Database genres</param>
        /// <returns>First matched genre if possible, else a new genre</returns>
        private HomeMedia_Main.Common_Files.DatabaseObjects.Genre GetGenre(string[] parsedGenres, List<HomeMedia_Main.Common_Files.DatabaseObjects.Genre> allGenres)
        {
            // One Genre instance is reused as the search key, with only its Name changed for each
            // IndexOf.
            HomeMedia_Main.Common_Files.DatabaseObjects.Genre g = new HomeMedia_Main.Common_Files.DatabaseObjects.Genre();
            if (parsedGenres == null || parsedGenres.Length == 0)
            {
                // With no parsed genres the search is for "Unknown" alone, which is reused if the
                // database has it and inserted otherwise.
                parsedGenres = new[] { "Unknown" };
            }
            int index = -1;
            foreach (string genre in parsedGenres)
            {
                g.Name = genre;
                if ((index = allGenres.IndexOf(g)) != -1)
                {
                    return allGenres[index];
                }
            }
            // No name matched, so the first parsed name is inserted. For example, ["Jazzish",
            // "Jazz"] with only "Rock" in the database inserts "Jazzish"; had "Jazz" been there,
            // the loop would have returned it. A blank first name becomes "Unknown", which is
            // taken when it exists already.
            g.Name = parsedGenres[0];
            if (String.IsNullOrWhiteSpace(g.Name))
            {
                g.Name = "Unknown";
                if ((index = allGenres.IndexOf(g)) != -1)
                    return allGenres[index];
            }
            // The new genre is appended to the cache so later albums with the same name find it
            // instead of inserting it again.
            musicDatabase.InsertGenre(g);
            allGenres.Add(g);
            return g;
        }

        /// <summary>
        /// Runs on the UI thread, where the worker was created; ProgressPercentage is used as a
        /// step count rather than a percentage, so each ReportProgress(1) adds one.
        /// </summary>
        private void Scan_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            scan_progressBar.Value += e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the UI thread after the worker ends for any reason; it restores the button
        /// label, clears the bar and logs the elapsed time in the largest whole unit.
        /// </summary>
        private void Scan_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (LocalMusicFolderScanCompleted != null) LocalMusicFolderScanCompleted();
                scan_scanButton.Content = Internationalization.Scan;

                scan_progressBar.Value = 0;
                TimeSpan elapsed = DateTime.Now.Subtract(_start);
                string time = "";

                // Examples: 0.4 s gives "400" with the milliseconds label, 42.7 s gives "42", 75 s
                // gives "1:15", and 1 h 2 min 5 s gives "1:02:05"; units after the leading one are
                // padded to two digits.
                if ((int)elapsed.TotalHours == 0)
                {
                    if ((int)elapsed.TotalMinutes == 0)
                    {
                        if ((int)elapsed.TotalSeconds == 0)
                        {
                            time = String.Format("{0} {1}", elapsed.Milliseconds, Internationalization.Milliseconds);
                        }
                        else
                        {
                            time = String.Format("{0} {1}", elapsed.Seconds, Internationalization.Seconds);
                        }
                    }
                    else
                    {
                        time = String.Format("{0}:{1} {2}", elapsed.Minutes, elapsed.Seconds.ToString().PadLeft(2, '0'), Internationalization.Minutes);
                    }
                }
                else
                {
                    time = String.Format("{0}:{1}:{2} {3}", elapsed.Hours, elapsed.Minutes.ToString().PadLeft(2, '0'), elapsed.Seconds.ToString().PadLeft(2, '0'), Internationalization.Hours);
                }
                try
                {
                    Log(String.Format(Internationalization.Scan_Completed, time), false);
                }
                catch (FormatException ex)
                {
                    ErrorLogger.Log("Internationalization.Scan_Completed; Not in correct format, see [language].xml file", ex);
                    Log(String.Format("Scan completed in {0}.", time), false);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the hook or formatting are logged and swallowed, so none escapes
                // the completion handler.
                ErrorLogger.Log("Scan_Tab.Bw_ScanCompleted(s,e) MUSIC", ex);
            }
        }
    }
}
