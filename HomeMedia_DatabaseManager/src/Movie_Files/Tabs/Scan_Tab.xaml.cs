/*
 * Runs a movie scan on a BackgroundWorker in two phases: it first deletes database entries whose
 * files are gone, then walks each folder listed in folderlist.xml and looks up new video files
 * through the grabber chosen in settings. Consecutive files that resolve to the same result Id are
 * grouped into one movie with several files, which is saved when the Id changes or the folder
 * ends. Each online lookup runs on its own background thread, bounded by a one-shot timeout timer,
 * and Stop cancels the worker and aborts that thread. The worker reaches the UI only through
 * Dispatcher.Invoke in Log and UpdateProgressMaximum, or through ReportProgress.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using HomeMedia_DatabaseManager.Movie_Files.Grabber;
using HomeMedia_DatabaseManager.Properties;
using HomeMedia_Main;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.Movie_Files;
using DatabaseObjects = HomeMedia_Main.Movie_Files.DatabaseObjects;
using Genre = HomeMedia_Main.Common_Files.DatabaseObjects.Genre;

#endregion

namespace HomeMedia_DatabaseManager.Movie_Files.Tabs
{
  /// <summary>
  /// Interaction logic for Scan_Tab.xaml
  /// </summary>
  public partial class Scan_Tab : UserControl
  {
    /// <summary>
    /// Used by the worker and by Convert without a null check, so it must be set before a scan
    /// starts; if it is unset, Do_MovieScan's catch logs the exception.
    /// </summary>
    public MovieDatabase MovieDatabase { get; set; }
    /// <summary>
    /// Recreated on every scan start; Stop and the scan button check it for null and IsBusy.
    /// </summary>
    private BackgroundWorker _scan_bw;
    /// <summary>
    /// Filled on the UI thread just before RunWorkerAsync, and only read afterwards by the worker
    /// in AddMovieFiles.
    /// </summary>
    private StringCollection _localFolders;
    /// <summary>
    /// Set when the worker starts; Scan_Completed subtracts it to get the elapsed time.
    /// </summary>
    private DateTime _start;
    /// <summary>
    /// Holds the most recently started lookup thread, reassigned for every lookup, so that Stop can
    /// abort the one currently running.
    /// </summary>
    private Thread _grabberThread;

    public delegate void Notifier();

    /// <summary>
    /// Called directly on the UI thread: this one before the worker starts, the Completed one from
    /// Scan_Completed.
    /// </summary>
    public Notifier LocalMovieFolderScan;
    public Notifier LocalMovieFolderScanCompleted;

    public Scan_Tab()
    {
      InitializeComponent();
    }

    public void Update()
    {
      Stop();
      scan_LogBox.Clear();
    }

    /// <summary>
    /// CancelAsync only sets a flag that the worker reads at its next CancellationPending check.
    /// Aborting the lookup thread runs its finally block, which sets the signal and releases the
    /// worker's wait early.
    /// </summary>
    public void Stop()
    {
      if (_scan_bw != null)
        if (_scan_bw.IsBusy)
          _scan_bw.CancelAsync();
      if (_grabberThread != null)
        if (_grabberThread.IsAlive)
          _grabberThread.Abort();
    }

    private void Log(string message, bool error)
    {
      // Invoke is synchronous, so a worker-thread call waits until the text has been appended.
      Dispatcher.Invoke(new Action(() =>
      {
        // Auto-scrolls only when the last line was already visible, so a user who has scrolled up
        // to read earlier output keeps their place.
        bool scrollLogToBottom = scan_LogBox.GetLastVisibleLineIndex() == scan_LogBox.LineCount - 1;
        // Error lines are tab-indented and prefixed with the localized error word instead of a
        // timestamp.
        if (error)
          scan_LogBox.AppendText(string.Format("\t[{0}] {1}{2}", Internationalization.Error, message, Environment.NewLine));
        else
          scan_LogBox.AppendText(string.Format("[{0}] {1}{2}", DateTime.Now.ToLongTimeString(), message, Environment.NewLine));
        if (scrollLogToBottom)
          scan_LogBox.ScrollToEnd();
      }));
    }

    private void UpdateProgressMaximum(int max)
    {
      // Each phase resets the bar: the database count for the check, 1 between phases, then file
      // count plus one for each folder.
      Dispatcher.Invoke(new Action(() =>
      {
        scan_progressBar.Value = 0;
        scan_progressBar.Maximum = max;
      }));
    }


    #region Scan

    private void Scan_ScanButton_Click(object sender, RoutedEventArgs e)
    {
      // The same button toggles: while a scan is running, a click cancels it instead of starting
      // another.
      if (_scan_bw != null)
        if (_scan_bw.IsBusy)
        {
          Stop();
          return;
        }
      scan_LogBox.Clear();
      scan_progressBar.Maximum = 1;
      _scan_bw = new BackgroundWorker();
      _scan_bw.WorkerReportsProgress = true;
      _scan_bw.WorkerSupportsCancellation = true;
      _scan_bw.DoWork += Do_MovieScan;
      _scan_bw.ProgressChanged += Scan_ProgressChanged;
      _scan_bw.RunWorkerCompleted += Scan_Completed;

      // The start notifier fires before the folder list is read, on the UI thread.
      if (LocalMovieFolderScan != null) //Signal that the scan has started
        LocalMovieFolderScan();

      Log(Internationalization.Starting_Scan, false);
      // Reading the folders on the UI thread means the worker never reads the XML file itself.
      _localFolders = GetLocalFolders();
      _scan_bw.RunWorkerAsync();
      // Scan_Completed restores the Scan caption on finish, cancel or failure.
      scan_scanButton.Content = Internationalization.Cancel;
    }

    private StringCollection GetLocalFolders()
    {
      // A missing file gives an empty collection, so phase two adds nothing.
      StringCollection localFolders = new StringCollection();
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
                if (reader.Name.Equals("movie"))
                {
                  // Moves from the movie element to its child node; that node's Value, normally
                  // the element text, is taken as the folder path.
                  reader.Read();
                  localFolders.Add(reader.Value);
                }
              }
            }
          }
          catch (System.Xml.XmlException exc)
          {
            //while trying to read the xml file
            ErrorLogger.Log("Scan_Tab.GetLocalFolders(m); An error occurred while trying to read the xml file 'info\\folderlist.xml'", exc);
            // Folders read before the malformed part of the XML stay in the collection and are
            // still scanned.
            Log(Internationalization.Error_Folderlist, true);
          }
          finally
          {
            //done reading the xml file
            reader.Close();
          }
        }
      }
      return localFolders;
    }

    private void Do_MovieScan(object sender, DoWorkEventArgs e)
    {
      try
      {
        // Runs on the worker thread; every UI access below goes through Log, UpdateProgressMaximum
        // or ReportProgress.
        _start = DateTime.Now;
        Log(Internationalization.Movie_Scan_Step_1, false);
        if (!MovieDatabase.IsConnected)
          MovieDatabase.Connect();

        List<FileModeMoviePath> allDBFiles = MovieDatabase.GetAllFiles();
        UpdateProgressMaximum(allDBFiles.Count);
        //--Delete all not available files
        //Remove everything which is gone
        int del = 0;
        int mergedDeleted = 0;
        foreach (FileModeMoviePath foundFile in allDBFiles)
        {
          // Setting e.Cancel before returning makes RunWorkerCompleted report the run as
          // cancelled.
          if (_scan_bw.CancellationPending)
          {
            e.Cancel = true;
            return;
          }
          //Update Progressbar
          _scan_bw.ReportProgress(1);

          if (!File.Exists(foundFile.Path))
          {
            // A localized format string with bad placeholders makes string.Format throw
            // FormatException; the catch logs it and falls back to fixed English text. The same
            // pattern recurs throughout this class.
            try
            {
              Log(string.Format(Internationalization.Delete_From_Database, foundFile.Path), false);
            }
            catch (FormatException exc)
            {
              ErrorLogger.Log("Internationalization.Delete_From_Database; Not in correct format, see [language].xml file", exc);
              Log(string.Format("Deleting {0} from database", foundFile.Path), false);
            }
            // del and mergedDeleted are overwritten by each call rather than summed.
            MovieDatabase.DeleteMovie(foundFile.Path, out del, out mergedDeleted);
          }
        }
        // Catches a cancel request that arrived after the last file of the loop.
        if (_scan_bw.CancellationPending)
        {
          e.Cancel = true;
          return;
        }
          
        Log(Internationalization.Database_Check_Completed, false);
        UpdateProgressMaximum(1);

        Log(Internationalization.Movie_Scan_Step_2, false);
        // The list is passed on so that files already stored are not looked up again.
        AddMovieFiles(allDBFiles, e);
      }
      catch (Exception exc)
      {
        // Any exception ends the scan after logging its message; Scan_Completed still runs.
        ErrorLogger.Log("Scan_Tab.Do_MovieScan(s,e)", exc);
        Log(exc.Message, true);
      }
    }

    private void AddMovieFiles(List<FileModeMoviePath> allDBFiles, DoWorkEventArgs e)
    {
      // The grabber is resolved once per scan from settings.
      IGrabber grabber = AvailableGrabbers.GetGrabber(Settings.Default.GRABBER);
      //Add missing movies to DB
      foreach (string localFolder in _localFolders)
      {
        if (Directory.Exists(localFolder))
        {
          //Iterate through all movie files inside the current localFolder
          #region movies
          FileModeMoviePath lastMovie = null;
          // The grouping state is reset for each folder, so a movie's files never span two
          // folders.
          MovieResult lastMovieResult = null;
          List<DatabaseObjects.File> lastMovieFiles = new List<DatabaseObjects.File>();
          StringCollection movies;
          //get a collection of all files inside localFolder or its subfolders
          if ((movies = GetFiles(localFolder)) == null)
          {
            e.Cancel = true;
            return;
          }
          //iterate over all files found
          foreach (string filename in movies)
          {
            if (_scan_bw.CancellationPending)
            {
              e.Cancel = true;
              return;
            }
            //Update Progressbar
            _scan_bw.ReportProgress(1);

            FileModeMoviePath movieFolder = new FileModeMoviePath(filename);
            // Tracks the last file iterated, whether or not it needed a lookup.
            lastMovie = movieFolder;
            //if filename is already present inside allDBFiles, we don't need to search for it
            if (!allDBFiles.Contains(movieFolder))
            {
              //parse the file's name
              movieFolder.Parse();
              MovieResult mRes;
              //if the file and its path got parsed correctly, try to find the movie online and add it to the database
              if (!movieFolder.HasParseFailed)
              {
                //if we have found movie results online, proceed.
                if (GrabMovieInformation(grabber, movieFolder, out mRes))
                {
                  if (mRes != null && mRes.IsSet)
                  {
                    //if there is no last movie or the result's id is not the same as the last movie's id
                    if (lastMovieResult == null || lastMovieResult.Id != mRes.Id)
                    {
                      //if there was a last movie, save it into the database
                      if (lastMovieResult != null && lastMovieFiles.Count > 0)
                      {
                        //saving movie => Add merged files
                        MovieDatabase.SaveMovie(Convert(lastMovieResult, lastMovieFiles[0].Path), lastMovieFiles, Convert(lastMovieResult.Director), Convert(lastMovieResult.Cast),
                                                lastMovieResult.CoverPath, lastMovieResult.BackdropPath);
                        // The file added here is the current one, which opens the new group, not
                        // the files just saved.
                        allDBFiles.Add(movieFolder);
                      }
                      lastMovieResult = mRes;
                      lastMovieFiles = new List<DatabaseObjects.File>();
                    }
                    //local posters are enabled
                    if (Settings.Default.SCAN_LOCAL_COVERS)
                    {
                      // Cuts at the last backslash, leaving the directory of the video file.
                      string dir = filename.Remove(filename.LastIndexOf('\\'));
                      StringCollection posterFiles = new StringCollection();
                      posterFiles.AddRange(Directory.GetFiles(dir, "*.jpg"));
                      posterFiles.AddRange(Directory.GetFiles(dir, "*.jpeg"));
                      if (posterFiles.Count > 0)
                      {
                        // The first jpg or jpeg found replaces the grabber's cover for the whole
                        // group, since lastMovieResult is now the current result.
                        lastMovieResult.CoverPath = posterFiles[0];
                      }
                    }
                    lastMovieFiles.Add(new DatabaseObjects.File(-1, filename));
                  }
                  else
                  {
                    try
                    {
                      Log(string.Format(Internationalization.Error_No_Matches, movieFolder.ParsedMovieTitle), true);
                    }
                    catch (FormatException exc)
                    {
                      ErrorLogger.Log("Internationalization.Error_No_Matches; Not in correct format, see [language].xml file", exc);
                      Log(string.Format("No matches for {0}.", movieFolder.ParsedMovieTitle), true);
                    }
                  }
                }
              }
              else
              {
                Log(string.Format("{0} {1}", Internationalization.Error_Parse_Failed, movieFolder.Path), true);
              }
            }
          }
          // The open group is saved after the loop; its extra progress tick fills the +1 slot that
          // GetFiles added to the maximum.
          if (lastMovieFiles.Count > 0)
          {
            _scan_bw.ReportProgress(1);
            //saving movie => Add merged files
            MovieDatabase.SaveMovie(Convert(lastMovieResult, lastMovieFiles[0].Path), lastMovieFiles, Convert(lastMovieResult.Director), Convert(lastMovieResult.Cast),
                                    lastMovieResult.CoverPath, lastMovieResult.BackdropPath);
            // lastMovie is the last file iterated, which may not belong to the saved group.
            if (lastMovie != null)
              allDBFiles.Add(lastMovie);
          }
          #endregion
        }
        else
        {
          Log(string.Format("{0} {1}", Internationalization.Path_Not_Exists, localFolder), true);
        }
      }
    }

    private StringCollection GetFiles(string path)
    {
      StringCollection movies = new StringCollection();

      try
      {
        Log(string.Format(Internationalization.Searching, path), false);
      }
      catch (FormatException exc)
      {
        ErrorLogger.Log("Internationalization.Searching; Not in correct format, see [language].xml file", exc);
        Log(string.Format("Searching {0}", path), false);
      }

      //Search Movies
      foreach (string extension in Settings.Default.VIDEO_EXTENSIONS)
      {
        // Returning null, rather than a partial list, tells AddMovieFiles to stop the whole scan.
        if (_scan_bw.CancellationPending)
          return null;
        try
        {
          HomeMedia_Main.Common_Files.FileUtil.AddFilesTo(path, extension, ref movies);
        }
        catch (Exception e)
        {
          ErrorLogger.Log(string.Format("Scan_Tab.GetFiles(a, e); MOVIE An error occurred while trying to get files with extension '{0}'", extension), e);
        }
      }

      // Only exactly one file uses the singular message; zero uses the plural form.
      if (movies.Count == 1)
        Log(Internationalization.File_Found, false);
      else
      {
        try
        {
          Log(string.Format(Internationalization.File_Found_Plural, movies.Count), false);
        }
        catch (FormatException exc)
        {
          ErrorLogger.Log("Internationalization.File_Found_Plural; Not in correct format, see [language].xml file", exc);
          Log(string.Format("{0} files found.", movies.Count), false);
        }
      }

      // One tick per file plus one for the final group save.
      UpdateProgressMaximum(movies.Count + 1);
      return movies;
    }

    private bool GrabMovieInformation(IGrabber grabber, FileModeMoviePath mp, out MovieResult movieResult)
    {
      // One result is returned as it is without a detail fetch; several results are rejected
      // unless TAKE_FIRST_MATCH is set, in which case details for the first are fetched.
      movieResult = null;
      Log(string.Format("{0}: {1}", Internationalization.Parsed_Movie_Title, mp.ParsedMovieTitle), false);

      //find movie online
      List<MovieResult> movies = GetMovieResultList(grabber, mp);
      // A null list means the search timed out or was aborted.
      if (movies == null || movies.Count == 0 || movies[0] == null)
      {
        try
        {
          Log(string.Format(Internationalization.Error_No_Matches, mp.ParsedMovieTitle), true);
        }
        catch (FormatException exc)
        {
          ErrorLogger.Log("Internationalization.Error_No_Matches; Not in correct format, see [language].xml file", exc);
          Log(string.Format("No matches for {0}.", mp.ParsedMovieTitle), true);
        }
        return false;
      }
      if (movies.Count > 1)
      {
        if (!Settings.Default.TAKE_FIRST_MATCH)
        {
          try
          {
            Log(string.Format(Internationalization.Error_Too_Many_Matches, movies.Count, mp.ParsedMovieTitle), true);
          }
          catch (FormatException exc)
          {
            ErrorLogger.Log("Internationalization.Error_Too_Many_Matches; Not in correct format, see [language].xml file", exc);
            Log(string.Format("{0} matches for {1} => Could not grab movie information.", movies.Count, mp.ParsedMovieTitle), true);
          }
          return false;
        }

        //movie info thread stuff
        MovieResult mres = null;
        bool grabbingFinished = false;
        // Released by whichever comes first: the lookup thread's finally block or the timeout
        // timer.
        AutoResetEvent signal = new AutoResetEvent(false);
        _grabberThread = new Thread(() =>
        {
          try
          {
            mres = grabber.GetMovieInfo(movies[0].Id);
            grabbingFinished = true;
          }
          catch (ThreadAbortException)
          {
            /** thread manually aborted */
          }
          catch (Exception e)
          {
            //while trying to search movies online
            ErrorLogger.Log("scan_Tab.AddMovieFiles(a, e); An error occurred while trying to find movie info online", e);
            mres = new MovieResult();
          }
          finally
          {
            signal.Set();
          }
        });
        // A background thread does not keep the process alive if the application exits mid-lookup.
        _grabberThread.IsBackground = true;
        // Fires once after GRAB_INFO_TIMEOUT; Timeout.Infinite as the period disables repeats.
        Timer timeout = new Timer(delegate
        {
          signal.Set();
        }, null, GlobalSettings.GRAB_INFO_TIMEOUT, Timeout.Infinite);
        _grabberThread.Start();

        signal.WaitOne(); //waiting for info grabber
        // Keeps the timer referenced until here, so it is not collected before it fires.
        timeout.Dispose();
        // Not finished while the thread is still alive means the timer won, so the lookup is
        // aborted and the file is skipped.
        if (!grabbingFinished && _grabberThread != null && _grabberThread.IsAlive)
        {
          _grabberThread.Abort();
          return false;
        }
        // After a caught exception this is an empty MovieResult, and the caller's IsSet check
        // decides whether it is used.
        movieResult = mres;
      }
      else
        movieResult = movies[0];
      return true;
    }

    private List<MovieResult> GetMovieResultList(IGrabber grabber, FileModeMoviePath mp)
    {
      // Stays null if the search is aborted, becomes an empty list if it throws, or is whatever
      // FindMovie returns.
      List<MovieResult> movies = null;
      bool grabbingFinished = false;
      //movie search threads stuff
      AutoResetEvent signal = new AutoResetEvent(false);
      _grabberThread = new Thread(() =>
      {
        try
        {
          movies = grabber.FindMovie(mp.ParsedMovieTitle);
          grabbingFinished = true;
        }
        catch (ThreadAbortException)
        {
          /** thread manually aborted */
        }
        catch (Exception e)
        {
          //while trying to search movies online
          ErrorLogger.Log("scan_Tab.AddMovieFiles(a, e); An error occurred while trying to find movie online", e);
          movies = new List<MovieResult>();
        }
        finally
        {
          signal.Set();
        }
      });
      _grabberThread.IsBackground = true;
      Timer timeout = new Timer(delegate
      {
        signal.Set();
      }, null, GlobalSettings.GRAB_INFO_TIMEOUT, Timeout.Infinite);
      _grabberThread.Start();

      signal.WaitOne();	//waiting for result timeout
      timeout.Dispose();
      // Same timeout rule as in GrabMovieInformation; null here makes the caller log "no matches".
      if (!grabbingFinished && _grabberThread != null && _grabberThread.IsAlive)
      {
        _grabberThread.Abort();
        return null;
      }
      return movies;
    }

    private DatabaseObjects.Movie Convert(MovieResult m, string path)
    {
      // The Files, Director and Actors lists are empty here; SaveMovie receives files and people
      // as separate arguments.
      DatabaseObjects.Movie movie = new DatabaseObjects.Movie();
      movie.Files = new List<DatabaseObjects.File>();
      movie.Director = new List<DatabaseObjects.Person>();
      movie.Actors = new List<DatabaseObjects.Person>();

      movie.Title = m.Title;
      movie.Tagline = m.Tagline;
      movie.Plot = m.Plot;
      movie.Rating = m.Rating;
      movie.Year = m.Year;
      movie.Runtime = m.Runtime;
      movie.Certification = m.Certification;
      // A DEFAULT_LANGUAGE_ID of zero or less falls back to language 1.
      if (HomeMedia_Main.Properties.Settings.Default.DEFAULT_LANGUAGE_ID > 0)
        movie.LangId = HomeMedia_Main.Properties.Settings.Default.DEFAULT_LANGUAGE_ID;
      else
        movie.LangId = 1;

      //ld, sd, hd definition
      long length = new FileInfo(path).Length;
      // Bytes to GiB: 734003200 bytes / 1024 / 1024 / 1024 ≈ 0.68. Below SD_MINIMUM gives ld, at
      // or above SD_MAXIMUM gives hd, anything between gives sd.
      double size = length / 1024f / 1024f / 1024f;
      if (size < HomeMedia_Main.Properties.Settings.Default.SD_MINIMUM)
        movie.Type = "ld";
        // ReSharper disable once ConditionIsAlwaysTrueOrFalse
      else if (size >= HomeMedia_Main.Properties.Settings.Default.SD_MAXIMUM)
        movie.Type = "hd";
      else
        movie.Type = "sd";

      //genres
      bool found = false;
      // The first grabber genre found among existing genres wins. If none is found, the first
      // non-empty name is added via AddGenre and its returned Id is used. With null or all-empty
      // genres, GenreId keeps its default.
      if (m.Genres != null)
      {
        int index = -1;
        List<Genre> genres = MovieDatabase.GetGenres(false);
        for (int i = 0; i < m.Genres.Count; i++)
        {
          // Existing genres are searched with IndexOf using a probe Genre built with Id -1 and the
          // grabber's name.
          if ((index = genres.IndexOf(new Genre(-1, m.Genres[i]))) != -1)
          {
            movie.GenreId = genres[index].Id;
            found = true;
            break;
          }
        }
        if (!found)
        {
          for (int i = 0; i < m.Genres.Count; i++)
          {
            if (!string.IsNullOrEmpty(m.Genres[i]))
            {
              Genre g = new Genre(-1, m.Genres[i]);
              g = MovieDatabase.AddGenre(g);
              movie.GenreId = g.Id;
              break;
            }
          }
        }
      }
      return movie;
    }

    /// <summary>
    /// Returns an empty list for null input; blank names and names already added are skipped,
    /// keeping the first occurrence.
    /// </summary>
    private List<DatabaseObjects.Person> Convert(List<PersonResult> persons)
    {
      List<DatabaseObjects.Person> people = new List<DatabaseObjects.Person>();
      if (persons == null)
        return people;
      foreach (PersonResult p in persons)
        if (!string.IsNullOrWhiteSpace(p.Name) && IndexOfName(people, p.Name) == -1)
          people.Add(new DatabaseObjects.Person(-1, p.Name));
      return people;
    }

    /// <summary>
    /// Compares each Person to the plain name string through Person.Equals and returns the first
    /// matching position, or -1.
    /// </summary>
    int IndexOfName(List<DatabaseObjects.Person> persons, string name)
    {
      int i = 0;
      foreach (DatabaseObjects.Person p in persons)
      {
        if (p.Equals(name))
          return i;
        i++;
      }
      return -1;
    }

    private void Scan_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      // Every ReportProgress call in this class passes 1, so the bar counts items rather than
      // percentages.
      scan_progressBar.Value += e.ProgressPercentage;
    }

    private void Scan_Completed(object sender, RunWorkerCompletedEventArgs e)
    {
      // Runs on the UI thread after success, cancellation or an exception in the worker.
      try
      {
        if (LocalMovieFolderScanCompleted != null) //signal that scan completed.
          LocalMovieFolderScanCompleted();
        scan_scanButton.Content = Internationalization.Scan;
        scan_progressBar.Value = 0;
        TimeSpan ts = DateTime.Now.Subtract(_start);
        string elapsedText = "";
        // The largest non-zero unit picks the format, e.g. 75 s gives "1:15" minutes, 0.4 s gives
        // "400" milliseconds, and 3725 s gives "1:02:05" hours.
        if ((int)ts.TotalHours == 0)
        {
          if ((int)ts.TotalMinutes == 0)
          {
            if ((int)ts.TotalSeconds == 0)
            {
              // ReSharper disable once SpecifyACultureInStringConversionExplicitly
              elapsedText = string.Format("{0} {1}", ts.Milliseconds, Internationalization.Milliseconds);
            }
            else
            {
              // ReSharper disable once SpecifyACultureInStringConversionExplicitly
              elapsedText = string.Format("{0} {1}", ts.Seconds, Internationalization.Seconds);
            }
          }
          else
          {
            // ReSharper disable once SpecifyACultureInStringConversionExplicitly
            elapsedText = string.Format("{0}:{1} {2}", ts.Minutes, ts.Seconds.ToString().PadLeft(2, '0'), Internationalization.Minutes);
          }
        }
        else
        {
          // ReSharper disable once SpecifyACultureInStringConversionExplicitly
          elapsedText = string.Format("{0}:{1}:{2} {3}", ts.Hours, ts.Minutes.ToString().PadLeft(2, '0'), ts.Seconds.ToString().PadLeft(2, '0'), Internationalization.Hours);
        }
        try
        {
          Log(string.Format(Internationalization.Scan_Completed, elapsedText), false);
        }
        catch (FormatException exc)
        {
          ErrorLogger.Log("Internationalization.Scan_Completed; Not in correct format, see [language].xml file", exc);
          Log(string.Format("Scan completed in {0}.", elapsedText), false);
        }
      }
      catch (Exception exc)
      {
        ErrorLogger.Log("Scan_Tab.Scan_Completed(s,e) MOVIE", exc);
      }
    }

    #endregion
  }
}
