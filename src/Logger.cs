using System;
using System.IO;

namespace syslog_server
{
    /// <summary>
    /// Writes messages to one file a day, named prefix + date + "." + extension in the log folder.
    /// </summary>
    public class Logger
    {
        private string LogFolder;
        private string LogPrefix;
        private string LogExtension;
        private StreamWriter LogFile;
        private DateTime LogFileDate;

        public Logger(string folder, string prefix, string extension)
        {
            LogFolder = folder;
            LogPrefix = prefix;
            LogExtension = extension;
        }

        /// <summary>
        /// Opens the file of the given day for appending, so the day's earlier lines stay.
        /// </summary>
        public void OpenLogFile(DateTime time)
        {
            CloseLogFile();
            LogFileDate = time.Date;
            LogFile = new StreamWriter(Path.Combine(LogFolder, String.Format("{0}{1:yyyy-MM-dd}.{2}", LogPrefix, time, LogExtension)), true);
            // Each line reaches the file at once, so it can be read while the server runs.
            LogFile.AutoFlush = true;
        }

        /// <summary>
        /// Writes one line; a time of another day than the open file's switches to that day's file.
        /// </summary>
        public void LogMessage(string message, DateTime time)
        {
            if (LogFile == null || time.Date != LogFileDate) OpenLogFile(time);
            LogFile.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", time, message);
        }

        public void CloseLogFile()
        {
            if (LogFile != null)
            {
                LogFile.Close();
                LogFile = null;
            }
        }
    }
}
