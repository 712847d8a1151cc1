/*
 * Detects new files by rescanning the poll folder on a threading timer and comparing each scan
 * with the previous one. Initialize seeds the known list with a first scan and starts the timer.
 * Each tick passes only paths absent from the last successful scan to the callback. A failed scan
 * logs, reports nothing and leaves the known list as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using NormeRex.Common;
using NormeRex.PlugIns;

namespace FolderPoll.Core
{
    /// <summary>
    /// Watches for new files on an interval.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    internal class IntervalWatcher : IFileWatcher
    {
        [NotNull]
        private readonly ILogWriter       _logWriter;
        [NotNull]
        private readonly IDiskOperationsManager _diskOperationsManager;
        /// <summary>
        /// Snapshot of the last successful scan; also the lock object guarding its replacement.
        /// </summary>
        [NotNull]
        private readonly List<string>     _knownFiles = new List<string>();
        private          FolderPollPoll   _poll;
        private          Action<string>   _callback;
        private          Timer            _timer;
        private          string           _filter;
        /// <summary>
        /// Starts true so the first failure logs its exception; later consecutive failures log only
        /// the short message.
        /// </summary>
        private          bool             _lastScanSucceeded = true;

        /// <param name="logWriter">The log writer.</param>
        /// <param name="diskOperationsManager">The disk operations manager.</param>
        public IntervalWatcher([NotNull] ILogWriter       logWriter,
                               [NotNull] IDiskOperationsManager diskOperationsManager)
        {
            _logWriter  = logWriter;
            _diskOperationsManager = diskOperationsManager;
        }

        [NotNull]
        private ILogWriter LogWriter => _logWriter;

        [NotNull]
        private IDiskOperationsManager DiskOperationsManager => _diskOperationsManager;

        /// <param name="poll">The poll.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="callback">Called with the path of each new file.</param>
        public void Initialize(FolderPollPoll poll, string filter, Action<string> callback)
        {
            // Converts seconds to milliseconds, defaulting to 10 seconds: Interval 30 gives 30000,
            // and an unspecified interval gives 10000.
            int interval = (int) TimeSpan.FromSeconds(poll.IntervalSpecified ? poll.Interval : 10)
                                         .TotalMilliseconds;
            _filter = filter;
            _poll      = poll;
            _callback  = callback;
            // The initial scan's result is discarded, so files already in the folder at start are
            // only recorded as known, never reported.
            FindNewFiles();
            // A repeated Initialize disposes the earlier timer first; the first tick fires after
            // one full interval.
            _timer?.Dispose();
            _timer = new Timer(OnTimerElapsed, null, interval, interval);
            LogWriter.WriteLog($"{poll.Folder} monitoring started with interval polling ({interval / 1000} seconds)");
            ServiceLogger.Write.InfoFormat($"{poll.Folder} monitoring started with interval polling ({interval / 1000} seconds)");
        }

        private void OnTimerElapsed([CanBeNull] object state)
        {
            IEnumerable<string> newFiles = FindNewFiles();
            // FindNewFiles already returns a list, so the cast succeeds and no copy is made.
            IList<string> list = newFiles as IList<string> ?? newFiles.ToList();
            foreach(string path in list)
            {
                _callback(path);
            }
        }

        private IEnumerable<string> FindNewFiles()
        {
            try
            {
                Log("Interval elapsed, searching for new files in \"" +
                    _poll.Folder +
                    "\" with \"" +
                    _filter +
                    "\" filter");
                List<string> newFiles;
                lock(_knownFiles)
                {
                    List<string> source = DiskOperationsManager.GetPolledItems(_poll,
                                                                               _filter);
                    // New files are those in this scan but not the last; e.g. known {a,b} and scan
                    // {b,c} gives {c}, then known becomes {b,c}, so a file that is removed and
                    // comes back is reported again.
                    newFiles = source.Except(_knownFiles)
                                     .ToList();
                    _knownFiles.Clear();
                    _knownFiles.AddRange(source);
                }
                Log(newFiles.Count +
                    $" new {FileWord(newFiles.Count)} found in \"" +
                    _poll.Folder +
                    "\"");
                _lastScanSucceeded = true;
                return newFiles;
            }
            catch(Exception ex)
            {
                // Stays false until a scan succeeds, so one outage logs the full error once.
                if(_lastScanSucceeded)
                {
                    Logger.Write.Error("Failed to initialize watcher on " + _poll.Folder + ".", ex);
                }
                Log("Cannot access " + _poll.Folder + ".");
                _lastScanSucceeded = false;
                // An exception from GetPolledItems comes before the known list is changed, so
                // files seen before the outage are not reported again once access returns.
                return Enumerable.Empty<string>();
            }
        }

        private void Log([NotNull] string message)
        {
            LogWriter.WriteLog(message);
            ServiceLogger.Write.Info(message);
        }

        public void Dispose() => _timer.Dispose();

        /// <summary>
        /// Pluralizes for the log: 1 gives "file", while 0 or 2 give "files".
        /// </summary>
        internal static string FileWord(int count) => "file" + (count == 1 ? "" : "s");
    }
}
