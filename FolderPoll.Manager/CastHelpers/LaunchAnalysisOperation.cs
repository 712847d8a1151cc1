/*
 * Backs the settings for a poll's "launch analysis" operation, which starts an external analysis
 * application on new files. The constructor checks whether the desktop data root is configured. If
 * it is not, it disables the operation with an error message. Otherwise it takes the default
 * protocols folder from the dependency container and the application path from the shared
 * variables. `LoadFromPoll` copies the poll's analysis element into the view-model properties, and
 * `SaveToPoll` writes them back. Validation predicates registered per property pass whenever the
 * operation is unchecked or the option they guard is off.
 */
using Unity;

namespace CastHelpers
{
    internal class LaunchAnalysisOperation : AssayProtocolViewModel
    {
        #region Use cases

        public LaunchAnalysisOperation(PollEditViewModel pollEditViewModel)
            : base(pollEditViewModel)
        {
            Header = "NormeRex Analysis";
            FileFilter = "Assay Protocol|*.assay-protocol";

            // When the data root is missing, the operation starts unchecked, so `LoadFromPoll`
            // returns early and `SaveToPoll` later clears the poll element.
            if (!NormeRex.Common.NormeRexDesktopVariables.IsDataRootConfigured)
            {
                IsOperationEnabled = false;
                IsOperationChecked = false;
                OperationError = "Please run NormeRex Desktop to initialize required configuration for this operation.";
            }
            else
            {
                // Resolves the admin configuration through the container only in the configured
                // branch, because resolving it without a data root is not attempted here.
                DefaultProtocolsFolder = PollViewModel.Container.Resolve<NormeRex.Common.Desktop.Configuration.AdminData>().ProtocolsFolderPath;
                ApplicationPath = NormeRex.Common.NormeRexDesktopVariables.AnalysisAppPath;
            }

            // Registration runs in both branches, so the rules exist even when the operation is
            // disabled; every predicate then passes because `IsOperationChecked` is false.
            RegisterValidationRules();
        }

        #endregion

        #region Others

        private void RegisterValidationRules()
        {
            // Each property gets a list of predicate/message pairs; a predicate returning false
            // marks the property invalid with that message.
            this.AddValidation(() => LaunchProtocolPath,
                new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.Func<bool>, string>>
                {
                    new System.Collections.Generic.KeyValuePair<System.Func<bool>, string>(IsProtocolPathSpecified, "* Please select a protocol to launch NormeRex Analysis application with."),
                    new System.Collections.Generic.KeyValuePair<System.Func<bool>, string>(HasProtocolExtension, "* The protocol filename must use an .assay-protocol file extension."),
                    new System.Collections.Generic.KeyValuePair<System.Func<bool>, string>(ValidateProtocolPath, "* Please provide a valid full path or file name to launch NormeRex Analysis application with.")
                });
            this.AddValidation(() => LaunchProtocolsFolder,
                new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.Func<bool>, string>>
                {
                    new System.Collections.Generic.KeyValuePair<System.Func<bool>, string>(IsProtocolsFolderSpecified, "* Please select a folder where protocol can be found to launch NormeRex Analysis application with."),
                    new System.Collections.Generic.KeyValuePair<System.Func<bool>, string>(ProtocolsFolderExists, "* Please select valid folder with protocols to launch NormeRex Analysis application with.")
                });
            this.AddValidation(() => AccountUsername,
                new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.Func<bool>, string>>
                {
                    new System.Collections.Generic.KeyValuePair<System.Func<bool>, string>(IsUsernameSpecified, "* Please specify username to launch NormeRex Analysis application with.")
                });
            this.AddValidation(() => AccountPassword,
                new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.Func<bool>, string>>
                {
                    new System.Collections.Generic.KeyValuePair<System.Func<bool>, string>(IsPasswordSpecified, "* Please specify password to launch NormeRex Analysis application with.")
                });
            this.AddValidation(() => NameExtractionXPath,
                new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.Func<bool>, string>>
                {
                    new System.Collections.Generic.KeyValuePair<System.Func<bool>, string>(IsXPathSpecified, "* Please provide an XPath expression.")
                });
        }

