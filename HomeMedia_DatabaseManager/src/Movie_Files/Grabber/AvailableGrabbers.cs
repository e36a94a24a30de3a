/*
 * Finds grabber scripts (.cs files in the grabber folder beside the program) and turns them into
 * usable grabbers. GetGrabberList collects each script's name without its extension and reports
 * whether the name stored in Settings.Default.GRABBER is among them. GetGrabberOnlyIfValid
 * compiles a named script at run time and gives null when the file is missing or fails to load,
 * and GetGrabber falls back to a TMDBGrabber on that null. Errors are logged through ErrorLogger
 * rather than thrown to the caller.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using CSScriptLibrary;
using HomeMedia_Main.logging;
using HomeMedia_DatabaseManager.Properties;

namespace HomeMedia_DatabaseManager.Movie_Files.Grabber
{
    public static class AvailableGrabbers
    {
        public const string DEFAULT_GRABBER_FILE = "en_TMDb";

        /// <summary>
        /// Kept without the dot so it builds both the search pattern "*.cs" and a file name such as
        /// "en_TMDb.cs", keeping listing and loading in agreement.
        /// </summary>
        private const string extension = "cs";

        /// <summary>
        /// Retrieves list of available grabbers
        /// </summary>
        /// <returns>(ObservableCollection<DisplayedGrabber>) List of available grabbers</returns>
        public static ObservableCollection<DisplayedGrabber> GetGrabberList(out bool defaultExists)
        {
            ObservableCollection<DisplayedGrabber> grabberList = new ObservableCollection<DisplayedGrabber>();

            // Assigned before the try so the out parameter has a value even when listing fails.
            defaultExists = false;

            try
            {
                // The grabber folder beside the program, the one GetGrabberOnlyIfValid loads from.
                string[] files = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "grabber"), string.Format("*.{0}", extension));
                string fileName;

                foreach (string filePath in files)
                {
                    fileName = Path.GetFileNameWithoutExtension(filePath);

                    grabberList.Add(new DisplayedGrabber(fileName));

                    // string.Equals is ordinal and case-sensitive: a file "en_TMDb.cs" gives
                    // "en_TMDb" and sets the flag only if the setting has the same text and case.
                    if (fileName.Equals(Settings.Default.GRABBER)) defaultExists = true;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // After a failure the returned collection holds only the entries added before the
                // error, possibly none.
                ErrorLogger.Log(@"AvailableGrabbers.GetGrabberList(); An error occurred while trying to get grabber list", ex);
            }

            return grabberList;
        }


        /// <summary>
        /// Retrieves an IGrabber interface given the file name
        /// </summary>
        /// <param name="grabberName">The grabber name to retrieve</param>
        /// <returns>(IGrabber) The grabber to return</returns>
        public static IGrabber GetGrabber(string grabberName)
        {
            IGrabber grabber = GetGrabberOnlyIfValid(grabberName);

            // Null covers both a missing file and a failed compile, so any unusable name falls
            // back.
            if (grabber == null)                    return new TMDBGrabber();  // Use the default grabber, TMDB.
            else                                    return grabber;
        }


        public static IGrabber GetGrabberOnlyIfValid(string grabberName)
        {
            // The grabber folder beside the program, as listed by GetGrabberList.
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "grabber", string.Format("{0}.{1}", grabberName, extension));

            if (!File.Exists(filePath))
            {
                ErrorLogger.LogWarning(string.Format(@"AvailableGrabbers.GetGrabberOnlyIfValid(g); Grabber file for '{0}' does not exist, will use default grabber", grabberName));
                return null;
            }
            else
            {
                try
                {
                    // The script is compiled anew on each call; a compile error or a type that
                    // cannot be aligned to IGrabber ends in the catch below.
                    AsmHelper helper = new AsmHelper(CSScript.Compile(filePath, new string[0]), null, true);
                    return helper.CreateAndAlignToInterface<IGrabber>("*");
                }
                catch (ThreadAbortException) { return null; }
                catch (Exception ex)
                {
                    ErrorLogger.Log(@"AvailableGrabbers.GetGrabberOnlyIfValid(g); An error occurred while trying to load grabber code", ex);
                    return null;
                }
            }
        }
    }
}
