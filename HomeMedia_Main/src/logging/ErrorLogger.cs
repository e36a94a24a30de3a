using System;
using System.IO;

namespace HomeMedia_Main.logging
{
    /// <summary>
    /// Appends errors and warnings to error.log in the log folder; safe from several threads.
    /// </summary>
    public static class ErrorLogger
    {
        private static readonly object _lock = new object();

        public static void Log(string message, Exception exc)
        {
            Write("ERROR", message + Environment.NewLine + exc);
        }

        public static void LogWarning(string message)
        {
            Write("WARNING", message);
        }

        private static void Write(string kind, string text)
        {
            lock (_lock)
            {
                try
                {
                    Directory.CreateDirectory(GlobalSettings.LOG_FOLDER);
                    File.AppendAllText(Path.Combine(GlobalSettings.LOG_FOLDER, "error.log"),
                        string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, kind, text, Environment.NewLine));
                }
                catch
                {
                    // the log itself can't be written: nothing left to report to
                }
            }
        }
    }
}