        /// <summary>
        /// Accepts either an absolute path to an existing file or a bare file name. For
        /// "C:\p\a.assay-protocol", `GetFullPath` returns the same string, so the file must exist.
        /// For "a.assay-protocol", the current directory is prepended, the strings differ, and
        /// `IsPlainFileName` decides. For "..\a.assay-protocol" the strings differ and a separator
        /// is present, so the result is false.
        /// </summary>
        private bool IsFullPathOrFileName()
        {
            string fullPath;
            try
            {
                // A null path also throws here and is caught, so a null value yields false rather
                // than an exception.
                fullPath = System.IO.Path.GetFullPath(LaunchProtocolPath);
            }
            catch (System.Exception)
            {
                // A path with illegal characters or a misplaced colon is no valid full path or file name.
                return false;
            }
            // The comparison ignores case, so "c:\P\a.assay-protocol" counts as already full when
            // `GetFullPath` only changes casing.
            var isFullPath = string.Equals(LaunchProtocolPath, fullPath, System.StringComparison.OrdinalIgnoreCase);
            return (isFullPath && System.IO.File.Exists(LaunchProtocolPath)) || IsPlainFileName(LaunchProtocolPath);
        }

        #endregion

        #region NormeRexPollOperation

        public override void LoadFromPoll(FolderPoll.Core.FolderPollPoll operationsData)
        {
            // A disabled operation keeps the constructor's unchecked state and ignores whatever
            // the poll stores.
            if (!IsOperationEnabled)
                return;

            if (operationsData.NewFile.LaunchNormeRexAnalysis != null)
            {
                AccountUsername = operationsData.NewFile.LaunchNormeRexAnalysis.Username;
                AccountPassword = operationsData.NewFile.LaunchNormeRexAnalysis.Password;
                AdditionalParameters = operationsData.NewFile.LaunchNormeRexAnalysis.AdditionalParameters;
                Interactive = operationsData.NewFile.LaunchNormeRexAnalysis.Interactive;
                InteractiveSpecified = operationsData.NewFile.LaunchNormeRexAnalysis.InteractiveSpecified;
                IsAutonameProtocolChecked = operationsData.NewFile.LaunchNormeRexAnalysis.AutoProtocolFilename;
                // Exit counts only when `ExitSpecified` is also set, so an unspecified true value
                // loads as false.
                IsCloseAppAfterAnalysis = operationsData.NewFile.LaunchNormeRexAnalysis.Exit && operationsData.NewFile.LaunchNormeRexAnalysis.ExitSpecified;
                // `Interactive` drives three properties at once; `IsShowWindow` in turn switches
                // the username and password rules off.
                IsCloseAppAfterAnalysisEnabled = operationsData.NewFile.LaunchNormeRexAnalysis.Interactive;
                IsShowWindow = operationsData.NewFile.LaunchNormeRexAnalysis.Interactive;
                LaunchProtocolPath = operationsData.NewFile.LaunchNormeRexAnalysis.ProtocolFilePath;
                LaunchProtocolsFolder = operationsData.NewFile.LaunchNormeRexAnalysis.ProtocolsFolder;
                // Replaces the constructor's default application path with the stored value, even
                // when the stored value is null.
                ApplicationPath = operationsData.NewFile.LaunchNormeRexAnalysis.MAnalysis;
                NameExtractionMethod = operationsData.NewFile.LaunchNormeRexAnalysis.NameExtractionMethod;
                NameExtractionRegEx = operationsData.NewFile.LaunchNormeRexAnalysis.NameExtractionRegEx;
                IsExtractProtocolNameFromFileChecked = operationsData.NewFile.LaunchNormeRexAnalysis.ExtractProtocolName;
                NameExtractionXPathMethod = operationsData.NewFile.LaunchNormeRexAnalysis.NameExtractionXPathMethod;
                NameExtractionXPath = operationsData.NewFile.LaunchNormeRexAnalysis.NameExtractionXPath;

                // Expands the advanced section when any non-default advanced setting is present:
                // extra parameters, non-interactive mode or exit. Here `Exit` is read alone,
                // without `ExitSpecified`.
                IsAdvancedPressed = !string.IsNullOrEmpty(operationsData.NewFile.LaunchNormeRexAnalysis.AdditionalParameters)
                                    || !operationsData.NewFile.LaunchNormeRexAnalysis.Interactive
                                    || operationsData.NewFile.LaunchNormeRexAnalysis.Exit;

                // The mere presence of the element means the operation was configured, so the
                // checkbox follows it.
                IsOperationChecked = true;
            }
            else
            {
                IsOperationChecked = false;
            }
        }

