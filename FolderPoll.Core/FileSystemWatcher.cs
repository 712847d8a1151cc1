/*
 * Reports new files in a polled folder by wrapping a .NET FileSystemWatcher. Its Created events,
 * and its Renamed events when enabled, are queued into a delayed operation set that later calls
 * the caller's callback with the full path. Initialize must run first: it stores the poll, filter
 * and callback, and when existence polling is on and the folder is missing, attaching waits for
 * the timer. That timer keeps running after attach: it attaches and replays every current item
 * when the folder appears, and detaches when the folder vanishes. Attach, detach and disposal
 * share one lock across all instances.
 */
using System;
using System.IO;
using System.Timers;
using FolderPoll.Shared;
using JetBrains.Annotations;
using NormeRex.Common;
using NormeRex.PlugIns;
using Timer = System.Timers.Timer;

namespace FolderPoll.Core
{
    /// <summary>
    /// Watches a directory for created or renamed files and passes each such file to a callback
    /// </summary>
    internal class FileSystemWatcher : IFileWatcher
    {
        /// <summary>
        /// Fallback check period in seconds, used when the poll gives no interval or one outside 1
        /// to 599.
        /// </summary>
        private const           int              DefaultFolderExistenceInterval = 3;
        /// <summary>
        /// Static, so one lock serializes watcher attach, detach and disposal across every instance
        /// of this class, not just this one.
        /// </summary>
        private static readonly object           SyncRoot = new object();
        private readonly        ILogWriter       _logWriter;
        private readonly        IDiskOperationsManager _diskOperationsManager;
        private readonly        Impersonation.ImpersonationProcessorBase _impersonationProcessor;
        private readonly        IDelayManager _delayManager;
        /// <summary>
        /// Null while detached; the timer handler uses null to decide whether the folder needs
        /// attaching or detaching.
        /// </summary>
        private                 System.IO.FileSystemWatcher _watcher;
        private                 Timer  _folderExistenceTimer;
        /// <summary>
        /// Built in Initialize from the callback and DelayManager.Inertia; watcher events queue
        /// paths here instead of calling the callback directly.
        /// </summary>
        private                 OneTimeDelayOperationSet<string> _delayedOperations;
        private                 FolderPollPoll _poll;
        private                 string _filter;
        private                 Action<string>  _callback;
        /// <summary>
        /// Set under SyncRoot by Dispose, so a timer tick that takes the lock afterwards returns
        /// without reattaching.
        /// </summary>
        private                 bool            _disposed;

        /// <param name="logWriter">The log writer.</param>
        /// <param name="diskOperationsManager">The disk operations manager.</param>
        /// <param name="impersonationProcessor">The impersonation processor.</param>
        /// <param name="delayManager">The delay manager.</param>
        public FileSystemWatcher([NotNull] ILogWriter       logWriter,
                                 [NotNull] IDiskOperationsManager diskOperationsManager,
                                 [NotNull] Impersonation.ImpersonationProcessorBase impersonationProcessor,
                                 [NotNull] IDelayManager         delayManager)
        {
            _logWriter  = logWriter;
            _diskOperationsManager = diskOperationsManager;
            _impersonationProcessor    = impersonationProcessor;
            _delayManager          = delayManager;
        }

        private ILogWriter LogWriter
        {
            get
            {
                return _logWriter;
            }
        }

        public IDiskOperationsManager DiskOperationsManager
        {
            get
            {
                return _diskOperationsManager;
            }
        }

        public Impersonation.ImpersonationProcessorBase ImpersonationProcessor
        {
            get
            {
                return _impersonationProcessor;
            }
        }

        private IDelayManager DelayManager
        {
            get
            {
                return _delayManager;
            }
        }

