/*
 * Copies a newly detected file into the configured copy target folder. It hands the copy settings
 * to the shared HandleFileOperation of the file-operation base class and writes a service log
 * entry before and after the call.
 */
using System;

namespace FolderPoll.Core
{
    public sealed class FolderPollOperationCopy : FolderPollFileOperationBase
    {
        #region [ Constructor ]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        public FolderPollOperationCopy(
            ILogWriter logWriter,
            IDiskOperationsManager diskOperationsManager,
            FolderPollPoll poll,
            FolderPollSetting[] secureSettings
            )
            : base(logWriter, diskOperationsManager, poll, secureSettings) { }
        #endregion

        #region [ Public Properties ]
        public override FolderPollAction Type => FolderPollAction.Copy;
        #endregion

        #region [ Public Methods ]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        public override bool ExecuteOperation(string filePath)
        {
            // Null-conditional access keeps this log line from throwing when the copy settings are
            // absent, although the call below dereferences them directly.
            ServiceLogger.Write.InfoFormat("Before ExecuteOperation-Copy({0}, {1}, {2}, {3})", filePath, Poll?.NewFile?.Copy?.TargetFolder, Poll?.NewFile?.Copy?.FileConflict, Poll?.NewFile?.Copy?.Secure);
            try
            {
                // The fifth argument is false here and true in the move operation, and no
                // preservation flags are passed.
                return HandleFileOperation(filePath, Poll.NewFile.Copy.TargetFolder, Poll.NewFile.Copy.FileConflict, Poll.NewFile.Copy.Secure, false);
            }
            finally
            {
                // This runs from finally, so the closing entry is written even when
                // HandleFileOperation throws.
                ServiceLogger.Write.InfoFormat("After ExecuteOperation-Copy");
            }
        }
        #endregion
    }
}
