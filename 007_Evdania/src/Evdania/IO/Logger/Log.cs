using System;
using System.Diagnostics;
using System.IO;
using Evdania.IO.EvdaniaPaths;
using Evdania.IO.Files;

namespace Evdania.IO.Logger
{
    /// <summary>
    /// The program log: every message goes with a time stamp to the log file and to the trace.
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();
        private static string _filename;

        /// <summary>
        /// The log file; by default FogPro.log in EvdaniaPath.LogFolder.
        /// </summary>
        public static string Filename
        {
            get
            {
                if (_filename == null)
                {
                    _filename = Path.Combine(EvdaniaPath.LogFolder, "FogPro.log");
                }
                return _filename;
            }
            set { _filename = value; }
        }

        public static void Message(string message)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}";
            Trace.WriteLine(line);
            lock (_lock)
            {
                try
                {
                    FileHelper.EnsureDirectoryOf(Filename);
                    File.AppendAllText(Filename, line + Environment.NewLine);
                }
                catch (IOException exception)
                {
                    // The log must never break the caller; the trace still has the line.
                    Trace.WriteLine("Log file not writable: " + exception.Message);
                }
                catch (UnauthorizedAccessException exception)
                {
                    Trace.WriteLine("Log file not writable: " + exception.Message);
                }
            }
        }

        /// <summary>
        /// Writes the exception with its type, message, inner exceptions and stack trace.
        /// </summary>
        public static void Message(Exception exception)
        {
            if (exception == null)
            {
                return;
            }
            Message(exception.GetType().FullName + ": " + exception.Message + Environment.NewLine + exception);
        }
    }
}
