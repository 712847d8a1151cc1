namespace FolderPoll.Core
{
    /// <summary>
    /// Adds an outcome to the operation type and file path of the base, so one completion event
    /// carries all three. As in the base, the values are set once and never change.
    /// </summary>
    public class PollingOperationResultEventArgs : PollingOperationEventArgs
    {
        private readonly OperationResult _result;

        /// <summary>
        ///     The constructor.
        /// </summary>
        /// <param name="operationType">The type of the polling operation.</param>
        /// <param name="filePath">The resulted file path.</param>
        /// <param name="result">The result of the polling operation.</param>
        public PollingOperationResultEventArgs(FolderPollAction operationType, string filePath, OperationResult result) : base(operationType,
                                                                                                                       filePath)
        {
            // The value is stored as given. An integer cast to OperationResult outside its three
            // members is kept unchanged.
            _result = result;
        }

        /// <summary>
        ///     The result of the polling operation.
        /// </summary>
        public OperationResult Result => _result;

        /// <summary>
        ///     The possible results of a polling operation completion.
        /// </summary>
        public enum OperationResult
        {
            /// <summary>
            ///     The operation completed successfully.
            /// </summary>
            Succeeded,

            /// <summary>
            ///     The operation failed to complete.
            /// </summary>
            Failed,

            /// <summary>
            ///     The operation was skipped for some reason, for example because there was a similar one pending or because it failed
            ///     previously.
            /// </summary>
            Skipped
        }
    }
}
