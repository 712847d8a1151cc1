/*
 * Connects one poll definition to a file watcher and an operation executor resolved from the Unity
 * container. The constructor strips a trailing-dot filter and initializes the executor. Only when
 * the executor reports active handlers does it resolve either the interval watcher or the file
 * system watcher by registration name and start it. Each detected path is filtered again and
 * queued with the executor on the operation queue, and disposal releases both.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using NormeRex.PlugIns;
using Unity;

namespace FolderPoll.Core
{
    /// <summary>
    ///     Manages a watcher for a polled folder.
    /// </summary>
    internal class FolderWatcher : IDisposable
    {
        /// <summary>
        /// True when the poll filter named files without an extension; detected paths that have one
        /// are then dropped.
        /// </summary>
        private readonly    bool                                            _filterWithoutExtension;
        private readonly    IUnityContainer                                 _container;
        private readonly    IFileWatcher                                    _fileWatcher;
        private readonly    IOperationExecutor                              _operationExecutor;
        private readonly    FolderPollPoll                                  _poll;
        private readonly    bool                                            _hasActiveHandlers;
        private readonly    bool                                            _isIntervalPolling;

        /// <param name="container">The container.</param>
        /// <param name="poll">The poll definition to watch.</param>
        /// <param name="settings">Settings for this folder poll.</param>
        /// <param name="index">Optional: Needed to allow multiple tabs in vendor specific ActionExecutors (eg Instant = true) which are singletons.</param>
        /// <exception cref="System.ArgumentNullException">container or poll</exception>
        public FolderWatcher(IUnityContainer container, FolderPollPoll poll, FolderPollSetting[] settings, int index = 0)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _poll           = poll ?? throw new ArgumentNullException(nameof(poll));
            // Matches a filter that is a name without dots or path characters followed by one
            // trailing dot: "*." yields "*" and "report." yields "report", while "*.xml" fails and
            // is used as is.
            Group fileNameGroup = Regex.Match(poll.NewFile.Filter, "(?<FileName>^([^()\\\\|\\/|\\||\\:|\\<|\\>|\\.\\\"\\n\\r])+)\\.$")
                                       .Groups["FileName"];
            _filterWithoutExtension = fileNameGroup.Success;
            string filter = (_filterWithoutExtension ? fileNameGroup.Value : poll.NewFile.Filter);
            _operationExecutor            = container.Resolve<IOperationExecutor>();
            // index is passed through to the executor unchanged.
            _operationExecutor.Initialize(poll, settings, index);
            _hasActiveHandlers  = _operationExecutor.HasActiveHandlers;
            _isIntervalPolling = IsIntervalPollingRequired(poll);
            // With no active handlers no file watcher is created and _fileWatcher stays null,
            // which Dispose tolerates.
            if(!HasActiveHandlers)
            {
                return;
            }
            // The watcher implementation is resolved by a registration name equal to the concrete
            // type's full name.
            _fileWatcher = container.Resolve<IFileWatcher>(IsIntervalPolling
                                                               ? typeof(IntervalWatcher).ToString()
                                                               : typeof(FileSystemWatcher).ToString());
            _fileWatcher.Initialize(poll, filter, OnFileDetected);
        }

        private IUnityContainer Container
        {
            get
            {
                return _container;
            }
        }

        /// <summary>
        /// Resolved from the container on every access rather than stored.
        /// </summary>
        private IOperationQueue OperationQueue
        {
            get
            {
                return Container.Resolve<IOperationQueue>();
            }
        }

        internal FolderPollPoll Poll
        {
            get
            {
                return _poll;
            }
        }

        /// <summary>
        ///     Whether the operation executor has active handlers.
        /// </summary>
        public bool HasActiveHandlers
        {
            get
            {
                return _hasActiveHandlers;
            }
        }

        public bool IsIntervalPolling
        {
            get
            {
                return _isIntervalPolling;
            }
        }

        /// <summary>
        /// Folders starting with a backslash poll on an interval unless IntervalPolling is
        /// explicitly false, so \\server\in with nothing specified gives true; other folders poll
        /// only when it is specified and true, so C:\in with nothing specified gives false.
        /// </summary>
        private bool IsIntervalPollingRequired(FolderPollPoll poll) => 
            poll.Folder.StartsWith("\\")
                ? poll.IntervalPollingSpecified && poll.IntervalPolling
                      ? true
                      : poll.IntervalPollingSpecified ? false : true
                : poll.IntervalPollingSpecified && poll.IntervalPolling;

        private void OnFileDetected(string path)
        {
            if(_filterWithoutExtension)
            {
                // With filter "*." the watcher reports every file, so here a.txt is skipped and a
                // is queued.
                if(Path.HasExtension(path))
                {
                    return;
                }
            }
            OperationQueue.EnqueueOperation(path, _operationExecutor);
        }

        ~FolderWatcher() => Dispose(false);

        public void Dispose() => Dispose(true);

        /// <summary>
        /// Both the finalizer and Dispose release the executor and file watcher; only the explicit
        /// call suppresses finalization.
        /// </summary>
        private void Dispose(bool disposing)
        {
            _operationExecutor?.Dispose();
            _fileWatcher?.Dispose();
            if(disposing)
            {
                GC.SuppressFinalize(this);
            }
        }
    }
}
