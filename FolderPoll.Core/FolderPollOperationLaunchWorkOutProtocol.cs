/*
 * Runs the program configured as MRunResPath with a protocol file and the newly detected data
 * file. ExecuteOperation checks that the program exists and that the source file validates. It
 * resolves the protocol path from the file name (ExtractFileName), from the file's XML
 * (ExtractProtocolFileNameFromFile) or from the fixed ProtocolFilePath, and launches only when
 * that protocol file exists. Both extraction methods append .apr and place the name under
 * ProtocolsFolder. CallApplicationLauncher decides whether the program starts under configured
 * credentials or interactively without them.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.XPath;

namespace FolderPoll.Core
{
    public sealed class FolderPollOperationLaunchWorkOutProtocol : FolderPollOperationBase
    {
        #region [ Constructor ]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        public FolderPollOperationLaunchWorkOutProtocol(
            ILogWriter logWriter,
            IDiskOperationsManager diskOperationsManager,
            IApplicationLauncher applicationLauncher,
            FolderPollPoll poll,
            FolderPollSetting[] secureSettings
            )
            : base(logWriter, diskOperationsManager, poll, secureSettings)
        {
            ApplicationLauncher = applicationLauncher;
        }
        #endregion

        #region [ Public Properties ]
        public IApplicationLauncher ApplicationLauncher { get; }

        public override FolderPollAction Type => FolderPollAction.LaunchWorkOutProtocol;
        #endregion

        #region [ Public Methods ]
        /// <summary>
        /// Builds the protocol path from the incoming file name without opening the file. For
        /// example, with the MainFileName method, D:\In\Run7.txt and ProtocolsFolder C:\Apr give
        /// C:\Apr\Run7.apr.
        /// </summary>
        public string ExtractFileName(string filePath)
        {
            var protocolName = string.Empty;
            switch (Poll.NewFile.LaunchWorkOutProtocol.NameExtractionMethod)
            {
                case ProtocolNameExtractionMethod.Kaleido:
                    {
                        // Takes the shortest prefix that ends before the first underscore, so
                        // Run7_plate2 becomes Run7. Without an underscore the match is empty and
                        // the name becomes just .apr.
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
                        // Applies the configured pattern to the name without its extension and
                        // keeps the first match, or an empty string when nothing matches.
                        var regex = new Regex(Poll.NewFile.LaunchWorkOutProtocol.NameExtractionRegEx);
                        if (filePath != null) protocolName = regex.Match(System.IO.Path.GetFileNameWithoutExtension(filePath)).Value;
                    }
                    break;
            }

            // A method value not handled above reaches this point with an empty name.
            protocolName = protocolName + ".apr";

            return System.IO.Path.Combine(Poll.NewFile.LaunchWorkOutProtocol.ProtocolsFolder, protocolName);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        public string ExtractProtocolFileNameFromFile(string filePath)
        {
            try
            {
                // Targets the name attribute of the protocol element below the export root.
                // InnerXml of an attribute node is its value, so name="Run7" becomes Run7.apr.
                const string kaleidoXpath = "/export/protocol/@name";
                var protocolFileName = string.Empty;

                var navigator = DiskOperationsManager.ReadDocument(filePath).CreateNavigator();

                switch (Poll.NewFile.LaunchWorkOutProtocol.NameExtractionXPathMethod)
                {
                    case ExtractProtocolNameXPathMethod.Kaleido:
                        {
                            var exp = navigator.Compile(kaleidoXpath);
                            var node = navigator.SelectSingleNode(exp);

                            protocolFileName = string.Empty;
                            if (node != null)
                            {
                                Log("Kaleido Protocol Name = " + node.InnerXml + ".");
                                protocolFileName = node.InnerXml + ".apr";
                            }
                            else
                            {
                                Log("Failed to extract Kaleido Protocol Name.");
                            }
                            break;
                        }
                    case ExtractProtocolNameXPathMethod.MainFileName:
                        {
                            // This branch uses the XPath expression from configuration instead of
                            // the fixed one.
                            var exp = navigator.Compile(Poll.NewFile.LaunchWorkOutProtocol.NameExtractionXPath);
                            var node = navigator.SelectSingleNode(exp);

                            protocolFileName = string.Empty;
                            if (node != null)
                            {
                                Log("XPath " + Poll.NewFile.LaunchWorkOutProtocol.NameExtractionXPath + " = " + node.InnerXml + ".");
                                protocolFileName = node.InnerXml + ".apr";
                            }
                            else
                            {
                                Log("Failed to extract Protocol Name using XPath = " +
                                    Poll.NewFile.LaunchWorkOutProtocol.NameExtractionXPath + ".");
                            }

                        }
                        break;
                }

                // An empty name is returned as it is instead of being combined, so the bare
                // ProtocolsFolder is never returned from here.
                return !string.IsNullOrEmpty(protocolFileName) ? System.IO.Path.Combine(Poll.NewFile.LaunchWorkOutProtocol.ProtocolsFolder, protocolFileName) : string.Empty;
            }
            catch (Exception ex)
            {
                // Errors from reading the file or evaluating the XPath are logged with the file
                // path and reported as an empty protocol name.
                Log(string.Format("There was an error reading xml file {0} WorkOut Protocol will not be launched. Exception details: {1}", filePath, ex.Message), ex);
                return string.Empty;
            }

        }

        public override bool ExecuteOperation(string filePath)
        {
            var launchWorkOutProtocol = Poll.NewFile.LaunchWorkOutProtocol;
            if (!DiskOperationsManager.CheckFileExist(launchWorkOutProtocol.MRunResPath, Poll, Type))
            {
                Log("The file \"" + launchWorkOutProtocol.MRunResPath + "\" was not found");
                return false;
            }

            // True here means the source file failed validation.
            var hasErrors =
                DiskOperationsManager.ValidateSourceFile(filePath, this, true);

            if (hasErrors)
            {
                return false;
            }

            string protocolFileName;
            // Automatic naming wins only when its flag is both specified and true. Otherwise
            // ExtractProtocolName chooses between reading the XML and the fixed ProtocolFilePath.
            if (Poll.NewFile.LaunchWorkOutProtocol.AutoProtocolFilenameSpecified && Poll.NewFile.LaunchWorkOutProtocol.AutoProtocolFilename)
            {
                protocolFileName = ExtractFileName(filePath);
                Log("Auto determined WorkOut protocol filename: \"" + protocolFileName + "\".");
            }
            else
            {
                protocolFileName = Poll.NewFile.LaunchWorkOutProtocol.ExtractProtocolName ? ExtractProtocolFileNameFromFile(filePath) : launchWorkOutProtocol.ProtocolFilePath;
            }

            // The resolved protocol must exist before the program is launched.
            if (DiskOperationsManager.CheckFileExist(protocolFileName, Poll, Type))
            {
                Log("Protocol: \"" + protocolFileName + "\" exist and WorkOut will be launched.");
            }
            else
            {
                Log("Protocol: \"" + protocolFileName + "\" does not exist, WorkOut will not be launched.");
                // A missing protocol is logged and reported as success, so the operation counts as
                // done without launching the program.
                return true;
            }

            // For example, protocol C:\Apr\Run7.apr, file D:\In\Run7.txt, AdditionalParameters /q
            // and Exit set give "C:\Apr\Run7.apr" "D:\In\Run7.txt" /q /exit. No /noappwin switch
            // is added here.
            var argument = "\"" + protocolFileName + "\" \"" + filePath + "\"";
            if (!string.IsNullOrEmpty(launchWorkOutProtocol.AdditionalParameters))
            {
                argument = argument + " " + launchWorkOutProtocol.AdditionalParameters;
            }
            if (launchWorkOutProtocol.Exit)
            {
                argument = argument + " /exit";
            }

            try
            {
                if (!CallApplicationLauncher(launchWorkOutProtocol, argument))
                {
                    Log("The application " + launchWorkOutProtocol.MRunResPath + " failed to launch.");
                    return false;
                }

                var message = "The application " + launchWorkOutProtocol.MRunResPath + " was launched";
                if (!string.IsNullOrEmpty(launchWorkOutProtocol.Username))
                {
                    message = message + " on behalf of " + launchWorkOutProtocol.Username;
                }
                message = message + " with arguments \"" + argument + "\"";
                // The additional parameters already appear in the argument string and are listed
                // again in the log message when they are set.
                if (!string.IsNullOrEmpty(launchWorkOutProtocol.AdditionalParameters))
                {
                    message = message + " and additional parameters \"" + launchWorkOutProtocol.AdditionalParameters + "\"";
                }
                message = message + ".";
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
        private bool CallApplicationLauncher(FolderPollPollNewFileLaunchWorkOutProtocol launchWorkOutProtocol, string argument)
        {
            if (!string.IsNullOrEmpty(launchWorkOutProtocol.Username) &&
                !launchWorkOutProtocol.Interactive)
            {
                return ApplicationLauncher.Launch(LogWriter, launchWorkOutProtocol.MRunResPath, argument, Environment.MachineName, launchWorkOutProtocol.Username, launchWorkOutProtocol.Password);
            }
            else
            {
                return ApplicationLauncher.LaunchInteractively(LogWriter, launchWorkOutProtocol.MRunResPath, argument);
            }
        }
        #endregion
    }
}
