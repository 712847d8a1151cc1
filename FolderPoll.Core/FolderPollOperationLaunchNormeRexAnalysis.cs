/*
 * Launches the analysis program configured as MAnalysis with a protocol file and the newly
 * detected raw file. ExecuteOperation checks that the program exists and that the source file
 * validates. It then picks the protocol path in one of three ways: derived from the incoming file
 * name by ExtractFileName, read from the file's XML by ExtractProtocolFileNameFromFile, or taken
 * as the fixed ProtocolFilePath. Both extraction methods append .assay-protocol and place the name
 * under ProtocolsFolder. The command line is then handed to CallApplicationLauncher.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.XPath;

namespace FolderPoll.Core
{
    public sealed class FolderPollOperationLaunchNormeRexAnalysis : FolderPollOperationBase
    {
        #region [ Member Variables ]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        private readonly IApplicationLauncher _applicationLauncher;
        #endregion

        #region [ Constructor ]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        public FolderPollOperationLaunchNormeRexAnalysis(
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
        public override FolderPollAction Type => FolderPollAction.LaunchNormeRexAnalysis;
        #endregion

        #region [ Public Methods ]
        /// <summary>
        /// Derives the protocol path from the incoming file name alone, without opening the file.
        /// For example, the Kaleido method with ProtocolsFolder C:\Protocols and file
        /// D:\In\Assay1_042.csv turns Assay1_042 into Assay1, giving
        /// C:\Protocols\Assay1.assay-protocol.
        /// </summary>
        public string ExtractFileName(string filePath)
        {
            var protocolName = string.Empty;
            switch (Poll.NewFile.LaunchNormeRexAnalysis.NameExtractionMethod)
            {
                case ProtocolNameExtractionMethod.Kaleido:
                    {
                        // Lazily matches everything before the first underscore. A name with no
                        // underscore gives no match and an empty Value, so the protocol name
                        // becomes just .assay-protocol.
                        var regex = new Regex("^.*?(?=_)");
                        if (filePath != null) protocolName = regex.Match(System.IO.Path.GetFileNameWithoutExtension(filePath)).Value;
                    }
                    break;
                case ProtocolNameExtractionMethod.MainFileName:
                    {
                        protocolName = System.IO.Path.GetFileNameWithoutExtension(filePath);
                    }
                    break;
                case ProtocolNameExtractionMethod.RegEx:
                    {
                        // The configured pattern is applied to the file name without its
                        // extension. Only the first match is used, and a failed match yields an
                        // empty name.
                        var regex = new Regex(Poll.NewFile.LaunchNormeRexAnalysis.NameExtractionRegEx);
                        if (filePath != null) protocolName = regex.Match(System.IO.Path.GetFileNameWithoutExtension(filePath)).Value;
                    }
                    break;
            }

            // A method value not handled above leaves the name empty, so only the extension is
            // appended.
            protocolName = protocolName + ".assay-protocol";

            return System.IO.Path.Combine(Poll.NewFile.LaunchNormeRexAnalysis.ProtocolsFolder, protocolName);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        public string ExtractProtocolFileNameFromFile(string filePath)
        {
            try
            {
                // Selects the name attribute of the protocol element under the export root. For an
                // attribute node InnerXml yields its value, so name="Assay1" gives
                // Assay1.assay-protocol.
                const string kaleidoXpath = "/export/protocol/@name";
                var protocolFileName = string.Empty;

                var navigator = DiskOperationsManager.ReadDocument(filePath).CreateNavigator();

                switch (Poll.NewFile.LaunchNormeRexAnalysis.NameExtractionXPathMethod)
                {
                    case ExtractProtocolNameXPathMethod.Kaleido:
                        {
                            var exp = navigator.Compile(kaleidoXpath);
                            var node = navigator.SelectSingleNode(exp);

                            protocolFileName = string.Empty;
                            if (node != null)
                            {
                                Log("Kaleido Protocol Name = " + node.InnerXml + ".");
                                protocolFileName = node.InnerXml + ".assay-protocol";
                            }
                            else
                            {
                                Log("Failed to extract Kaleido Protocol Name.");
                            }
                            break;
                        }
                    case ExtractProtocolNameXPathMethod.MainFileName:
                        {
                            // This branch evaluates the XPath expression from configuration rather
                            // than a fixed one.
                            var exp = navigator.Compile(Poll.NewFile.LaunchNormeRexAnalysis.NameExtractionXPath);
                            var node = navigator.SelectSingleNode(exp);

                            protocolFileName = string.Empty;
                            if (node != null)
                            {
                                Log("XPath " + Poll.NewFile.LaunchNormeRexAnalysis.NameExtractionXPath + " = " + node.InnerXml + ".");
                                protocolFileName = node.InnerXml + ".assay-protocol";
                            }
                            else
                            {
                                Log("Failed to extract Protocol Name using XPath = " +
                                    Poll.NewFile.LaunchNormeRexAnalysis.NameExtractionXPath + ".");
                            }

                        }
                        break;
                }

                // Only a found name is combined with ProtocolsFolder; otherwise callers get an
                // empty string instead of the bare folder.
                return !string.IsNullOrEmpty(protocolFileName) ? System.IO.Path.Combine(Poll.NewFile.LaunchNormeRexAnalysis.ProtocolsFolder, protocolFileName) : string.Empty;
            }
            catch (Exception ex)
            {
                // Exceptions from reading the file or compiling and evaluating the XPath are
                // logged and turned into an empty result.
                Log(string.Format("There was an error reading xml file {0} NormeRex Analysis will not be launched. Exception details: {1}", filePath, ex.Message), ex);
                return string.Empty;
            }

        }

        public override bool ExecuteOperation(string filePath)
        {
            var launchNormeRexAnalysis = Poll.NewFile.LaunchNormeRexAnalysis;
            // The analysis program is checked before the source file, so a missing program ends
            // the operation without validating the file.
            if (!DiskOperationsManager.CheckFileExist(launchNormeRexAnalysis.MAnalysis, Poll, Type))
            {
                Log("The file \"" + launchNormeRexAnalysis.MAnalysis + "\" was not found");
                return false;
            }

            var hasErrors =
                DiskOperationsManager.ValidateSourceFile(filePath, this, true);

            if (hasErrors)
            {
                return false;
            }

            string protocolFileName;
            // The automatic name takes priority, but only when its flag was both specified and
            // set. Otherwise ExtractProtocolName chooses between reading the file's XML and the
            // fixed ProtocolFilePath.
            if (Poll.NewFile.LaunchNormeRexAnalysis.AutoProtocolFilenameSpecified && Poll.NewFile.LaunchNormeRexAnalysis.AutoProtocolFilename)
            {
                protocolFileName = ExtractFileName(filePath);
                Log("Auto determined NormeRex Analysis protocol filename: \"" + protocolFileName + "\".");
            }
            else
            {
                protocolFileName = Poll.NewFile.LaunchNormeRexAnalysis.ExtractProtocolName ? ExtractProtocolFileNameFromFile(filePath) : launchNormeRexAnalysis.ProtocolFilePath;
            }

            Log("NormeRex Analysis will be launched with \"" + protocolFileName + "\" argument.");

            // For example, protocol C:\Protocols\Assay1.assay-protocol and file
            // D:\In\Assay1_042.csv, with Exit set and Interactive cleared, give
            // "C:\Protocols\Assay1.assay-protocol" /import-raw:"D:\In\Assay1_042.csv" /exit
            // /noappwin. Any additional parameters are inserted before /exit.
            var argument = "\"" + protocolFileName + "\" /import-raw:\"" + filePath + "\"";

            if (!string.IsNullOrEmpty(launchNormeRexAnalysis.AdditionalParameters))
            {
                argument = argument + " " + launchNormeRexAnalysis.AdditionalParameters;
            }
            if (launchNormeRexAnalysis.Exit)
            {
                argument = argument + " /exit";
            }
            if (!launchNormeRexAnalysis.Interactive)
            {
                argument = argument + " /noappwin";
            }

            try
            {
                // A false return is treated as a launch failure, and exceptions from the launcher
                // are caught below.
                if (!CallApplicationLauncher(launchNormeRexAnalysis, argument))
                {
                    Log("The application " + launchNormeRexAnalysis.MAnalysis + " failed to launch.");
                    return false;
                }

                var message = "The application " + launchNormeRexAnalysis.MAnalysis + " was launched";
                // The log names the user whenever a user name is set, whichever launcher call was
                // made.
                if (!string.IsNullOrEmpty(launchNormeRexAnalysis.Username))
                {
                    message = message + " on behalf of " + launchNormeRexAnalysis.Username;
                }
                message = message + " with arguments \"" + argument + "\".";
                Log(message);

                return true;
            }
            catch (Exception ex)
            {
                Log("Unhandled exception occurred.", ex);
                return false;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        private bool CallApplicationLauncher(FolderPollPollNewFileLaunchNormeRexAnalysis launchNormeRexAnalysis, string argument)
        {
            if (!string.IsNullOrEmpty(launchNormeRexAnalysis.Username) &&
                !launchNormeRexAnalysis.Interactive)
            {
                return ApplicationLauncher.LaunchInteractively(LogWriter, launchNormeRexAnalysis.MAnalysis, argument, Environment.MachineName, launchNormeRexAnalysis.Username, launchNormeRexAnalysis.Password);
            }
            else
            {
                return ApplicationLauncher.LaunchInteractively(LogWriter, launchNormeRexAnalysis.MAnalysis, argument);
            }
        }
        #endregion
    }
}