        public override void SaveToPoll(FolderPoll.Core.FolderPollPoll operationsData)
        {
            // Unchecking removes the whole element from the poll rather than leaving it with stale
            // values.
            if (!IsOperationChecked)
            {
                operationsData.NewFile.LaunchNormeRexAnalysis = null;
                return;
            }

            // Both branches write the same fields; the first creates the element, and the second
            // updates the existing object in place. Each `Specified` flag copies its checkbox, so
            // a false checkbox is written as unspecified. For example, with auto naming off,
            // `NameExtractionMethodSpecified` is false whatever `NameExtractionMethod` holds.
            if (operationsData.NewFile.LaunchNormeRexAnalysis == null)
            {
                operationsData.NewFile.LaunchNormeRexAnalysis = new FolderPoll.Core.FolderPollPollNewFileLaunchNormeRexAnalysis
                {
                    AdditionalParameters = AdditionalParameters,
                    AutoProtocolFilename = IsAutonameProtocolChecked,
                    AutoProtocolFilenameSpecified = IsAutonameProtocolChecked,
                    Exit = IsCloseAppAfterAnalysis,
                    ExitSpecified = IsCloseAppAfterAnalysis,
                    Interactive = Interactive,
                    InteractiveSpecified = InteractiveSpecified,
                    MAnalysis = ApplicationPath,
                    NameExtractionMethod = NameExtractionMethod,
                    NameExtractionMethodSpecified = IsAutonameProtocolChecked,
                    NameExtractionRegEx = NameExtractionRegEx,
                    Password = AccountPassword,
                    Username = AccountUsername,
                    ExtractProtocolNameSpecified = IsExtractProtocolNameFromFileChecked,
                    ExtractProtocolName = IsExtractProtocolNameFromFileChecked,
                    NameExtractionXPathMethod = NameExtractionXPathMethod,
                    NameExtractionXPathMethodSpecified = IsExtractProtocolNameFromFileChecked,
                    NameExtractionXPath = NameExtractionXPath
                };

                // Exactly one of protocol file path and protocols folder is stored, and the other
                // is nulled, depending on which protocol choice is checked.
                if (!IsSpecifiedProtocolChecked)
                {
                    operationsData.NewFile.LaunchNormeRexAnalysis.ProtocolFilePath = null;
                    operationsData.NewFile.LaunchNormeRexAnalysis.ProtocolsFolder = LaunchProtocolsFolder;
                }
                else
                {
                    operationsData.NewFile.LaunchNormeRexAnalysis.ProtocolFilePath = LaunchProtocolPath;
                    operationsData.NewFile.LaunchNormeRexAnalysis.ProtocolsFolder = null;
                }
            }
            else
            {
                // Updating in place leaves any members of the existing element that are not
                // assigned below unchanged.
                operationsData.NewFile.LaunchNormeRexAnalysis.AdditionalParameters = AdditionalParameters;
                operationsData.NewFile.LaunchNormeRexAnalysis.AutoProtocolFilename = IsAutonameProtocolChecked;
                operationsData.NewFile.LaunchNormeRexAnalysis.AutoProtocolFilenameSpecified = IsAutonameProtocolChecked;
                operationsData.NewFile.LaunchNormeRexAnalysis.Exit = IsCloseAppAfterAnalysis;
                operationsData.NewFile.LaunchNormeRexAnalysis.ExitSpecified = IsCloseAppAfterAnalysis;
                operationsData.NewFile.LaunchNormeRexAnalysis.Interactive = Interactive;
                operationsData.NewFile.LaunchNormeRexAnalysis.InteractiveSpecified = InteractiveSpecified;
                operationsData.NewFile.LaunchNormeRexAnalysis.MAnalysis = ApplicationPath;
                operationsData.NewFile.LaunchNormeRexAnalysis.NameExtractionMethod = NameExtractionMethod;
                operationsData.NewFile.LaunchNormeRexAnalysis.NameExtractionMethodSpecified = IsAutonameProtocolChecked;
                operationsData.NewFile.LaunchNormeRexAnalysis.NameExtractionRegEx = NameExtractionRegEx;
                operationsData.NewFile.LaunchNormeRexAnalysis.Password = AccountPassword;
                operationsData.NewFile.LaunchNormeRexAnalysis.Username = AccountUsername;
                operationsData.NewFile.LaunchNormeRexAnalysis.ExtractProtocolName = IsExtractProtocolNameFromFileChecked;
                operationsData.NewFile.LaunchNormeRexAnalysis.ExtractProtocolNameSpecified = IsExtractProtocolNameFromFileChecked;
                operationsData.NewFile.LaunchNormeRexAnalysis.NameExtractionXPathMethodSpecified = IsExtractProtocolNameFromFileChecked;
                operationsData.NewFile.LaunchNormeRexAnalysis.NameExtractionXPathMethod = NameExtractionXPathMethod;
                operationsData.NewFile.LaunchNormeRexAnalysis.NameExtractionXPath = NameExtractionXPath;

                // Same either/or rule as on creation: a specific protocol file or a folder to
                // search, never both.
                if (!IsSpecifiedProtocolChecked)
                {
                    operationsData.NewFile.LaunchNormeRexAnalysis.ProtocolFilePath = null;
                    operationsData.NewFile.LaunchNormeRexAnalysis.ProtocolsFolder = LaunchProtocolsFolder;
                }
                else
                {
                    operationsData.NewFile.LaunchNormeRexAnalysis.ProtocolFilePath = LaunchProtocolPath;
                    operationsData.NewFile.LaunchNormeRexAnalysis.ProtocolsFolder = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// The finalizer passes false to the inherited `Dispose`, the usual signal that it is
        /// running from finalization.
        /// </summary>
        ~LaunchAnalysisOperation()
        {
            Dispose(false);
        }

        #region ValidationHelpers

        /// <summary>
        /// Each helper returns true (valid) when the operation is unchecked or its rule does not
        /// apply, so errors show only for active settings.
        /// </summary>
        private bool IsProtocolPathSpecified()
            => !IsOperationChecked || !IsSpecifiedProtocolChecked || !string.IsNullOrEmpty(LaunchProtocolPath);

        /// <summary>
        /// Requires at least one character before a case-sensitive ".assay-protocol" ending.
        /// "x.assay-protocol" passes, while ".assay-protocol" alone and "x.Assay-Protocol" both
        /// fail.
        /// </summary>
        private bool HasProtocolExtension()
            => !IsOperationChecked || !IsSpecifiedProtocolChecked || System.Text.RegularExpressions.Regex.Match(LaunchProtocolPath, @"^(.)+\.assay-protocol$").Success;

        private bool ValidateProtocolPath()
            => !IsOperationChecked || !IsSpecifiedProtocolChecked || IsFullPathOrFileName();

        /// <summary>
        /// A protocols folder is needed only when the protocol name is generated automatically or
        /// extracted from the file.
        /// </summary>
        private bool IsProtocolsFolderSpecified()
            => !IsOperationChecked || (!IsAutonameProtocolChecked && !IsExtractProtocolNameFromFileChecked) || !string.IsNullOrEmpty(LaunchProtocolsFolder);

        /// <summary>
        /// Existence is checked on disk at validation time, so a folder removed later is not
        /// detected until validation runs again.
        /// </summary>
        private bool ProtocolsFolderExists()
            => !IsOperationChecked || (!IsAutonameProtocolChecked && !IsExtractProtocolNameFromFileChecked) || System.IO.Directory.Exists(LaunchProtocolsFolder);

        /// <summary>
        /// Credentials are required only when the application runs without a visible window, since
        /// no user can type them then.
        /// </summary>
        private bool IsUsernameSpecified()
            => !IsOperationChecked || IsShowWindow || !string.IsNullOrEmpty(AccountUsername);

        private bool IsPasswordSpecified()
            => !IsOperationChecked || IsShowWindow || !string.IsNullOrEmpty(AccountPassword);

        /// <summary>
        /// An XPath is required only when extraction from file is on and the XPath method is the
        /// selected one.
        /// </summary>
        private bool IsXPathSpecified()
            => !IsOperationChecked || !IsExtractProtocolNameFromFileChecked || !ExtractMethodXPathSelected || !string.IsNullOrEmpty(NameExtractionXPath);

        /// <summary>
        /// A plain file name must pass the shared path validator and contain neither the primary
        /// nor the alternate directory separator. On Windows these are '\' and '/', so
        /// "dir/a.assay-protocol" is rejected.
        /// </summary>
        private bool IsPlainFileName(string path)
            => NormeRex.Common.FilePathHelper.TryValidateFilePath(LaunchProtocolPath
               , true, true, out var unused)
               && !path.Contains(new string(System.IO.Path.DirectorySeparatorChar, 1))
               && !path.Contains(new string(System.IO.Path.AltDirectorySeparatorChar, 1));

        #endregion
    }
}
