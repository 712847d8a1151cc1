using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NormeRex.Common;

namespace FolderPoll.Core
{
    /// <summary>
    ///     The class is an execution queue for 1) a file path, and 2) operation types and executors associated with this file
    ///     path.
    /// </summary>
    internal class FileEventQueue : IDisposable
    {
        private readonly string      _filePath;
        private readonly List<IOperationExecutor> _operations = new List<IOperationExecutor>();
        private readonly object      _operationsLock = new object();
        private readonly IDelayManager _delayManager;
        /// <summary>
        /// Gathers the operations of every poll that matched this file. It runs them once no
        /// operation has been added for Inertia milliseconds.
        /// </summary>
        private readonly DelayOperationEngine _operationsGatheringEngine;
        private readonly ILogWriter _logWriter;

        public FileEventQueue(ILogWriter logWriter, IDelayManager delayManager, string filePath)
        {
            _logWriter    = logWriter    ?? throw new ArgumentNullException(nameof(logWriter));
            _delayManager = delayManager ?? throw new ArgumentNullException(nameof(delayManager));
            _filePath = filePath;

            _operationsGatheringEngine         =  new DelayOperationEngine(_delayManager.Inertia);
            _operationsGatheringEngine.Elapsed += OperationsGatheringEngine_Elapsed;
        }

        private ILogWriter LogWriter => _logWriter;

        /// <summary>
        ///     A delegate to announce the queue completion of all handlers.
        /// </summary>
        /// <remarks>The OnCompleted method invokes this delegate.</remarks>
        public event Action<FileEventQueue, string> OperationsCompleted;

        /// <summary>
        ///     Notifies all listeners that all handlers in the queue have been completed.
        /// </summary>
        /// <remarks>This can be used to trigger the handler to remove this queue from some queue dictionary.</remarks>
        private void OnCompleted()
        {
            OperationsCompleted?.Invoke(this, _filePath);
        }

        /// <summary>
        ///     Finalizer that calls the Dispose(bool disposing) method.
        /// </summary>
        ~FileEventQueue()
        {
            Dispose(false);
        }

        /// <summary>
        ///     Adds a new execution engine to the queue.
        /// </summary>
        /// <param name="executor">The execution engine to add to the queue.</param>
        public void AddOperation(IOperationExecutor executor)
        {
            lock (_operationsLock)
            {
                if (executor == null)
                    throw new ArgumentNullException(nameof(executor));

                _operations.Add(executor);
                // Each addition restarts the gathering delay, so polls that react to the same file
                // within the inertia run together in one pass.
                _operationsGatheringEngine.Restart();
            }
        }

        /// <summary>
        ///     Gets whether the queue holds operations that have not run yet.
        /// </summary>
        public bool HasOperations
        {
            get
            {
                lock (_operationsLock)
                {
                    return _operations.Count != 0;
                }
            }
        }

        /// <summary>
        ///     Execute the operations from the queue. This operation is executed when there are no pending additions for a certain
        ///     amount of time.
        /// </summary>
        /// <param name="state">The source of the event.</param>
        private void OperationsGatheringEngine_Elapsed(object state)
        {
            ServiceLogger.Write.InfoFormat(
                @"Queue gathering completed for a file ""{0}"", {1} polls have responded. Starting an execution thread...",
                _filePath,
                _operations.Count);

            LogWriter.WriteLog(
                $@"Queue gathering completed for a file ""{_filePath}"", {_operations.Count} polls have responded. Starting an execution thread...");

            // The timer callback blocks until the work item signals, so OnCompleted only fires
            // after every operation has finished. Set is in a finally block, so this wait also
            // ends when processing throws.
            using var resetEvent = new AutoResetEvent(false);

            // Start thread to perform the operation(s).
            ThreadPool.QueueUserWorkItem(DoRunOperations, resetEvent);

            // Wait for the operation to complete.
            resetEvent.WaitOne();

            // Reached even when processing threw, because DoRunOperations catches every exception.
            OnCompleted();
        }

