/*
 * Appends timestamped lines to the log file chosen by Init. Init and WriteLog share one lock, so a
 * line is never written while the path or the enabled flag is being changed. A failed write is
 * reported to the service log and is not thrown to the caller.
 */
using System;
using System.IO;

namespace FolderPoll.Core
{
    /// <summary>
    /// Writes the poll log file named by the configuration (Log, LogFilePath).
    /// </summary>
    internal class LogWriter : ILogWriter
    {
        private readonly object _syncRoot = new object();
        private string _logFilePath;
        private bool _isEnabled;

        public string DefaultLogFilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.txt");

        public void Init(string logFilePath, bool isEnabled, bool useDefaultPath)
        {
            lock (_syncRoot)
            {
                // An empty path falls back to the default file only when useDefaultPath is set;
                // otherwise the path stays empty and logging is turned off on the next line.
                _logFilePath = string.IsNullOrEmpty(logFilePath) && useDefaultPath ? DefaultLogFilePath : logFilePath;
                _isEnabled = isEnabled && !string.IsNullOrEmpty(_logFilePath);
            }
        }

        public void WriteLog(string message)
        {
            lock (_syncRoot)
            {
                if (!_isEnabled)
                    return;

                try
                {
                    // Each call opens, appends to and closes the file, so no handle stays open
                    // between lines.
                    File.AppendAllText(_logFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
                }
                catch (Exception ex)
                {
                    ServiceLogger.Write.Error($"Failed to write the log file \"{_logFilePath}\".", ex);
                }
            }
        }
    }
}
