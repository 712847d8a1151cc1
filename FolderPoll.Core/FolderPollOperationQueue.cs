using System;
using System.Collections.Concurrent;

namespace FolderPoll.Core
{
    /// <summary>
    ///     Manages all <see cref="IOperationExecutor" /> instances in an execution queue.
    /// </summary>
    internal sealed class FolderPollOperationQueue : IOperationQueue
    {
        private readonly IDelayManager _delayManager;
        private readonly ILogWriter _logWriter;
        /// <summary>
        /// One queue per file path, so all operations on the same file go through the same queue.
        /// Keys compare ordinally, so case matters.
        /// </summary>
        private readonly ConcurrentDictionary<string, FileEventQueue> _queues = new ConcurrentDictionary<string, FileEventQueue>();

        public FolderPollOperationQueue(ILogWriter logWriter, IDelayManager delayManager)
        {
            _delayManager = delayManager ?? throw new ArgumentNullException(nameof(delayManager));
            _logWriter    = logWriter    ?? throw new ArgumentNullException(nameof(logWriter));
        }

        private ILogWriter LogWriter => _logWriter;

        /// <summary>
        ///     Adds an operation to the queue.
        /// </summary>
        /// <param name="filePath">The file path to add to the operation queue.</param>
        /// <param name="handler">The operation handler to add to the queue.</param>
        public void EnqueueOperation(string filePath, IOperationExecutor handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            LogWriter.WriteLog($@"File ""{filePath}"" is handled by a watcher #{handler.ConfigOrder}");

            FileEventQueue queue;
            // Removal in Queue_OperationsCompleted takes the same lock. An operation is therefore
            // either added to a queue that then stays, or placed in a fresh queue after the old
            // one is gone.
            lock (this)
            {
                queue = _queues.GetOrAdd(
                    filePath,
                    k =>
                    {
                        LogWriter.WriteLog($@"Creating a new queue for a file ""{k}""...");

                        var q = new FileEventQueue(LogWriter, _delayManager, k);
                        q.OperationsCompleted += Queue_OperationsCompleted;
                        return q;
                    });

                LogWriter.WriteLog("Adding item to a queue...");

                // Let's add the operation to that queue.
                queue.AddOperation(handler);
            }
        }

        /// <summary>
        ///     An event that is raised when all the operations finish executing.
        /// </summary>
        public event EventHandler FolderPollOperationQueueCompleted;

        private void Queue_OperationsCompleted(FileEventQueue queue, string filePath)
        {
            // Raised before the queue is removed, with the queue as sender.
            FolderPollOperationQueueCompleted?.Invoke(queue, EventArgs.Empty);

            FileEventQueue oldQueue;
            lock (this)
            {
                // A queue that was given a new operation meanwhile stays to run it.
                if (queue.HasOperations || !_queues.TryRemove(filePath, out oldQueue))
                    return;
            }

            // These run outside the lock, on a queue no longer in the map.
            oldQueue.OperationsCompleted -= Queue_OperationsCompleted;
            oldQueue.Dispose();
        }
    }
}