        private void InitializeFolderExistenceTimer()
        {
            // Without existence polling no timer is made and _folderExistenceTimer stays null,
            // which Initialize and AttachWatcher both check.
            if(!_poll.FolderExistenceIntervalPolling)
            {
                return;
            }
            // Accepts 1 to 599 seconds only when specified; e.g. 30 gives a 30000 ms timer, while
            // 0 or 600 falls back to 3, giving 3000 ms.
            int interval = _poll.FolderExistenceIntervalSpecified && _poll.FolderExistenceInterval > 0 &&
                           _poll.FolderExistenceInterval < 600
                ? _poll.FolderExistenceInterval
                : DefaultFolderExistenceInterval;
            _folderExistenceTimer = new Timer(interval * 1000);
            _folderExistenceTimer.Elapsed += OnFolderExistenceTimerElapsed;
        }

        ~FileSystemWatcher()
        {
            // The finalizer only detaches the watcher; the timer is left to Dispose.
            DetachWatcher();
        }

        /// <param name="poll">The poll.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="callback">Called with the path of each detected file.</param>
        public void Initialize(FolderPollPoll poll, string filter, Action<string> callback)
        {
            _poll = poll;
            _filter      = filter;
            _callback  = callback;
            // Created before any watcher or timer exists, since both event paths end up queuing
            // here.
            _delayedOperations             = new OneTimeDelayOperationSet<string>(_callback, DelayManager.Inertia);
            InitializeFolderExistenceTimer();
            // A missing folder only defers attaching when the timer exists; without existence
            // polling AttachWatcher is tried anyway.
            if(_folderExistenceTimer != null && !FolderExists())
            {
                Log("\"" + _poll.Folder + "\" folder does not exist. The folder watcher will be initialized as soon as the watched folder appears", true);
                _folderExistenceTimer.Start();
                return;
            }
            AttachWatcher();
        }

        private void AttachWatcher()
        {
            // The watcher is built through the impersonation processor with this poll, so the
            // folder is opened under that context.
            ImpersonationProcessor.ImpersonateAction(CreateWatcher, _poll, null, true);
            _watcher.Created += OnWatcherCreated;
            _watcher.Error += OnWatcherError;
            // Renames are watched when IncludeRename is unspecified or true; only an explicit
            // false turns them off.
            if(!_poll.NewFile.IncludeRenameSpecified || _poll.NewFile.IncludeRename)
            {
                _watcher.Renamed += OnWatcherRenamed;
            }
            Log("Handler attached to folder " + _watcher.Path);
            // Restarting the existence timer after attach lets it notice if the folder later
            // disappears.
            _folderExistenceTimer?.Start();
        }

        private void OnFolderExistenceTimerElapsed([NotNull] object sender, [NotNull] ElapsedEventArgs e)
        {
            Logger.Write.Debug("Validating the polled folder availability.");
            lock(SyncRoot)
            {
                if(_disposed)
                {
                    return;
                }
                try
                {
                    // Stopped while the check runs and restarted in finally, so ticks don't pile
                    // up behind the lock and the timer keeps running even when attaching throws.
                    _folderExistenceTimer?.Stop();
                    if(FolderExists())
                    {
                        // Folder present and already watched: nothing to do.
                        if(_watcher != null)
                        {
                            return;
                        }
                        Log(
                            "The watched directory was created, reinitializing the folder watcher and processing all files.");
                        AttachWatcher();
                        // Files that arrived while the folder was unwatched raised no events, so
                        // every current item matching the filter is passed straight to the
                        // callback, bypassing the delay set.
                        DiskOperationsManager.GetPolledItems(_poll, _filter)
                                             .ForEach(_callback.Invoke);
                    }
                    else
                    {
                        // Folder gone while still attached: the watcher is dropped so the next
                        // tick that finds the folder attaches a fresh one.
                        if(_watcher != null)
                        {
                            DetachWatcher();
                        }
                    }
                }
                finally
                {
                    _folderExistenceTimer?.Start();
                }
            }
        }

