/*
 * Holds the field state shared by the operations that launch an application with a protocol. Each
 * property raises PropertyChanged when it is assigned. The three ways to choose the protocol are
 * stored as two flags, auto name and read from file, and the given-file choice is computed as
 * neither flag being set, so all three can be bound as separate booleans. Showing the window
 * drives the interactive flags and enables the close-after-analysis option. Loading from and
 * saving to the poll are left to subclasses.
 */
using FolderPoll.Core;

namespace CastHelpers
{
    /// <summary>
    /// An operation that launches an application with a protocol (WorkOut, NormeRex Analysis): the protocol is a
    /// given file, or is named after the new file (auto name), or is read from the new file's content.
    /// </summary>
    internal abstract class AssayProtocolViewModel : ActionViewModelBase
    {
        private string fileFilter;
        private string defaultProtocolsFolder;
        private string applicationPath;
        private string launchProtocolPath;
        private string launchProtocolsFolder;
        private string accountUsername;
        private string accountPassword;
        private string additionalParameters;
        private bool interactive;
        private bool interactiveSpecified;
        private bool isAutonameProtocolChecked;
        private bool isExtractProtocolNameFromFileChecked;
        private bool isCloseAppAfterAnalysis;
        private bool isCloseAppAfterAnalysisEnabled;
        private bool isShowWindow;
        private bool isAdvancedPressed;
        private ProtocolNameExtractionMethod nameExtractionMethod;
        private string nameExtractionRegEx;
        private ExtractProtocolNameXPathMethod nameExtractionXPathMethod;
        private string nameExtractionXPath;

        protected AssayProtocolViewModel(PollEditViewModel pollViewModel)
            : base(pollViewModel)
        {
        }

        /// <summary>Gets or sets the filter of the protocol file dialog.</summary>
        public string FileFilter { get => this.fileFilter; set => this.SetProperty(ref this.fileFilter, value); }

        public string DefaultProtocolsFolder { get => this.defaultProtocolsFolder; set => this.SetProperty(ref this.defaultProtocolsFolder, value); }

        /// <summary>Gets or sets the application that is launched.</summary>
        public string ApplicationPath { get => this.applicationPath; set => this.SetProperty(ref this.applicationPath, value); }

        public string LaunchProtocolPath { get => this.launchProtocolPath; set => this.SetProperty(ref this.launchProtocolPath, value); }

        public string LaunchProtocolsFolder { get => this.launchProtocolsFolder; set => this.SetProperty(ref this.launchProtocolsFolder, value); }

        public string AccountUsername { get => this.accountUsername; set => this.SetProperty(ref this.accountUsername, value); }

        public string AccountPassword { get => this.accountPassword; set => this.SetProperty(ref this.accountPassword, value); }

        public string AdditionalParameters { get => this.additionalParameters; set => this.SetProperty(ref this.additionalParameters, value); }

        public bool Interactive { get => this.interactive; set => this.SetProperty(ref this.interactive, value); }

        public bool InteractiveSpecified { get => this.interactiveSpecified; set => this.SetProperty(ref this.interactiveSpecified, value); }

        public bool IsAutonameProtocolChecked
        {
            get => this.isAutonameProtocolChecked;
            set
            {
                this.SetProperty(ref this.isAutonameProtocolChecked, value);
                // IsSpecifiedProtocolChecked has no field of its own, so its change must be raised
                // whenever either flag it is computed from changes; without this, bindings to it
                // would not update.
                this.RaisePropertyChanged(nameof(this.IsSpecifiedProtocolChecked));
            }
        }

        public bool IsExtractProtocolNameFromFileChecked
        {
            get => this.isExtractProtocolNameFromFileChecked;
            set
            {
                this.SetProperty(ref this.isExtractProtocolNameFromFileChecked, value);
                this.RaisePropertyChanged(nameof(this.IsSpecifiedProtocolChecked));
            }
        }

        /// <summary>Gets or sets whether the protocol is the given file: neither auto named nor read from the file.</summary>
        public bool IsSpecifiedProtocolChecked
        {
            // If both flags are set at once, this still reads false. Nothing here clears one flag
            // when the other is set.
            get => !this.IsAutonameProtocolChecked && !this.IsExtractProtocolNameFromFileChecked;
            set
            {
                // Setting false does nothing, because leaving the given-file choice happens only
                // by setting one of the other two flags. Setting true clears both flags, and each
                // of those setters raises the change for this property.
                if (value)
                {
                    this.IsAutonameProtocolChecked = false;
                    this.IsExtractProtocolNameFromFileChecked = false;
                }
            }
        }

        public bool IsCloseAppAfterAnalysis { get => this.isCloseAppAfterAnalysis; set => this.SetProperty(ref this.isCloseAppAfterAnalysis, value); }

        public bool IsCloseAppAfterAnalysisEnabled { get => this.isCloseAppAfterAnalysisEnabled; set => this.SetProperty(ref this.isCloseAppAfterAnalysisEnabled, value); }

        /// <summary>Gets or sets whether the application shows its window: it then runs interactively, as the logged-on user.</summary>
        public bool IsShowWindow
        {
            get => this.isShowWindow;
            set
            {
                this.SetProperty(ref this.isShowWindow, value);
                // Interactive follows the window flag both ways, but InteractiveSpecified can only
                // be turned on here. For example, setting IsShowWindow to true and then to false
                // leaves Interactive false, InteractiveSpecified true and
                // IsCloseAppAfterAnalysisEnabled false.
                this.Interactive = value;
                this.InteractiveSpecified |= value;
                // The close-after-analysis option is enabled only while the window is shown. Its
                // checked value is not cleared when it is disabled.
                this.IsCloseAppAfterAnalysisEnabled = value;
            }
        }

        public bool IsAdvancedPressed { get => this.isAdvancedPressed; set => this.SetProperty(ref this.isAdvancedPressed, value); }

        public ProtocolNameExtractionMethod NameExtractionMethod { get => this.nameExtractionMethod; set => this.SetProperty(ref this.nameExtractionMethod, value); }

        public string NameExtractionRegEx { get => this.nameExtractionRegEx; set => this.SetProperty(ref this.nameExtractionRegEx, value); }

        public ExtractProtocolNameXPathMethod NameExtractionXPathMethod
        {
            get => this.nameExtractionXPathMethod;
            set
            {
                this.SetProperty(ref this.nameExtractionXPathMethod, value);
                // ExtractMethodXPathSelected is computed from this value, so its change is raised
                // here as well.
                this.RaisePropertyChanged(nameof(this.ExtractMethodXPathSelected));
            }
        }

        /// <summary>Gets whether the protocol name is read with the poll's own XPath.</summary>
        public bool ExtractMethodXPathSelected => this.NameExtractionXPathMethod == ExtractProtocolNameXPathMethod.MainFileName;

        public string NameExtractionXPath { get => this.nameExtractionXPath; set => this.SetProperty(ref this.nameExtractionXPath, value); }
    }
}
