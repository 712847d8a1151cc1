/*
 * Moves a newly detected file into the configured move target folder through the base class's
 * HandleFileOperation. It passes true in the argument position where the copy operation passes
 * false, together with two preservation flags.
 */
using System;

namespace FolderPoll.Core
{
    public sealed class FolderPollOperationMove : FolderPollFileOperationBase
    {
        #region [ Constructor ]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        public FolderPollOperationMove(
            ILogWriter logWriter,
            IDiskOperationsManager diskOperationsManager,
            FolderPollPoll poll,
            FolderPollSetting[] secureSettings
            )
            : base(logWriter, diskOperationsManager, poll, secureSettings) { }
        #endregion

        #region [ Public Properties ]
        public override FolderPollAction Type => FolderPollAction.Move;
        #endregion

        #region [ Public Methods ]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        public override bool ExecuteOperation(string filePath)
        {
            // An unspecified flag counts as true, so the modified time and owner are preserved by
            // default. For example, PreserveModifiedSpecified false gives true even when
            // PreserveModified is false.
            var preserveModified = !Poll.NewFile.Move.PreserveModifiedSpecified || Poll.NewFile.Move.PreserveModified;
            var preserveOwner = !Poll.NewFile.Move.PreserveOwnerSpecified || Poll.NewFile.Move.PreserveOwner;
            return HandleFileOperation(
                filePath,
                Poll.NewFile.Move.TargetFolder,
                Poll.NewFile.Move.FileConflict,
                Poll.NewFile.Move.Secure,
                true,
                preserveModified,
                preserveOwner);
        }
        #endregion
    }
}