        private void OnWatcherError([NotNull] object sender, [NotNull] ErrorEventArgs e)
        {
            // If the folder still exists the watcher is rebuilt in place under the lock; otherwise
            // the folder is handled as lost.
            if(FolderExists())
            {
                lock(SyncRoot)
                {
                    DetachWatcher();
                    AttachWatcher();
                }
                return;
            }
            HandleFolderLost();
        }

        private void HandleFolderLost()
        {
            Log("\"" + _poll.Folder + "\" folder no longer exist.", true);
            lock(SyncRoot)
            {
                DetachWatcher();
            }
            // Only the log message depends on existence polling; the running timer, if any, is
            // what later reattaches.
            if(!_poll.FolderExistenceIntervalPolling)
            {
                return;
            }
            Log("The folder watcher will be reinitialized as soon as the watched folder appears", true);
        }

        private bool FolderExists()
        {
            try
            {
                // Directory.Exists runs under the poll's impersonation; any exception, including
                // one from impersonation, counts as the folder being absent.
                return ImpersonationProcessor.ImpersonateFunction<bool>(System.IO.Directory.Exists, _poll.Folder, _poll, null, true);
            }
            catch(Exception)
            {
                return false;
            }
        }

        private void OnWatcherRenamed([NotNull] object sender, [NotNull] RenamedEventArgs e)
        {
            // Only renames into the filter are queued: with filter *.xml, renaming a.tmp to a.xml
            // queues a.xml, but renaming a.xml to b.xml is ignored because the old name already
            // matched.
            if(!WildcardMatcher.MatchesPattern(_watcher.Filter, e.OldName))
            {
                _delayedOperations.Queue(e.FullPath);
            }
        }

        private void OnWatcherCreated([NotNull] object sender, [NotNull] FileSystemEventArgs e)
        {
            _delayedOperations.Queue(e.FullPath);
        }

        private void Log([NotNull] string message, bool isError = false)
        {
            LogWriter.WriteLog(message);
            // Every message goes to the log writer; isError picks the service log level.
            if(isError)
            {
                ServiceLogger.Write.Error(message);
            }
            else
            {
                ServiceLogger.Write.Info(message);
            }
        }

        public void Dispose()
        {
            // Calls after the first return without touching the watcher or timer again.
            if(_disposed)
            {
                return;
            }
            lock(SyncRoot)
            {
                DetachWatcher();
                _disposed = true;
            }
            // Stopped and disposed after _disposed is set, so a later tick that takes the lock
            // returns at once.
            _folderExistenceTimer?.Stop();
            _folderExistenceTimer?.Dispose();
            GC.SuppressFinalize(this);
        }

        private void DetachWatcher()
        {
            if(_watcher == null)
            {
                return;
            }
            Log("Handler detached from folder " + _watcher.Path + ". Disposing of the watcher.");
            // Events are turned off first, then the handlers are removed and the watcher is
            // disposed; nulling the field marks the instance as detached.
            _watcher.EnableRaisingEvents = false;
            _watcher.Created       -= OnWatcherCreated;
            _watcher.Renamed       -= OnWatcherRenamed;
            _watcher.Dispose();
            _watcher = null;
        }

        /// <exception cref="ArgumentException">
        /// Filter contains an invalid character; -or-
        /// The directory path is <see langword="null" />; -or-
        /// The directory does not exist, or is invalid. -or- The user does not have permission to view the directory.
        /// </exception>
        private void CreateWatcher()
        {
            // Watches file and directory names, size and last write; whether subfolders are
            // included comes from the poll via DiskOperationsManager, and the internal buffer is
            // 32768 bytes.
            _watcher = new System.IO.FileSystemWatcher(_poll.Folder, _filter)
                                          {
                                              NotifyFilter = NotifyFilters.FileName    | NotifyFilters.DirectoryName | NotifyFilters.Size |
                                                             NotifyFilters.LastWrite,
                                              IncludeSubdirectories = DiskOperationsManager.GetIncludeSubFolders(_poll),
                                              EnableRaisingEvents   = true,
                                              InternalBufferSize    = 32768
                                          };
        }
    }
}
