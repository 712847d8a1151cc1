using System;
using System.IO;

namespace FolderPoll.Core
{
    /// <summary>
    ///     Helpers for preparing the launch arguments of a poll's application.
    /// </summary>
    public static class FolderPollOperationsExtensions
    {
        // Launch Arguements
        /// <summary>
        ///     The key placeholder that should be replaced to get the new source file path from the launch arguments.
        /// </summary>
        public const string LaunchArgsSourceFilePathKey = "<SourceFilePath>";

        /// <summary>
        ///     The string placeholder that should be replaced to get the new source file name from the launch arguments.
        /// </summary>
        public const string LaunchArgsSourceFileName = "<SourceFileName>";

        /// <summary>
        ///     The new source file name without an extension.
        /// </summary>
        public const string LaunchArgsSourceFileNameNoExt = "<SourceFileNameNoExt>";

        /// <summary>
        ///     The new source file name without an extension and quotes.
        /// </summary>
        public const string LaunchArgsSourceFileNameNoExtNoQuotes = "<SourceFileNameNoExtNoQuotes>";

        /// <summary>
        ///     The new source folder.
        /// </summary>
        public const string LaunchArgsSourceFolder = "<SourceFolder>";

        /// <summary>
        ///     The new source folder without quotes.
        /// </summary>
        public const string LaunchArgsSourceFolderNoQuotes = "<SourceFolderNoQuotes>";

        /// <summary>
        ///     Used when the Copying option is on.
        /// </summary>
        public const string LaunchArgsCopiedFilePathKey = "<CopiedFilePath>";

        /// <summary>
        ///     Used when the Moving option is on.
        /// </summary>
        public const string LaunchArgsMovedFilePathKey = "<MovedFilePath>";

        /// <summary>
        /// Wraps a path in double quotes so a path with spaces stays one argument.
        /// </summary>
        private const string _launchArgsPathFormat = "\"{0}\"";

        /// <summary>
        /// Fills the placeholders in poll.NewFile.Launch.Arguments, and returns an empty string
        /// when the path or the template is empty. Example: "C:\in\run_01.csv" with the template
        /// "&lt;SourceFileNameNoExtNoQuotes&gt; &lt;CopiedFilePath&gt;" and copy folder D:\out
        /// gives: run_01 "D:\out\run_01.csv".
        /// </summary>
        public static string PrepareLaunchArgs(ILogWriter logWriter, FolderPollPoll poll, string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                logWriter.WriteLog(
                    "Unexpected app configuration: source file path is empty, operation arguments string could not be prepared.");
                ServiceLogger.Write.Error(
                    "Unexpected app configuration: source file path is empty, operation arguments string could not be prepared.");
                return string.Empty;
            }

            string fileName     = Path.GetFileName(fullPath);
            string folderPath   = Path.GetDirectoryName(fullPath);
            string launchArgs   = poll.NewFile.Launch.Arguments;

            if (string.IsNullOrEmpty(launchArgs))
            {
                logWriter.WriteLog(
                    "Error in the PrepareLaunchArgs() method. There is no Launch Arguments for the application " +
                    poll.NewFile.Launch.Application);
                ServiceLogger.Write.WarnFormat(
                    "Error in the PrepareLaunchArgs() method. There is no Launch Arguments for the application {0}",
                    poll.NewFile.Launch.Application);
                return string.Empty;
            }

            // With no Copy or Move target, the matching placeholder is replaced by an empty
            // string.
            string copiedFilePath = string.Empty;
            string movedFilePath  = string.Empty;
            if (poll.NewFile.Copy != null)
            {
                if (!string.IsNullOrEmpty(poll.NewFile.Copy.TargetFolder))
                {
                    copiedFilePath = string.Format(_launchArgsPathFormat,
                                                   Path.Combine(poll.NewFile.Copy.TargetFolder, fileName));
                }
            }

            if (poll.NewFile.Move != null)
            {
                if (!string.IsNullOrEmpty(poll.NewFile.Move.TargetFolder))
                {
                    movedFilePath = string.Format(_launchArgsPathFormat,
                                                  Path.Combine(poll.NewFile.Move.TargetFolder, fileName));
                }
            }

            // Quoting happens only after the file name and folder were taken from the unquoted
            // path; deriving them afterwards would carry the quote characters.
            fullPath = string.Format(_launchArgsPathFormat, fullPath);

            string fileNameNoExt = Path.GetFileNameWithoutExtension(fileName);

            string quotedFileNameNoExt = string.Format(_launchArgsPathFormat, fileNameNoExt);

            string quotedFolder = string.Format(_launchArgsPathFormat, folderPath);

            // The bare name is quoted last because fileNameNoExt and the copied and moved paths
            // are built from it.
            fileName = string.Format(_launchArgsPathFormat, fileName);

            // No placeholder name occurs inside another; for example, <SourceFileName> is not part
            // of <SourceFileNameNoExt>.
            return launchArgs
                  .Replace(LaunchArgsSourceFilePathKey, fullPath)
                  .Replace(LaunchArgsSourceFileName, fileName)
                  .Replace(LaunchArgsSourceFileNameNoExt, quotedFileNameNoExt)
                  .Replace(LaunchArgsSourceFileNameNoExtNoQuotes, fileNameNoExt)
                  .Replace(LaunchArgsSourceFolder, quotedFolder)
                  .Replace(LaunchArgsSourceFolderNoQuotes, folderPath)
                  .Replace(LaunchArgsCopiedFilePathKey, copiedFilePath)
                  .Replace(LaunchArgsMovedFilePathKey,  movedFilePath);
        }
    }
}
