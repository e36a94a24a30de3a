/*
 * Describes a grabber file for a list in the UI and fills in its language and display name.
 * InitializeGrabber loads the grabber and reads its language and name on a background thread. It
 * waits on one signal, which is set either by that thread or by a timeout timer, so a slow grabber
 * cannot stall the caller past GRAB_INFO_TIMEOUT. The results are then applied on the UI
 * dispatcher.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;

namespace HomeMedia_DatabaseManager.Movie_Files.Grabber
{
    public class DisplayedGrabber : INotifyPropertyChanged
    {
        private string _file, _language, _name;
        private bool _loadFailed;

        public string FileName { get { return _file; } }
        public string Language { get { return _language; } private set { _language = value; OnChanged("Language"); } }
        public string GrabberName { get { return _name; } private set { _name = value; OnChanged("GrabberName"); } }
        public bool LoadFailed { get { return _loadFailed; } private set { _loadFailed = value; OnChanged("LoadFailed"); } }

        public DisplayedGrabber(string fileName)
        {
            _file = fileName;
            _loadFailed = false;
            // GrabberName shows the file name until InitializeGrabber finds a non-blank name from
            // the grabber.
            this.GrabberName = fileName;
        }

        /// <summary>
        /// Blocks the calling thread until the worker finishes or GRAB_INFO_TIMEOUT elapses,
        /// whichever comes first; any exception escaping the body is caught and discarded.
        /// </summary>
        public void InitializeGrabber()
        {
            try
            {
                // A null result marks the entry as failed, and Language and GrabberName keep their
                // current values.
                IGrabber grabber = AvailableGrabbers.GetGrabberOnlyIfValid(_file);
                if (grabber == null)
                {
                    LoadFailed = true;
                    return;
                }

                //language needs to be obtainable within the grab timeout. Converting to a culture shouldn't take too long,
                //but can if the language abbreviation isn't valid
                string langAbbr = null;
                string name = null;
                bool threadFinished = false;
                AutoResetEvent signal = new AutoResetEvent(false);
                Thread thread = new Thread(() =>
                    {
                        try
                        {
                            langAbbr = grabber.GetLanguage();
                            name = grabber.GetName();
                        }
                        catch (ThreadAbortException)
                        {
                        }
                        catch (Exception e) { HomeMedia_Main.logging.ErrorLogger.Log("DisplayedGrabber.InitializeGrabber(); And error occurred while trying to load the language and name of " + FileName, e); }
                        finally { signal.Set(); }
                    });
                thread.IsBackground = true;

                // The period is Timeout.Infinite, so the timer fires once. After a timeout,
                // langAbbr and name hold whatever the worker had set by then, possibly null.
                Timer timeoutTimer = new Timer((o) => signal.Set(), null, HomeMedia_Main.GlobalSettings.GRAB_INFO_TIMEOUT, Timeout.Infinite);
                thread.Start();
                signal.WaitOne();
                // Disposing here also keeps the timer referenced, so it is not collected before
                // it fires. The event stays open: a timed-out worker still sets it.
                timeoutTimer.Dispose();
                if (!threadFinished && thread != null && thread.IsAlive)
                    thread.Abort();

                // With no running application there is no dispatcher to marshal the property
                // updates to.
                if (System.Windows.Application.Current == null)
                    return;

                CultureInfo ci = null;
                try
                {
                    // A null or unknown abbreviation throws here and is logged, and Language then
                    // falls back to the raw abbreviation.
                    ci = CultureInfo.GetCultureInfo(langAbbr);
                }
                catch (Exception e) { HomeMedia_Main.logging.ErrorLogger.Log("DisplayedGrabber.InitializeGrabber(); " + String.Format("The language abbreviation of '{0}' is not valid", this.FileName), e); }

                // The setters raise PropertyChanged, so they run on the UI thread for bound
                // controls.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => 
                {
                    try
                    {
                        if (ci != null) this.Language = ci.NativeName;
                        else this.Language = langAbbr;

                        if (!String.IsNullOrWhiteSpace(name))
                            GrabberName = name;
                    }
                    catch { }
                }));

                grabber = null;
            }
            catch { }
        }

        #region OnPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        public void OnChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
