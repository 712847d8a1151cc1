/*
 * Prints a newly detected file by looking up the print command registered for its extension,
 * putting the file path into it and launching that command. Validation errors and exceptions make
 * the operation return false. A failed registry lookup is logged but still reported as success.
 */
using System;
using System.IO;
using System.Threading;

namespace FolderPoll.Core
{
    public sealed class FolderPollOperationPrint : FolderPollOperationBase
    {
        #region [ Member Variables ]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        private readonly IApplicationLauncher _applicationLauncher;
        #endregion

        #region [ Constructor ]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        public FolderPollOperationPrint(
            ILogWriter logWriter,
            IDiskOperationsManager diskOperationsManager,
            IApplicationLauncher applicationLauncher,
            FolderPollPoll poll,
            FolderPollSetting[] secureSettings
            )
            : base(logWriter, diskOperationsManager, poll, secureSettings)
        {
            _applicationLauncher = applicationLauncher;
        }
        #endregion

        #region [ Private Properties ]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        private IApplicationLauncher ApplicationLauncher =>
            _applicationLauncher;
        #endregion

        #region [ Public Properties ]
        public override FolderPollAction Type => FolderPollAction.Print;
        #endregion

        #region [ Public Methods ]
        public override bool ExecuteOperation(string filePath)
        {
            try
            {
                // ValidateSourceFile returns true when it found errors.
                var hasErrors =
                    DiskOperationsManager.ValidateSourceFile(filePath, this, true);

                if (hasErrors)
                {
                    return false;
                }

                Log("Printing file \"" + filePath + "\" with default printer settings.");

                // The lookup receives the extension with its dot, for example .pdf. When the
                // lookup fails, the error text is set and is logged in place of running a command.
                var operation = PrintHelper.GetPrintOperationFromRegistry(Path.GetExtension(filePath), out var error);

                if (!string.IsNullOrEmpty(error))
                {
                    Log(error);
                    return true;
                }

                // Replaces the %1 placeholder in the registered command with the file path; a
                // command without %1 is launched unchanged.
                operation = operation.Replace("%1", filePath);

                // The full command is passed as the application, with an empty argument string.
                ApplicationLauncher.LaunchInteractively(LogWriter, operation, "");
                Log("File \"" + filePath + "\" was printed with default printer settings.");
                // Blocks the calling thread for three seconds after the launch before reporting
                // success.
                Thread.Sleep(3000);
                return true;
            }
            catch (Exception ex)
            {
                Log("Unhandled exception occurred.", ex);
                return false;
            }
        }
        #endregion
    }
}