        /// <summary>
        ///     Executes operations in a separate thread.
        /// </summary>
        /// <param name="state">The reset event that is signalled when the operations are done.</param>
        private void DoRunOperations(object state)
        {
            AutoResetEvent reset = null;

            try
            {
                // Restore the reset event object.
                reset = (AutoResetEvent) state;

                // Check if the file still exists
                // (There might be a file immediately removed or moved after placing the file into some system folder).
                CheckFileExists();

                lock (_operationsLock)
                {
                    // Sort the operations by the execution order.
                    var sortedByExecution = _operations
                                           .OrderBy(x => x.Delay)
                                           .ThenBy(x => x.ConfigOrder);

                    // Now let's execute all the operations from the queue.
                    var skipRemaining = false;

                    // Once any executor returns false, every later executor in this sorted order
                    // is only logged as skipped and never run.
                    foreach (var execution in sortedByExecution)
                        if (skipRemaining)
                        {
                            ServiceLogger.Write.WarnFormat(
                                "The poll #{0} is skipped because one of the previous operations with this file has failed.",
                                execution.ConfigOrder);
                            LogWriter.WriteLog(
                                $"The poll #{execution.ConfigOrder} is skipped because one of the previous operations with this file has failed.");
                        }
                        else if (!execution.ExecuteOperations(_filePath))
                        {
                            ServiceLogger.Write.WarnFormat(
                                "An operation in poll #{0} {1}has failed, any following operations in this poll will be skipped.",
                                execution.ConfigOrder, string.IsNullOrEmpty(execution.Name) ? string.Empty : $"({execution.Name}) ");
                            LogWriter.WriteLog(
                                $"An operation in poll #{execution.ConfigOrder} {(string.IsNullOrEmpty(execution.Name) ? string.Empty : $"({execution.Name}) ")}has failed, any following operations in this poll will be skipped.");

                            skipRemaining = true;
                        }

                    // Cleared after the pass so that HasOperations turns false and a later
                    // gathering does not run these executors again.
                    _operations.Clear();
                }
            }
            catch (Exception exc)
            {
                ServiceLogger.Write.Error("Operations queue could not be processed.", exc);
                LogWriter.WriteLog($"Operations queue could not be processed. {exc}");
            }
            finally
            {
                // Signal the event so that the waiting thread can continue.
                reset?.Set();
            }
        }

        /// <summary>
        ///     Checks whether a file path exists and logs this within the operation queue.
        /// </summary>
        private void CheckFileExists()
        {
            if (File.Exists(_filePath))
            {
                string       filename = Path.GetFileName(_filePath);
                FileAttributes attributes      = File.GetAttributes(_filePath);
                bool           isHidden        = (attributes & FileAttributes.Hidden) == FileAttributes.Hidden;

                LogWriter.WriteLog($@"A new {(!isHidden ? "" : "hidden ")}file ""{filename}"" was detected in folder ""{Path.GetDirectoryName(_filePath)}"".");
                ServiceLogger.Write.InfoFormat(@"A new {0}file ""{1}"" was detected in folder ""{2}"".", !isHidden ? "" : "hidden ", filename,
                    Path.GetDirectoryName(_filePath));
            }
            else
            {
                LogWriter.WriteLog($@"Source file ""{_filePath}"" was not found.");
                ServiceLogger.Write.ErrorFormat(@"Source file ""{0}"" was not found.", _filePath);
            }
        }

        /// <summary>
        ///     Releases unmanaged and managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        ///     Releases unmanaged and managed resources.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        private void Dispose(bool disposing)
        {
            // The finalizer path skips SuppressFinalize. Both paths unsubscribe and clear the
            // list.
            if (disposing)
                GC.SuppressFinalize(this);

            // After this, a gathering delay that elapses runs nothing.
            _operationsGatheringEngine.Elapsed -= OperationsGatheringEngine_Elapsed;

            lock (_operationsLock)
            {
                _operations.Clear();
            }
        }
    }
}
