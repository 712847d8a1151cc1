/*
 * A view model that edits one folder-poll definition and writes every accepted change straight
 * into the wrapped FolderPollPoll. Text properties keep the user's latest input in a per-property
 * cache. Rule validators keyed by the same property names read that cache, and the IDataErrorInfo
 * indexer, HasErrors and Error all draw on those validators. One child view model per available
 * operation is resolved from the Unity container and handed this instance. Changes to the folder
 * or the impersonation settings are pushed to those children through RefreshOperations. The
 * constructor's order matters: the operations must exist before validation is registered, and Set
 * only works for a property that already has a validator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using JetBrains.Annotations;
using Unity;
using Unity.Resolution;

using FolderPoll.Core;
using FolderPoll.Core.Impersonation;

using NormeRex.Common;
using NormeRex.Common.Desktop.Impersonation;
using NormeRex.Desktop.Licensing.Common;

namespace CastHelpers
{
    /// <summary>
    /// Each edited poll gets its own instance. Clone builds a second instance over a reflective
    /// deep copy of the poll and keeps the same Id and Status.
    /// </summary>
    internal class PollEditViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Maps a property name to the value last entered for it. Once a name is present, its
        /// getter returns this value and no longer re-reads the poll.
        /// </summary>
        private readonly Dictionary<string, object> cachedProperties;
        /// <summary>
        /// Maps an error-group heading to the properties whose messages GetErrors prints under that
        /// heading, in the listed order.
        /// </summary>
        private readonly Dictionary<string, string[]> relations;
        /// <summary>
        /// Maps a property name to its rule set. Set indexes this by name, so every property stored
        /// through Set needs an entry registered in InitializeValidation first.
        /// </summary>
        private readonly Dictionary<string, RuleValidator> validators = new Dictionary<string, RuleValidator>();

        private bool isDisplayName;
        private List<ActionViewModelBase> operationViewModels;

        private readonly ObservableCollection<string> folders = new ObservableCollection<string>();

        private Guid id;

        private FolderPollPoll poll;

        private OptionKind status;

        private string selectedFolder;

        private bool checkBoxIsEnable;

        private bool isSelected;

        private List<ImpersonationLogonType> impersonationLogonTypes;

        private List<FolderPollPollImpersonateOn> impersonateOnTypes;

        private bool isNormeRexDesktopInstalled;

        /// <summary>
        /// The container supplies licensing, impersonation, logging, dialogs and the per-operation
        /// view models. The poll passed in is edited in place, not copied.
        /// </summary>
        public PollEditViewModel(IUnityContainer container, FolderPollPoll poll)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            this.Container = container;
            this.Licensing = this.Container.Resolve<ILicensingManager>();
            this.ImpersonationProcessor = this.Container.Resolve<ImpersonationProcessorBase>();

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // The common folders go in first, so the poll's own folder is appended after them only
            // when it is not already among them.
            this.AddCommonFolders();

            // Poll must be assigned before SelectedFolder, because the SelectedFolder setter
            // writes the folder back into it.
            this.Poll = poll;

            // initialize the ID
            this.Id = Guid.NewGuid();

            // If the poll's folder is null or empty, SelectedFolder keeps its initial null and its
            // setter returns at once.
            this.AddFolder(poll.Folder);
            this.SelectedFolder = poll.Folder;
            this.cachedProperties = new Dictionary<string, object>();

            this.ImpersonationLogonTypes =
                new List<ImpersonationLogonType>
                    {
                        ImpersonationLogonType.Interactive,
                        ImpersonationLogonType.Batch,
                        ImpersonationLogonType.Service,
                        ImpersonationLogonType.NetworkCleartext,
                        ImpersonationLogonType.Network,
                        ImpersonationLogonType.NewCredentials
                    };

            this.ImpersonateOnTypes =
                new List<FolderPollPollImpersonateOn>
                    {
                        FolderPollPollImpersonateOn.Action,
                        FolderPollPollImpersonateOn.FolderPoll,
                        FolderPollPollImpersonateOn.Both
                    };

            // This must run before InitializeValidation, because the IsThereAnyAction rule and the
            // error text both enumerate OperationViewModels.
            this.InitializeOperations();

            stopwatch.Restart();
            this.InitializeValidation();

            // Only the properties listed here are printed by GetErrors under a heading.
            // IsThereAnyAction is reported separately under "Operations".
            this.relations = new Dictionary<string, string[]>
                {
                    {
                        "General", new[] { "Folder", "Delay", "FileFilter", "Name" }
                    }, {
                        "Impersonation", new[] { "Username", "Password", "Domain" }
                    }
                };

            this.AssaysMoreInformationCommand = new RelayCommand(this.OpenAssaysMoreInformation);
            this.OpenImpersonationSettingsCommand = new RelayCommand(this.OpenImpersonationSettings);

            stopwatch.Reset();
        }

        #region Properties
        public IUnityContainer Container { get; }

        private ILicensingManager Licensing { get; }

        private ImpersonationProcessorBase ImpersonationProcessor { get; }

        /// <summary>
        /// This is resolved from the container on every access rather than stored.
        /// </summary>
        private ILogWriter LogWriter { get { return this.Container.Resolve<ILogWriter>(); } }

        public bool IsDisplayName
        {
            get
            {
                return this.isDisplayName;
            }

            set
            {
                this.isDisplayName = value;
                this.RaisePropertyChanged(() => this.IsDisplayName);
            }
        }

        public IEnumerable<ActionViewModelBase> OperationViewModels { get { return this.operationViewModels; } }

        /// <summary>
        /// The constructor assigns a fresh Guid. Clone overwrites it with the source's value, so a
        /// copy keeps the identity of the poll it came from.
        /// </summary>
        public Guid Id
        {
            get
            {
                return this.id;
            }

            set
            {
                if (this.id == value)
                {
                    return;
                }

                this.id = value;
                this.RaisePropertyChanged("Id");
            }
        }

        public FolderPollPoll Poll
        {
            get
            {
                return this.poll;
            }

            private set
            {
                this.poll = value;
            }
        }

        /// <summary>
        /// Maps each of the four Status values to an icon path. Any other value gives null.
        /// </summary>
        [UsedImplicitly]
        public string PollStatusIcon
        {
            get
            {
                switch (this.Status)
                {
                    case OptionKind.First:
                        return "Assets/Icons/PollStatusIcons/green32.png";
                    case OptionKind.Second:
                        return "Assets/Icons/PollStatusIcons/red32.png";
                    case OptionKind.Third:
                        return "Assets/Icons/PollStatusIcons/yellow32.png";
                    case OptionKind.Fourth:
                        return "Assets/Icons/PollStatusIcons/grey32.png";
                }

                return null;
            }
        }

        public OptionKind Status
        {
            get
            {
                return this.status;
            }
            set
            {
                this.status = value;
                this.RaisePropertyChanged(() => this.Status);
                // The icon is computed from Status, so it has to be re-announced whenever Status
                // changes.
                this.RaisePropertyChanged(() => this.PollStatusIcon);
            }
        }

        public IEnumerable<String> Folders { get { return this.folders; } }

        public String SelectedFolder
        {
            get
            {
                return this.selectedFolder;
            }

            // Updates the poll's folder. It also decides whether subfolder polling is offered: a
            // path starting with a backslash, such as "\\srv\drop", disables the option and clears
            // CheckSubFolders, while "C:\Data" enables it.
            private set
            {
                if (this.selectedFolder == value)
                {
                    return;
                }

                this.selectedFolder = value;
                this.RaisePropertyChanged("SelectedFolder");
                this.Poll.Folder = value;
                if (!this.Poll.Folder.StartsWith("\\"))
                {
                    this.CheckBoxIsEnable = true;
                }
                else
                {
                    this.CheckBoxIsEnable = false;
                    this.CheckSubFolders = false;
                }
            
                // CheckBoxIsEnable's own setter raises no notification, so it is raised here after
                // either branch.
                this.RaisePropertyChanged("CheckBoxIsEnable");
            }
        }

        public bool CheckBoxIsEnable 
        { 
            get
            {
                return this.checkBoxIsEnable;
            }
            private set
            {
                this.checkBoxIsEnable = value;
            }
        }

        public bool CheckSubFolders
        {
            get
            {
                return this.Poll.IncludeSubdirectories;
            }

            // The Specified flag follows the value. Checking sets both to true, and unchecking
            // sets both to false.
            set
            {
                this.Poll.IncludeSubdirectories = value;
                this.Poll.IncludeSubdirectoriesSpecified = value;
                this.RaisePropertyChanged("CheckSubFolders");
            }
        }

        /// <summary>
        /// Gives -1 when the selected folder is not in the list, which happens after Folder is set
        /// to text that was never passed to AddFolder. The setter ignores any index outside the
        /// list, -1 included.
        /// </summary>
        public int SelectedFolderIndex
        {
            get
            {
                return this.folders.IndexOf(this.SelectedFolder);
            }

            set
            {
                if (value > -1 && value < this.folders.Count)
                {
                    this.SelectedFolder = this.folders[value];
                }
            }
        }

        /// <summary>
        /// On the first read it seeds the cache from the poll and also registers and selects that
        /// folder. Later reads return only the cache.
        /// </summary>
        public string Folder
        {
            get
            {
                if (this.Get(() => this.Folder) == null)
                {
                    this.Set(() => this.Folder, this.Poll.Folder);
                    this.AddFolder(this.Poll.Folder);
                    this.SelectedFolder = this.Poll.Folder;
                }

                // The cached text keeps any surrounding whitespace; only the returned value is
                // trimmed. For example, " C:\In " is returned as "C:\In".
                return this.Get(() => this.Folder).Trim();
            }

            // Writes the cache, the poll and the selection. It does not add the value to Folders,
            // so SelectedFolderIndex can become -1.
            set
            {
                this.Set(() => this.Folder, value);
                this.Poll.Folder = value;
                this.SelectedFolder = value;
                this.RaisePropertyChanged(() => this.Folder);
                this.RefreshOperations();
            }
        }

        /// <summary>
        /// Name, FileFilter, Username, Password and Domain share one pattern. The first read copies
        /// the poll's value into the cache, and each setter writes both the cache and the poll. A
        /// first read of Name with Poll.Name "Daily" caches null, then stores "Daily" and returns
        /// it. A null poll value is re-read on every access until something non-null is cached.
        /// </summary>
        public string Name
        {
            get
            {
                return this.GetOrInitialize(() => this.Name, this.Poll.Name);
            }

            set
            {
                this.Set(() => this.Name, value);
                this.Poll.Name = value;
                this.RaisePropertyChanged(() => this.Name);
            }
        }

        public string FileFilter
        {
            get
            {
                return this.GetOrInitialize(() => this.FileFilter, this.Poll.NewFile.Filter);
            }

            set
            {
                this.Set(() => this.FileFilter, value);
                this.Poll.NewFile.Filter = value;
                this.RaisePropertyChanged(() => this.FileFilter);
            }
        }

        /// <summary>
        /// The poll's integer delay is shown as text formatted with the invariant culture. The
        /// cache keeps the raw input so that invalid text can be displayed and validated.
        /// </summary>
        public string Delay
        {
            get
            {
                return this.GetOrInitialize(() => this.Delay, this.Poll.NewFile.Delay.ToString(CultureInfo.InvariantCulture));
            }
            
            set
            {
                // Text that is not an integer is kept only in the cache, and the poll keeps its
                // last parsed delay. For example, "abc" leaves Poll.NewFile.Delay unchanged, while
                // "30" sets it to 30 and marks it specified.
                if (!int.TryParse(value, out int number))
                {
                    this.Set(() => this.Delay, value);
                    this.RaisePropertyChanged(() => this.Delay);
                }
                else
                {
                    this.Poll.NewFile.DelaySpecified = true;
                    this.Poll.NewFile.Delay = int.Parse(value);
                    this.Set(() => this.Delay, value);
                    this.RaisePropertyChanged(() => this.Delay);
                }
            }
            
        }

        /// <summary>
        /// Recomputed from the operations' check boxes on every read and written through Set.
        /// Reading it therefore also marks its validator dirty.
        /// </summary>
        public bool IsThereAnyAction
        {
            get
            {
                this.Set(
                    () => this.IsThereAnyAction,
                    this.OperationViewModels.Any(vm => vm.IsOperationChecked));

                return this.Get(() => this.IsThereAnyAction, false);
            }
        } 

        public string Username
        {
            get
            {
                return this.GetOrInitialize(() => this.Username, this.Poll.Username);
            }

            set
            {
                this.Set(() => this.Username, value);
                this.Poll.Username = value;
                this.RaisePropertyChanged(() => this.Username);
                this.RefreshOperations();
            }
        }

        public string Password
        {
            get
            {
                return this.GetOrInitialize(() => this.Password, this.Poll.Password);
            }

            set
            {
                this.Set(() => this.Password, value);
                this.Poll.Password = value;
                this.RaisePropertyChanged(() => this.Password);
                this.RefreshOperations();
            }
        }

        public string Domain
        {
            get
            {
                return this.GetOrInitialize(() => this.Domain, this.Poll.Domain);
            }

            set
            {
                this.Set(() => this.Domain, value);
                this.Poll.Domain = value;
                this.RaisePropertyChanged(() => this.Domain);
                this.RefreshOperations();
            }
        }

        /// <summary>
        /// Impersonation controls appear only when the licence is bundled or reports features.
        /// </summary>
        public bool IsImpersonationControlsVisible => this.Licensing.IsBundledLicense || this.Licensing.HasFeatures;

        public bool ShouldUseImpersonation
        {
            get
            {
                return this.Poll.Impersonation;
            }

            // Credentials are validated only while impersonation is on. Re-announcing Username,
            // Password and Domain makes the view query the indexer again for those names.
            set
            {
                this.Poll.Impersonation = value;
                this.RaisePropertyChanged(() => this.ShouldUseImpersonation);
                // These three notifications carry no value change. They exist only to trigger
                // re-validation.
                this.RaisePropertyChanged(() => this.Username);
                this.RaisePropertyChanged(() => this.Password);
                this.RaisePropertyChanged(() => this.Domain);
                this.RefreshOperations();
            }
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                isSelected = value;
                this.RaisePropertyChanged(() => this.IsSelected);
            }
        }

        public string OperationsWithDetails => this.GetOperationsWithDetailsText();

        /// <summary>
        /// Describes the actions actually present on the poll's NewFile element, not the check-box
        /// state of the operation view models. Parts appear in a fixed order joined by ", ". For
        /// example, a copy to D:\Out plus a launch of C:\Tools\conv.exe gives "Copy (D:\Out),
        /// Launch (conv)".
        /// </summary>
        private string GetOperationsWithDetailsText()
        {
            var operationsWithDetails = new List<string>();
            if (this.Poll.NewFile.Print != null)
            {
                operationsWithDetails.Add("Print");
            }

            if (this.Poll.NewFile.Copy != null)
            {
                operationsWithDetails.Add($"Copy ({this.Poll.NewFile.Copy.TargetFolder})");
            }

            if (this.Poll.NewFile.Move != null)
            {
                operationsWithDetails.Add($"Move ({this.Poll.NewFile.Move.TargetFolder})");
            }

            if (this.Poll.NewFile.Launch != null)
            {
                operationsWithDetails.Add($"Launch ({Path.GetFileNameWithoutExtension(this.Poll.NewFile.Launch.Application)})");
            }

            if (this.Poll.NewFile.LaunchWorkOutProtocol != null)
            {
                // The automatic mode counts only when its Specified flag and its value are both
                // true. It takes precedence over name extraction.
                if (this.Poll.NewFile.LaunchWorkOutProtocol.AutoProtocolFilenameSpecified
                    && this.Poll.NewFile.LaunchWorkOutProtocol.AutoProtocolFilename)
                {
                    operationsWithDetails.Add("Launch WorkOut Protocol (Auto)");
                }
                else if (this.Poll.NewFile.LaunchWorkOutProtocol.ExtractProtocolNameSpecified
                         && this.Poll.NewFile.LaunchWorkOutProtocol.ExtractProtocolName)
                {
                    // Only the two extraction methods handled here add text. Any other method
                    // value adds nothing for this action.
                    switch (this.Poll.NewFile.LaunchWorkOutProtocol.NameExtractionXPathMethod)
                    {
                        case ExtractProtocolNameXPathMethod.Kaleido:
                            operationsWithDetails.Add(
                                $"Launch WorkOut Protocol from folder {this.Poll.NewFile.LaunchWorkOutProtocol.ProtocolsFolder} " +
                                "(Protocol name extracted from Kaleido file.)");
                            break;
                        case ExtractProtocolNameXPathMethod.MainFileName:
                            operationsWithDetails.Add($"Launch WorkOut Protocol from folder {this.Poll.NewFile.LaunchWorkOutProtocol.ProtocolsFolder} " +
                                                      $"(Protocol name extracted using XPath ({this.Poll.NewFile.LaunchWorkOutProtocol.NameExtractionXPath}))");
                            break;
                    }
                }
                else
                {
                    // With neither flag set, the protocol's file name without folder or extension
                    // is shown.
                    operationsWithDetails.Add(
                        $"Launch WorkOut Protocol ({Path.GetFileNameWithoutExtension(this.Poll.NewFile.LaunchWorkOutProtocol.ProtocolFilePath)})");
                }
            }

            // Built with the same three-way choice as the protocol launch above.
            if (this.Poll.NewFile.LaunchNormeRexAnalysis != null)
            {
                if (this.Poll.NewFile.LaunchNormeRexAnalysis.AutoProtocolFilenameSpecified
                    && this.Poll.NewFile.LaunchNormeRexAnalysis.AutoProtocolFilename)
                {
                    operationsWithDetails.Add("Launch NormeRex Analysis (Auto)");
                }
                else if (this.Poll.NewFile.LaunchNormeRexAnalysis.ExtractProtocolNameSpecified
                         && this.Poll.NewFile.LaunchNormeRexAnalysis.ExtractProtocolName)
                {
                    switch (this.Poll.NewFile.LaunchNormeRexAnalysis.NameExtractionXPathMethod)
                    {
                        case ExtractProtocolNameXPathMethod.Kaleido:
                            operationsWithDetails.Add(
                                $"Launch NormeRex Analysis from folder {this.Poll.NewFile.LaunchNormeRexAnalysis.ProtocolsFolder} " +
                                "(Protocol name extracted from Kaleido file.)");
                            break;
                        case ExtractProtocolNameXPathMethod.MainFileName:
                            operationsWithDetails.Add($"Launch NormeRex Analysis from folder {this.Poll.NewFile.LaunchNormeRexAnalysis.ProtocolsFolder} " +
                                                      $"(Protocol name extracted using XPath ({this.Poll.NewFile.LaunchNormeRexAnalysis.NameExtractionXPath}))");
                            break;
                    }
                }
                else
                {
                    operationsWithDetails.Add(
                        $"Launch NormeRex Analysis ({Path.GetFileNameWithoutExtension(this.Poll.NewFile.LaunchNormeRexAnalysis.ProtocolFilePath)})");
                }
            }

            return string.Join(", ", operationsWithDetails);
        }

        public string Operations => this.GetOperationsText();

        /// <summary>
        /// Unlike OperationsWithDetails, this lists the headers of the operation view models whose
        /// check box is ticked.
        /// </summary>
        private string GetOperationsText()
        {
            var operations = this.operationViewModels
                .Where(c => c.IsOperationChecked)
                .Select(vm => vm.Header)
                .ToList();
            return string.Join(", ", operations);
        }

        public ImpersonationLogonType ImpersonationLogonType
        {
            get
            {
                return this.Poll.ImpersonationLogonType;
            }

            set
            {
                this.Poll.ImpersonationLogonType = value;
                this.RaisePropertyChanged(() => this.ImpersonationLogonType);
                this.RefreshOperations();
            }
        }

        public List<ImpersonationLogonType> ImpersonationLogonTypes
        {
            get
            {
                return this.impersonationLogonTypes;
            }

            set
            {
                this.impersonationLogonTypes = value;
            }
        }

        public FolderPollPollImpersonateOn ImpersonateOnType
        {
            get
            {
                return this.Poll.ImpersonateOn;
            }

            set
            {
                // Marks the choice as specified so the chosen value is kept even when it equals
                // the enum's default.
                this.Poll.ImpersonateOnSpecified = true;
                this.Poll.ImpersonateOn = value;
                this.RaisePropertyChanged(() => this.ImpersonateOnType);
                this.RefreshOperations();
            }
        }

        public List<FolderPollPollImpersonateOn> ImpersonateOnTypes
        {
            get
            {
                return this.impersonateOnTypes;
            }

            set
            {
                this.impersonateOnTypes = value;
            }
        }

        /// <summary>
        /// Re-runs every property validator first, so the result reflects current values rather
        /// than the last indexer query. It then also counts errors reported by any operation view
        /// model.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                var propertyValidators = this.validators.Values.ToList();
                // GetErrors reads HasError without validating, so its text is current only after
                // something like this has run the rules.
                propertyValidators.ForEach(x => x.Validate());
                if (propertyValidators.Any(x => x.HasError))
                {
                    return true;
                }

                return this.OperationViewModels.Any(c => c.HasErrors);
            }
        }

        public string Error => this.GetErrors();

        /// <summary>
        /// WPF's IDataErrorInfo binding calls this with a bound property name. The named validator
        /// is re-run on each query.
        /// </summary>
        [CanBeNull]
        public string this[string columnName]
        {
            get
            {
                if (this.validators.ContainsKey(columnName))
                {
                    this.validators[columnName].Validate();
                    return this.validators[columnName].Error;
                }

                // Names without a registered validator return null, which the binding treats as no
                // error.
                return null;
            }
        }

        public bool IsNormeRexDesktopInstalled
        {
            get
            {
                return this.isNormeRexDesktopInstalled;
            }

            private set
            {
                this.isNormeRexDesktopInstalled = value;
                this.RaisePropertyChanged(() => this.IsNormeRexDesktopInstalled);
            }
        }

        public RelayCommand AssaysMoreInformationCommand { get; }

        public RelayCommand OpenImpersonationSettingsCommand { get; }

        #endregion Properties

        #region Methods

        private void AddCommonFolders()
        {
            this.folders.AddRange(this.EnumerateCommonFolders());
        }

        /// <summary>
        /// Yields three data-transfer folders, chosen by the first installed-version check that
        /// succeeds, newest layout first. If none succeeds it yields nothing, and only the poll's
        /// own folder is offered.
        /// </summary>
        private IEnumerable<string> EnumerateCommonFolders()
        {
            if (KaleidoUtility.IsKaleido41Installed())
            {
                yield return @"C:\ProgramData\Revvity\Kaleido\Data Transfer\Assay development";
                yield return @"C:\ProgramData\Revvity\Kaleido\Data Transfer\Screening";
                yield return @"C:\ProgramData\Revvity\Kaleido\Data Transfer";
            }
            else if (KaleidoUtility.IsKaleido40Installed() || KaleidoUtility.IsKaleido30Installed())
            {
                yield return @"C:\ProgramData\PerkinElmer\Kaleido\Data Transfer\Assay development";
                yield return @"C:\ProgramData\PerkinElmer\Kaleido\Data Transfer\Screening";
                yield return @"C:\ProgramData\PerkinElmer\Kaleido\Data Transfer";
            }
            else if (KaleidoUtility.IsKaleido20Installed())
            {
                yield return @"C:\ProgramData\PerkinElmer\Kaleido\Workout\Assay Development";
                yield return @"C:\ProgramData\PerkinElmer\Kaleido\Workout\Screening";
                yield return @"C:\ProgramData\PerkinElmer\Kaleido\Workout";
            }
        }

        /// <summary>
        /// Shows the impersonation dialog for the folder that the impersonation applies to. When
        /// the dialog is accepted, it writes the folder path and credentials back through the
        /// public setters.
        /// </summary>
        private void OpenImpersonationSettings()
        {
            var impersonationSettingsDialog = this.Container.Resolve<FolderImpersonationDialog>();

            // An action's folder is used only when impersonation is on and its scope is Action.
            // Then the first checked FolderActionViewModel is taken, and for the Both scope this
            // leaves action null.
            var action = this.ShouldUseImpersonation && this.ImpersonateOnType == FolderPollPollImpersonateOn.Action
                ? this.OperationViewModels.Where(wm => wm.IsOperationChecked).OfType<FolderActionViewModel>()
                    .FirstOrDefault()
                : null;

            // When no qualifying action exists, the poll's selected folder is edited instead.
            var folderPath = action != null ? action.TargetFolder : this.SelectedFolder;

            impersonationSettingsDialog.FolderPath = folderPath;
            impersonationSettingsDialog.ImpersonationSettings = new ImpersonationSettings(
                this.ShouldUseImpersonation,
                this.Username,
                this.Password,
                this.Domain,
                this.ImpersonationLogonType.ToLogonType());
            var folderAccessValidator = this.Container.Resolve<ApplicationService>();
            impersonationSettingsDialog.ValidateFolderAccessDelegate = folderAccessValidator.Validate;
            // ShowDialog returns a nullable bool, so both false and null count as cancelled and
            // change nothing.
            var result = impersonationSettingsDialog.ShowDialog(this.Container.Resolve<PollConfigurationWindow>());
            if (result != true)
            {
                return;
            }

            // With scope Both, action is null here (see above), so only the poll folder is
            // updated.
            if (this.ImpersonateOnType == FolderPollPollImpersonateOn.Action
                || this.ImpersonateOnType == FolderPollPollImpersonateOn.Both)
            {
                if (action != null)
                {
                    action.TargetFolder = impersonationSettingsDialog.FolderPath;
                }
            }

            if (this.ImpersonateOnType == FolderPollPollImpersonateOn.FolderPoll
                || this.ImpersonateOnType == FolderPollPollImpersonateOn.Both)
            {
                this.Folder = impersonationSettingsDialog.FolderPath;
            }

            // Each setter refreshes the operations and marks its validator dirty.
            this.Username = impersonationSettingsDialog.ImpersonationSettings.UserName;
            this.Password = impersonationSettingsDialog.ImpersonationSettings.Password;
            this.Domain = impersonationSettingsDialog.ImpersonationSettings.Domain;
            this.ImpersonationLogonType = impersonationSettingsDialog.ImpersonationSettings.LogonType.ToImpersonationLogonType();
        }

        private void OpenAssaysMoreInformation()
        {
            try
            {
                // opens the browser window to the product information page
                Process.Start("https://www.vendor.example/introducing-desktop.html");
            }
            catch (Exception ex)
            {
                // A failure to open the page is logged and not passed back to the command.
                NormeRex.Common.Logger.Write.Error(ex);
            }
        }

        /// <summary>
        /// The four basic operations are always offered. Two launch operations are added only when
        /// their application is detected.
        /// </summary>
        private void InitializeOperations()
        {
            this.operationViewModels = new List<ActionViewModelBase>();
            var enumerableOperations = new List<FolderPollAction>
            {
                FolderPollAction.Print,
                FolderPollAction.Copy,
                FolderPollAction.Move,
                FolderPollAction.Launch
            };

            if (WorkOutVariables.IsInstalled)
            {
                enumerableOperations.Add(FolderPollAction.LaunchWorkOutProtocol);
            }

            // An empty or null installation folder counts as not installed. The property also
            // drives the view's notification.
            this.IsNormeRexDesktopInstalled = !string.IsNullOrEmpty(NormeRexDesktopVariables.InstallationFolder);
            if (this.IsNormeRexDesktopInstalled)
            {
                enumerableOperations.Add(FolderPollAction.LaunchNormeRexAnalysis);
            }

            foreach (var enumerableOperation in enumerableOperations)
            {
                // The container resolves each operation by a registration name equal to the enum
                // member's name. The constructor parameter of type PollEditViewModel is overridden
                // with this instance.
                this.operationViewModels.Add(
                    this.Container.Resolve<ActionViewModelBase>(
                        enumerableOperation.ToString(),
                        new ParameterOverride(typeof(PollEditViewModel), this)));
            }

            // It Array.ForEach is not used as it would require an "in-loop" variable.
            foreach (var viewModel in this.operationViewModels)
            {
                // Each operation loads its fields from the poll before subscribing. This order
                // means the initial load does not raise IsThereAnyAction notifications through
                // this handler.
                viewModel.PopulateFieldsFromPoll(this.Poll);
                viewModel.IsOperationCheckedChanged += ViewModelIsOperationCheckedChanged;
            }
        }

        /// <summary>
        /// Delegates to the impersonation processor, passing in this poll.
        /// </summary>
        internal ImpersonationSettings GetImpersonationSettings(FolderPollAction folderPollAction, bool onlyValidatePath)
        {
            return this.ImpersonationProcessor.GetImpersonationSettings(this.Poll, folderPollAction, onlyValidatePath);
        }

        private bool FolderExists(string folder)
        {
            // Paths of two characters or fewer, such as "C:", are rejected before the disk is
            // checked. "C:\" has three characters and is checked.
            return folder.Length > 2 && Directory.Exists(folder);
        }

        /// <summary>
        /// Each property gets one entry, because Dictionary.Add throws on a second registration
        /// under the same name. Messages are plain text that GetErrors groups and indents.
        /// </summary>
        private void InitializeValidation()
        {
            // The existence check goes through the impersonation processor together with this poll
            // and the folder text. That call's result decides the rule.
            this.IsValid(() => this.Folder,
                new List<KeyValuePair<Func<bool>, string>>
                {
                    new KeyValuePair<Func<bool>, string>(
                        () => !string.IsNullOrEmpty(this.Folder), "* Please provide a path to a poll folder."),
                    new KeyValuePair<Func<bool>, string>(
                        () => this.ImpersonationProcessor.ImpersonateFunction(this.FolderExists, this.Folder, this.Poll, null),
                        "* This folder does not exist. Please provide a valid folder for polling.")
                });

             // An empty name passes. Otherwise the name must not contain ? \ < > : " | / * or a
             // line break or tab, so "Scan/1" fails.
             this.IsValid(() => this.Name,
                new List<KeyValuePair<Func<bool>, string>>{
                       new KeyValuePair<Func<bool>, string>(
                            () =>!string.IsNullOrEmpty(this.Name) ? Regex.IsMatch(this.Name, @"^[^\?\\<>:""|/*\n\r\t]+$") : true,
                            "* Please provide a valid poll name")});

                        
            // The 12-character cap keeps any digit string within long's range before it is parsed.
            // For example, "99999999999" is 11 characters, parses, is not negative, but exceeds
            // 2147483647, so it fails only the third rule.
            this.IsValid(() => this.Delay,
                new List<KeyValuePair<Func<bool>, string>>
        {
            new KeyValuePair<Func<bool>, string>(
                () => this.Delay.Length <= 12,
                "* The specified value is too long."),
            new KeyValuePair<Func<bool>, string>(
                () => long.TryParse(this.Delay, out long number) ? long.Parse(this.Delay) >= 0 : false,
                "* The delay value must be a non-negative integer."),
            new KeyValuePair<Func<bool>, string>(
                () => long.Parse(this.Delay) <= 2147483647,
                "* The specified value exceeds the maximum (2147483647).")
        });

            // The filter must start with at least one character other than ( ) \ | / : < > . " and
            // line breaks. After that it may contain only dots, asterisks, word characters, spaces
            // and question marks. So "*.csv" passes and ".csv" fails.
            this.IsValid(() => this.FileFilter,
                new List<KeyValuePair<Func<bool>, string>>
        {
            new KeyValuePair<Func<bool>, string>(
                () => !string.IsNullOrEmpty(this.FileFilter), "* Please provide a file filter."),
            new KeyValuePair<Func<bool>, string>(
                () => Regex.Match(this.FileFilter,
                        @"^([^()\\|\/|\||\:|\<|\>|\.\""\n\r])+((\.|\*|\w| |\?)+)*$").Success,
                "* Please provide a valid file filter.")
        });

            // This is the only rule that depends on the operation view models rather than on a
            // cached text value.
            this.IsValid(() => this.IsThereAnyAction,
                new List<KeyValuePair<Func<bool>, string>>
        {
            new KeyValuePair<Func<bool>, string>(
                () => this.OperationViewModels.Any(vm => vm.IsOperationChecked),
                "* Select at least one operation to perform.")
        });

            // Username, Password and Domain are required only while ShouldUseImpersonation is
            // true.
            this.IsValid(()=> this.Username, new List<KeyValuePair<Func<bool>, string>>
                {
                    new KeyValuePair<Func<bool>, string>(
                        () => this.ShouldUseImpersonation ? !String.IsNullOrEmpty(this.Username) : true, "* Please specify username.")
                });

            this.IsValid(() => this.Password, new List<KeyValuePair<Func<bool>, string>>
                {
                    new KeyValuePair<Func<bool>, string>(
                        () => this.ShouldUseImpersonation ? !String.IsNullOrEmpty(this.Password) : true, "* Please specify password.")
                });

            this.IsValid(() => this.Domain, new List<KeyValuePair<Func<bool>, string>>
                {
                    new KeyValuePair<Func<bool>, string>(
                        () => this.ShouldUseImpersonation ? !String.IsNullOrEmpty(this.Domain) : true, "* Please specify domain.")
                });
        }

        /// <summary>
        /// Builds the summary text from the validators' current HasError state. Errors are grouped
        /// under the relations headings in dictionary order, and operation errors follow under
        /// "Operations".
        /// </summary>
        private string GetErrors()
        {
            string errorMessages = String.Empty;
            // Each message is mapped back to its property by finding the first validator whose
            // Error equals it. This needs each message text to belong to one property, which holds
            // for the messages registered in InitializeValidation.
            var errorDictionary = this.validators
                .Where(x => x.Value.HasError)
                .Select(x => x.Value.Error)
                .ToDictionary(error => this.validators.Keys.First(c => this.validators[c].Error == error));
            // A heading appears only if at least one of its properties has an error. For example,
            // an empty Folder plus a missing Username with impersonation on gives "General:\n  *
            // Please provide a path to a poll folder.\nImpersonation:\n  * Please specify
            // username.\n".
            foreach (string key in this.relations.Keys.Where(c => errorDictionary.Keys.Intersect(this.relations[c]).Any()))
            {
                errorMessages += key + ":\n";
                string[] relatedProperties = this.relations[key];
                errorMessages = errorMessages
                    + relatedProperties
                        .Where(c => errorDictionary.Keys.Contains(c))
                        .Aggregate(string.Empty, (current, property) => current + ("  " + errorDictionary[property] + "\n"));
            }

            // Operation errors are appended as each operation formats them. The missing-operation
            // message is added only when no operation has errors of its own.
            if (this.OperationViewModels.Any(c => c.HasErrors))
            {
                errorMessages = errorMessages + "Operations:\n";
                errorMessages = this.OperationViewModels.Where(c => c.HasErrors).Aggregate(
                    errorMessages, 
                    (current, operation) => current + operation.Error);
            }
            else if (!this.IsThereAnyAction)
            {
                errorMessages = errorMessages + "Operations:\n";
                errorMessages = errorMessages + "  " + errorDictionary["IsThereAnyAction"];
            }

            return errorMessages;
        }

        /// <summary>
        /// Null or empty paths are ignored. Duplicates are detected ignoring case, so "c:\data" is
        /// not added after "C:\Data".
        /// </summary>
        public void AddFolder(String folder)
        {
            if (!string.IsNullOrEmpty(folder))
            {
                if (!this.folders.Contains(folder, StringComparer.OrdinalIgnoreCase))
                {
                    this.folders.Add(folder);
                }
            }
        }

        /// <summary>
        /// Reads the cache by property name. An absent name is cached with the default before it is
        /// returned, so later calls find an entry.
        /// </summary>
        private TReturnValue Get<TReturnValue>([NotNull] System.Linq.Expressions.Expression<Func<TReturnValue>> propertyExpression, TReturnValue defaultValue = default(TReturnValue))
        {
            var key = GetPropertyName(propertyExpression);
            if (this.cachedProperties.ContainsKey(key))
            {
                return (TReturnValue)this.cachedProperties[key];
            }
            this.cachedProperties.Add(key, defaultValue);

            return defaultValue;
        }

        /// <summary>
        /// Replaces a cached null with the supplied value. A non-null cached value always wins over
        /// the poll's current value.
        /// </summary>
        private TReturnValue GetOrInitialize<TReturnValue>([NotNull] System.Linq.Expressions.Expression<Func<TReturnValue>> propertyExpression, TReturnValue initialValue)
        {
            if (this.Get(propertyExpression) == null)
            {
                this.Set(propertyExpression, initialValue);
            }

            return this.Get(propertyExpression);
        }

        private void IsValid<TProperty>([NotNull] System.Linq.Expressions.Expression<Func<TProperty>> propertyExpression, IList<KeyValuePair<Func<bool>, string>> validations)
        {
            // The validator is keyed by the same name the property expression yields, which is the
            // name that Set, the indexer and the relations use.
            this.validators.Add(GetPropertyName(propertyExpression), new RuleValidator(validations));
        }

        /// <summary>
        /// Marks the property's validator dirty even when the value does not change. It stores the
        /// value only when it differs, or when forced. It raises no notifications itself, so the
        /// callers raise them.
        /// </summary>
        private void Set<TProperty>([NotNull] System.Linq.Expressions.Expression<Func<TProperty>> propertyExpression, TProperty newValue, bool forceRaisePropertyEvents = false)
        {
            this.validators[GetPropertyName(propertyExpression)].SetDirty(true);

            var oldValue = this.Get(propertyExpression);

            var key = GetPropertyName(propertyExpression);
            if (!object.Equals(newValue, oldValue) || forceRaisePropertyEvents)
            {
                this.cachedProperties[key] = newValue;
            }
        }

        /// <summary>
        /// Lets each operation view model set its check box from the poll's current state.
        /// </summary>
        public void  ApplyPollToOperations()
        {
            foreach (var item in OperationViewModels)
            {
                item.SetOperationCheckBox(this.Poll);
            }
        }

        /// <summary>
        /// Builds a new view model over a reflective copy of the poll, so edits to the copy do not
        /// reach this poll. The copy starts with an empty cache and newly resolved operations.
        /// </summary>
        public PollEditViewModel Clone()
        {
            var cloned = (FolderPollPoll)Clone((object)this.Poll);
            // The constructor assigns a new Id, so the object initializer must restore the
            // source's Id and Status afterwards.
            return new PollEditViewModel(this.Container, cloned)
                {
                    Id = this.Id,
                    Status = this.Status
                };
        }

        #endregion Methods

        /// <summary>
        /// Copies recursively through public properties. Every type it creates needs a public
        /// parameterless constructor and writable public properties.
        /// </summary>
        private static object Clone(object objectToBeCloned)
        {
            if (objectToBeCloned == null)
            {
                return null;
            }

            // Primitives, strings and enums are returned as they are, since sharing them between
            // the original and the copy is harmless.
            if (objectToBeCloned.GetType().IsPrimitive || objectToBeCloned is string || objectToBeCloned.GetType().IsEnum)
            {
                return objectToBeCloned;
            }

            var myProperties = objectToBeCloned.GetType().GetProperties();
            var clone = Activator.CreateInstance(objectToBeCloned.GetType());

            foreach (var property in myProperties)
            {
                // Each property value is cloned recursively before it is assigned, so nested
                // objects such as NewFile and its actions get their own instances.
                objectToBeCloned.GetType().GetProperty(property.Name).SetValue(clone, Clone(objectToBeCloned.GetType().GetProperty(property.Name).GetValue(objectToBeCloned, null)), null);    
            }

            return clone;
        }

        /// <summary>
        /// Called after the folder, credentials, logon type or impersonation scope change. Each
        /// operation is asked to refresh its bindings.
        /// </summary>
        public void RefreshOperations()
        {
            foreach (var operationViewModel in this.OperationViewModels)
            {
                operationViewModel.RefreshBindings();
            }
        }

        /// <summary>
        /// Raising IsThereAnyAction makes the view re-read it and re-query its validator whenever
        /// any operation's check box changes.
        /// </summary>
        void ViewModelIsOperationCheckedChanged(object sender, EventArgs e)
        {
            this.RaisePropertyChanged(() => this.IsThereAnyAction);
        }
    }
}
