using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using HomeMedia_DatabaseManager.Dialogs;

namespace HomeMedia_DatabaseManager.Common_Files
{
    /// <summary>
    /// A BackgroundWorker for online grabbing: it runs DoGrabbing (sender: this worker) while a
    /// ProgressDialog shows the given title, label, maximum and state, and cancels the grabbing
    /// after its timeout or when the dialog is closed. GrabbingCompleted then gets
    /// Cancelled = true and no result. StartGrabbing returns only when the grabbing and
    /// GrabbingCompleted are done.
    /// </summary>
    public class BackgroundGrabWorker : BackgroundWorker
    {
        private readonly int _timeout;
        private ProgressDialog _dialog;
        private Timer _timer;
        private readonly object _sync = new object();
        // The thread while it runs DoGrabbing
        private Thread _grabbingThread;
        private volatile bool _cancelled;
        private bool _completed;
        private DispatcherFrame _frame;

        public event DoWorkEventHandler DoGrabbing;
        public event RunWorkerCompletedEventHandler GrabbingCompleted;

        public string ProgressTitle { get; set; }
        public string ProgressLabel { get; set; }
        public double ProgressMaximum { get; set; }
        public bool IsProgressIndeterminate { get; set; }

        /// <param name="timeout">Milliseconds the grabbing may take; -1 for no limit.</param>
        public BackgroundGrabWorker(int timeout)
        {
            _timeout = timeout;
            ProgressMaximum = 100;
            WorkerSupportsCancellation = true;
            DoWork += Do_Grabbing;
            ProgressChanged += Grabbing_ProgressChanged;
            RunWorkerCompleted += Grabbing_Completed;
        }

        public void StartGrabbing()
        {
            StartGrabbing(null);
        }

        /// <param name="argument">Handed to DoGrabbing as e.Argument.</param>
        public void StartGrabbing(object argument)
        {
            _dialog = new ProgressDialog
            {
                ProgressTitle = ProgressTitle,
                ProgressLabel = ProgressLabel,
                ProgressMaximum = ProgressMaximum,
                IsProgressIndeterminate = IsProgressIndeterminate
            };
            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded)
                _dialog.Owner = Application.Current.MainWindow;
            _dialog.Closed += delegate { if (!_completed) Cancel(); };

            RunWorkerAsync(argument);
            if (_timeout >= 0)
                _timer = new Timer(o => Cancel(), null, _timeout, Timeout.Infinite);
            // The completion is posted to this thread, so it runs inside the dialog's loop
            _dialog.ShowDialog();
            // Closed by the user: the cancelled grabbing still has to end
            if (!_completed)
            {
                _frame = new DispatcherFrame();
                Dispatcher.PushFrame(_frame);
            }
        }

        /// <summary>
        /// Stops the grabbing: a grabber blocked on the network is aborted.
        /// </summary>
        private void Cancel()
        {
            _cancelled = true;
            if (IsBusy)
                CancelAsync();
            lock (_sync)
            {
                // Once only: the thread is not aborted again after it has caught the abort
                if (_grabbingThread != null)
                    _grabbingThread.Abort();
                _grabbingThread = null;
            }
        }

        private void Do_Grabbing(object sender, DoWorkEventArgs e)
        {
            try
            {
                lock (_sync)
                    _grabbingThread = Thread.CurrentThread;
                if (!_cancelled && DoGrabbing != null)
                    DoGrabbing(this, e);
                // Within the try, so an abort on its way is caught here
                lock (_sync)
                    _grabbingThread = null;
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            if (_cancelled)
                e.Cancel = true;
        }

        private void Grabbing_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _dialog.IsProgressIndeterminate = false;
            _dialog.ProgressValue = e.ProgressPercentage;
            if (e.UserState is string)
                _dialog.ProgressLabel = (string)e.UserState;
        }

        private void Grabbing_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            _completed = true;
            if (_timer != null)
                _timer.Dispose();
            if (_dialog.IsVisible)
                _dialog.Close();
            if (GrabbingCompleted != null)
                GrabbingCompleted(this, e);
            if (_frame != null)
                _frame.Continue = false;
        }
    }
}
