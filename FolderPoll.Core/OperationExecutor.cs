using FolderPoll.Core.OperationResolvers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace FolderPoll.Core
{
    /// <summary>
    /// This class executes sequentially all operations that are defined for the current watcher.
    /// </summary>
    internal class OperationExecutor : IOperationExecutor, IDisposable
    {
        private readonly IOperationResolver _resolver;
        /// <summary>
        /// Null until Initialize runs; HasActiveHandlers and ExecuteOperations need Initialize
        /// first.
        /// </summary>
        private List<IFolderPollOperation> _operations;
        private FolderPollPoll _config;

        private bool _disposed;

        private readonly ILogWriter _logWriter;
        private readonly IDelayManager _delayManager;

        private int _configOrder;

        public OperationExecutor(ILogWriter logWriter, IDelayManager delayManager, IOperationResolver resolver)
        {
            _logWriter = logWriter ?? throw new ArgumentNullException(nameof(logWriter));
            _delayManager = delayManager ?? throw new ArgumentNullException(nameof(delayManager));
            _resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
        }

        private ILogWriter LogWriter => _logWriter;

        private IDelayManager DelayManager => _delayManager;

        /// <summary>
        /// Gets the name of the current watcher.
        /// </summary>
        /// <value>
        /// The name of the current watcher.
        /// </value>
        public string Name => _config.Name;

        /// <summary>
        /// Gets the delay, in milliseconds, after we detected a new file, before we execute operations.
        /// </summary>
        /// <value>
        /// The delay, in milliseconds, after we detected a new file, before we execute operations.
        /// </value>
        public int Delay => _config.NewFile.Delay;

        /// <summary>
        /// Gets the order, base one, of the current watcher using the FolderPoll.exe.config file as the source.
        /// </summary>
        /// <value>
        /// The order, base one, of the current watcher.
        /// </value>
        public int ConfigOrder
        {
            get => _configOrder;
            private set => _configOrder = value;
        }

        /// <summary>
        /// Gets a value indicating whether this instance has operations attached.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has operations attached; otherwise, <c>false</c>.
        /// </value>
        public bool HasActiveHandlers => _operations.Any();

        #region The events section.


        public event EventHandler<PollingOperationEventArgs> OperationStarted;

        private void RaiseOperationStarted(FolderPollAction operationType, string filePath)
        {
            // The current delegate is passed as state, so a null event (no subscribers) is
            // tolerated by the null check.
            _syncContext.Send(obj => ((EventHandler<PollingOperationEventArgs>)obj)?.Invoke(this, new PollingOperationEventArgs(operationType, filePath)), OperationStarted);
        }

        public event EventHandler<PollingOperationResultEventArgs> OperationCompleted;

        private void RaiseOperationCompleted(FolderPollAction operationType, string filePath, PollingOperationResultEventArgs.OperationResult result)
        {
            _syncContext.Send(obj => ((EventHandler<PollingOperationResultEventArgs>)obj)?.Invoke(this, new PollingOperationResultEventArgs(operationType, filePath, result)), OperationCompleted);
        }

        /// <summary>
        /// A plain SynchronizationContext, not a captured UI one: its Send runs the handler at once
        /// on the calling thread, so each handler finishes before the operation continues.
        /// </summary>
        private readonly SynchronizationContext _syncContext = new SynchronizationContext();

        #endregion The events section.

        /// <summary>
        /// Initializes the specified poll.
        /// </summary>
        /// <param name="poll">Folder poll to be processed.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="index">The index.</param>
        /// <exception cref="ArgumentNullException">poll</exception>
        public void Initialize(FolderPollPoll poll, FolderPollSetting[] settings, int index)
        {
            // A null poll throws here; index is kept as the base-one order shown in log lines.
            _config = poll ?? throw new ArgumentNullException(nameof(poll));

            ConfigOrder = index;

            // An empty list is valid: the watcher then has no active handlers.
            _operations = _resolver.ResolveOperations(poll, settings);
            foreach (var operation in _operations)
            {
                var logMessage =
                    string.Format(
                        "Handler {0}\t attached to the watcher #{1} (Name: {2}) polling folder {3}.",
                        operation.Type,
                        ConfigOrder,
                        Name,
                        _config.Folder);

                LogWriter.WriteLog(logMessage);
                ServiceLogger.Write.InfoFormat(logMessage);
            }
        }

        /// <summary>
        /// Execute the actions taken when a file appears in the folder.
        /// </summary>
        /// <param name="filePath">File path for the file that appeared.</param>
        /// <returns>
        /// <c>true</c> if all operations succeed; <c>false</c> if any one operation failed.
        /// </returns>
        public bool ExecuteOperations(string filePath)
        {
            // After Dispose this returns false without logging, waiting or raising any event.
            if (_disposed)
                return false;

            NotifyFileCreate(filePath);

            // Handle delay the operation (if needed).
            ServiceLogger.Write.InfoFormat($"Waiting {Delay} ms.");
            // This blocks the calling thread before any operation starts; for example, a Delay of
            // 3000 holds it for 3 s.
            DelayManager.Wait(Delay);
            ServiceLogger.Write.InfoFormat($"Waited {Delay} ms.");

            // Once set, later operations still raise OperationStarted and then OperationCompleted
            // with Skipped, so listeners get a pair for every operation.
            var failed = false;

            foreach (var operation in _operations)
            {
                ServiceLogger.Write.InfoFormat($"foreach (var operation in _operations)");

                ServiceLogger.Write.InfoFormat($"RaiseOperationStarted ({operation.Type}, {filePath})");

                RaiseOperationStarted(operation.Type, filePath);

                if (failed)
                {
                    RaiseOperationCompleted(operation.Type, filePath, PollingOperationResultEventArgs.OperationResult.Skipped);
                }
                else
                {
                    ServiceLogger.Write.InfoFormat($"Before ExecuteOperation {operation}");
                    // Only a false result counts as failure; an exception is not caught here and
                    // leaves the remaining operations without events.
                    failed = !operation.ExecuteOperation(filePath);
                    ServiceLogger.Write.InfoFormat($"After ExecuteOperation {operation}; Failed: {failed}");

                    RaiseOperationCompleted(operation.Type, filePath, 
                        failed ? PollingOperationResultEventArgs.OperationResult.Failed : PollingOperationResultEventArgs.OperationResult.Succeeded);
                }
            }

            // With no operations this returns true.
            return !failed;
        }

        private void NotifyFileCreate(string filePath)
        {
            // A missing file is logged to the poll log only; the operations still run afterwards.
            if (File.Exists(filePath))
            {
                var logMessage = $@"Poll #{ConfigOrder} { (string.IsNullOrEmpty(Name) ? string.Empty : "(" + Name + ") ") } has detected a new file ""{ filePath }"" and will execute operations after a delay of { Delay } ms.";
                LogWriter.WriteLog(logMessage);
                ServiceLogger.Write.InfoFormat(logMessage);
            }
            else
                LogWriter.WriteLog("Source file \"" + filePath + "\" was not found, but we are keeping an eye on it.");
        }

        /// <summary>
        /// Called from both Dispose and the finalizer; the null check covers an executor that was
        /// never initialized.
        /// </summary>
        private void DetachOperations()
        {
            if (_operations == null)
                return;

            // Detach all the handlers.
            foreach (var handler in _operations)
            {
                var logMessage =
                    string.Format(
                        "Handler {0}\t detached from the watcher #{1} (Name: {2}) polling folder {3}.",
                        handler.Type,
                        ConfigOrder,
                        Name,
                        _config.Folder);

                LogWriter.WriteLog(logMessage);

                ServiceLogger.Write.InfoFormat(logMessage);
            }

            // Clearing the list makes a second call log nothing.
            _operations.Clear();

            // Set last, so ExecuteOperations refuses work from here on.
            _disposed = true;
        }

        public void Dispose()
        {
            DetachOperations();
            // The operations are already detached, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        ~OperationExecutor()
        {
            DetachOperations();
        }
    }
}
