/*
 * Keeps the service log: Write stamps each line with the local time, appends it to service.log
 * under a shared lock and then raises UpdateLogBox with it. Start opens the file once and logs a
 * version and port header; Stop closes it. Lines logged before Start or after Stop reach only the
 * event handlers. Failures to open or write the file go to ErrorLogger, not to the caller.
 */
using System;
using System.IO;

namespace HomeMedia_Main.logging
{
    /// <summary>
    /// The service log: service.log in the log folder, each line also handed to UpdateLogBox.
    /// </summary>
    public static class ServiceLogger
    {
        /// <summary>
        /// Guards _writer across Start, Stop and Write, which may run on different threads.
        /// </summary>
        private static readonly object _lock = new object();
        private static StreamWriter _writer;

        /// <summary>
        /// Raised with every line written, on the thread that wrote it.
        /// </summary>
        public static event Action<string> UpdateLogBox;

        public static void Start(int port)
        {
            lock (_lock)
            {
                try
                {
                    if (_writer == null)
                    {
                        Directory.CreateDirectory(GlobalSettings.LOG_FOLDER);
                        // Opens in append mode, so earlier runs are kept. AutoFlush flushes each
                        // line to the file as soon as it is written.
                        _writer = new StreamWriter(Path.Combine(GlobalSettings.LOG_FOLDER, "service.log"), true) { AutoFlush = true };
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("ServiceLogger.Start(port)", ex);
                }
            }
            LogNoIndent(string.Format("HomeMedia Service {0}, port {1}", GlobalSettings.VERSION, port));
        }

        public static void Log(string message)
        {
            Write("\t" + message);
        }

        public static void LogNoIndent(string message)
        {
            Write(message);
        }

        public static void Stop()
        {
            lock (_lock)
            {
                if (_writer != null)
                {
                    _writer.Dispose();
                    _writer = null;
                }
            }
        }

        private static void Write(string message)
        {
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, message);
            lock (_lock)
            {
                try
                {
                    if (_writer != null)
                        _writer.WriteLine(line);
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("ServiceLogger.Write(message)", ex);
                }
            }

            // Copied to a local so that a handler removed on another thread after the null check
            // cannot leave a null to call. The event is raised outside the lock, so a slow handler
            // does not hold up other writers.
            var handler = UpdateLogBox;
            if (handler != null)
                handler(line);
        }
    }
}
