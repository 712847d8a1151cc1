using System;

namespace FolderPoll.Core
{
    /// <summary>
    /// Describes which polling operation an event concerns and the file it applies to. Both values
    /// are fixed at construction and not checked, so FilePath may be null or empty.
    /// </summary>
    public class PollingOperationEventArgs : EventArgs
    {
        private readonly FolderPollAction _pollingOperationType;
        private readonly string      _filePath;

        /// <summary>
        ///     The constructor.
        /// </summary>
        /// <param name="operationType">The type of the polling operation.</param>
        /// <param name="filePath">The resulted file path.</param>
        public PollingOperationEventArgs(FolderPollAction operationType, string filePath)
        {
            _pollingOperationType = operationType;
            _filePath             = filePath;
        }

        /// <summary>
        ///     Gets the operation type.
        /// </summary>
        public FolderPollAction OperationType => _pollingOperationType;

        /// <summary>
        ///     The file path.
        /// </summary>
        public string FilePath => _filePath;
    }
}
