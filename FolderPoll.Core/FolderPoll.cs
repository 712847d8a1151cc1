namespace FolderPoll.Core
{
    #region

    using System;
    using System.Xml.Serialization;

    #endregion Using

    /// <remarks />
    [Serializable]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FolderPoll
    {
        #region Private Fields

        private FolderPollPoll[] pollField;

        private FolderPollSetting[] securityField;

        private bool logField;

        private bool logFieldSpecified;

        private string logFilePathField;

        #endregion Private Fields

        public FolderPoll()
        {
        }

        #region Public Properties

        /// <remarks />
        [XmlElement("Poll")]
        public FolderPollPoll[] Poll
        {
            get { return this.pollField; }
            set { this.pollField = value; }
        }

        /// <remarks />
        [XmlArrayItem("Setting", IsNullable = false)]
        public FolderPollSetting[] Security
        {
            get { return this.securityField; }
            set { this.securityField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public bool Log
        {
            get { return this.logField; }
            set { this.logField = value; }
        }

        /// <remarks />
        [XmlIgnore]
        public bool LogSpecified
        {
            get { return this.logFieldSpecified; }
            set { this.logFieldSpecified = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string LogFilePath
        {
            get { return this.logFilePathField; }
            set { this.logFilePathField = value; }
        }

        #endregion Public Properties
    }

    /// <remarks />
    [Serializable]
    [XmlType(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FolderPollPoll
    {
        #region Private Fields

        private FolderPollPollNewFile newFileField;

        private bool isEnableField;

        private string folderField;

        private bool intervalPollingField;

        private bool intervalPollingFieldSpecified;

        private bool includeSubdirectoriesField;

        private bool includeSubdirectoriesFieldSpecified;

        private int intervalField;

        private bool intervalFieldSpecified;

        private string nameField;

        private FolderPollPollImpersonateOn impersonateOnField;

        private bool impersonateOnFieldSpecified;

        private bool folderExistenceIntervalPollingField;

        private int folderExistenceIntervalField;

        private bool folderExistenceIntervalFieldSpecified;

        private bool impersonationField;

        private ImpersonationLogonType impersonationLogonTypeField;

        private string usernameField;

        private string passwordField;

        private string domainField;

        #endregion Private Fields

        #region Public Constructors

        public FolderPollPoll()
        {
            this.isEnableField = true;
            this.folderExistenceIntervalPollingField = false;
            this.impersonationField = false;
            this.impersonationLogonTypeField = ImpersonationLogonType.NewCredentials;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <remarks />
        public FolderPollPollNewFile NewFile
        {
            get { return this.newFileField; }
            set { this.newFileField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool IsEnable
        {
            get { return this.isEnableField; }
            set { this.isEnableField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Folder
        {
            get { return this.folderField; }
            set { this.folderField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public bool IntervalPolling
        {
            get { return this.intervalPollingField; }
            set { this.intervalPollingField = value; }
        }

        /// <remarks />
        [XmlIgnore]
        public bool IntervalPollingSpecified
        {
            get { return this.intervalPollingFieldSpecified; }
            set { this.intervalPollingFieldSpecified = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public bool IncludeSubdirectories
        {
            get { return this.includeSubdirectoriesField; }
            set { this.includeSubdirectoriesField = value; }
        }

        /// <remarks />
        [XmlIgnore]
        public bool IncludeSubdirectoriesSpecified
        {
            get { return this.includeSubdirectoriesFieldSpecified; }
            set { this.includeSubdirectoriesFieldSpecified = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public int Interval
        {
            get { return this.intervalField; }
            set { this.intervalField = value; }
        }

        /// <remarks />
        [XmlIgnore]
        public bool IntervalSpecified
        {
            get { return this.intervalFieldSpecified; }
            set { this.intervalFieldSpecified = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Name
        {
            get { return this.nameField; }
            set { this.nameField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public FolderPollPollImpersonateOn ImpersonateOn
        {
            get { return this.impersonateOnField; }
            set { this.impersonateOnField = value; }
        }

        /// <remarks />
        [XmlIgnore]
        public bool ImpersonateOnSpecified
        {
            get { return this.impersonateOnFieldSpecified; }
            set { this.impersonateOnFieldSpecified = value; }
        }

        /// <remarks />
        [XmlAttribute]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool FolderExistenceIntervalPolling
        {
            get { return this.folderExistenceIntervalPollingField; }
            set { this.folderExistenceIntervalPollingField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public int FolderExistenceInterval
        {
            get { return this.folderExistenceIntervalField; }
            set { this.folderExistenceIntervalField = value; }
        }

        /// <remarks />
        [XmlIgnore]
        public bool FolderExistenceIntervalSpecified
        {
            get { return this.folderExistenceIntervalFieldSpecified; }
            set { this.folderExistenceIntervalFieldSpecified = value; }
        }

        /// <remarks />
        [XmlAttribute]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Impersonation
        {
            get { return this.impersonationField; }
            set { this.impersonationField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        [System.ComponentModel.DefaultValueAttribute(ImpersonationLogonType.NewCredentials)]
        public ImpersonationLogonType ImpersonationLogonType
        {
            get { return this.impersonationLogonTypeField; }
            set { this.impersonationLogonTypeField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Username
        {
            get { return this.usernameField; }
            set { this.usernameField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Password
        {
            get { return this.passwordField; }
            set { this.passwordField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Domain
        {
            get { return this.domainField; }
            set { this.domainField = value; }
        }

        #endregion Public Properties
    }

    /// <remarks />
    [Serializable]
    [XmlType(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FolderPollPollNewFile
    {
        #region Private Fields

        private FolderPollPollNewFilePrint printField;

        private FolderPollPollNewFileCopy copyField;

        private FolderPollPollNewFileMove moveField;

        private FolderPollPollNewFileLaunch launchField;

        private FolderPollPollNewFileLaunchWorkOutProtocol launchWorkOutProtocolField;

        private FolderPollPollNewFileLaunchNormeRexAnalysis launchNormeRexAnalysisField;

        private string filterField;

        private int delayField;

        private bool delayFieldSpecified;

        private bool includeHiddenField;

        private bool includeHiddenFieldSpecified;

        private bool includeRenameField;

        private bool includeRenameFieldSpecified;

        #endregion Private Fields

        public FolderPollPollNewFile()
        {
        }

        #region Public Properties

        /// <remarks />
        public FolderPollPollNewFilePrint Print
        {
            get { return this.printField; }
            set { this.printField = value; }
        }

        /// <remarks />
        public FolderPollPollNewFileCopy Copy
        {
            get { return this.copyField; }
            set { this.copyField = value; }
        }

        /// <remarks />
        public FolderPollPollNewFileMove Move
        {
            get { return this.moveField; }
            set { this.moveField = value; }
        }

        /// <remarks />
        public FolderPollPollNewFileLaunch Launch
        {
            get { return this.launchField; }
            set { this.launchField = value; }
        }

        /// <remarks />
        public FolderPollPollNewFileLaunchWorkOutProtocol LaunchWorkOutProtocol
        {
            get { return this.launchWorkOutProtocolField; }
            set { this.launchWorkOutProtocolField = value; }
        }

        /// <remarks />
        public FolderPollPollNewFileLaunchNormeRexAnalysis LaunchNormeRexAnalysis
        {
            get { return this.launchNormeRexAnalysisField; }
            set { this.launchNormeRexAnalysisField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Filter
        {
            get { return this.filterField; }
            set { this.filterField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public int Delay
        {
            get { return this.delayField; }
            set { this.delayField = value; }
        }

        /// <remarks />
        [XmlIgnore]
        public bool DelaySpecified
        {
            get { return this.delayFieldSpecified; }
            set { this.delayFieldSpecified = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public bool IncludeHidden
        {
            get { return this.includeHiddenField; }
            set { this.includeHiddenField = value; }
        }

        /// <remarks />
        [XmlIgnore]
        public bool IncludeHiddenSpecified
        {
            get { return this.includeHiddenFieldSpecified; }
            set { this.includeHiddenFieldSpecified = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public bool IncludeRename
        {
            get { return this.includeRenameField; }
            set { this.includeRenameField = value; }
        }

        /// <remarks />
        [XmlIgnore]
        public bool IncludeRenameSpecified
        {
            get { return this.includeRenameFieldSpecified; }
            set { this.includeRenameFieldSpecified = value; }
        }

        #endregion Public Properties
    }

    /// <remarks />
    [Serializable]
    [XmlType(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FolderPollPollNewFilePrint
    {
        #region Private Fields

        private bool printWithDefaultSettingsField;

        private bool printWithDefaultSettingsFieldSpecified;

        #endregion Private Fields

        public FolderPollPollNewFilePrint()
        {
        }

        #region Public Properties

        /// <remarks />
        [XmlAttribute]
        public bool PrintWithDefaultSettings
        {
            get { return this.printWithDefaultSettingsField; }
            set { this.printWithDefaultSettingsField = value; }
        }

        /// <remarks />
        [XmlIgnore]
        public bool PrintWithDefaultSettingsSpecified
        {
            get { return this.printWithDefaultSettingsFieldSpecified; }
            set { this.printWithDefaultSettingsFieldSpecified = value; }
        }

        #endregion Public Properties
    }

    /// <remarks />
    [Serializable]
    [XmlType(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FolderPollPollNewFileCopy
    {
        #region Private Fields

        private string targetFolderField;

        private string secureField;

        private bool applySubdirectoriesField;

        private bool applySubdirectoriesFieldSpecified;

        private FileConflictResolutionStrategy fileConflictField;

        private bool fileConflictFieldSpecified;

        private bool impersonationField;

        private ImpersonationLogonType impersonationLogonTypeField;

        private string usernameField;

        private string passwordField;

        private string domainField;

        #endregion Private Fields

        #region Public Constructors

        public FolderPollPollNewFileCopy()
        {
            this.impersonationField = false;
            this.impersonationLogonTypeField = ImpersonationLogonType.NewCredentials;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <remarks />
        [XmlAttribute]
        public string TargetFolder
        {
            get { return this.targetFolderField; }
            set { this.targetFolderField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Secure
        {
            get { return this.secureField; }
            set { this.secureField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public bool ApplySubdirectories
        {
            get { return this.applySubdirectoriesField; }
            set { this.applySubdirectoriesField = value; }
        }

        /// <remarks />
        [XmlIgnore]
        public bool ApplySubdirectoriesSpecified
        {
            get { return this.applySubdirectoriesFieldSpecified; }
            set { this.applySubdirectoriesFieldSpecified = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public FileConflictResolutionStrategy FileConflict
        {
            get { return this.fileConflictField; }
            set { this.fileConflictField = value; }
        }

        /// <remarks />
        [XmlIgnore]
        public bool FileConflictSpecified
        {
            get { return this.fileConflictFieldSpecified; }
            set { this.fileConflictFieldSpecified = value; }
        }

        /// <remarks />
        [XmlAttribute]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Impersonation
        {
            get { return this.impersonationField; }
            set { this.impersonationField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        [System.ComponentModel.DefaultValueAttribute(ImpersonationLogonType.NewCredentials)]
        public ImpersonationLogonType ImpersonationLogonType
        {
            get { return this.impersonationLogonTypeField; }
            set { this.impersonationLogonTypeField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Username
        {
            get { return this.usernameField; }
            set { this.usernameField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Password
        {
            get { return this.passwordField; }
            set { this.passwordField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Domain
        {
            get { return this.domainField; }
            set { this.domainField = value; }
        }

        #endregion Public Properties
    }

    /// <remarks />
    [Serializable]
    [XmlType(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FolderPollPollNewFileMove
    {
        #region Private Fields

        private string targetFolderField;

        private string secureField;

        private bool applySubdirectoriesField;

        private bool applySubdirectoriesFieldSpecified;

        private FileConflictResolutionStrategy fileConflictField;

        private bool fileConflictFieldSpecified;

        private bool preserveModifiedField;

        private bool preserveModifiedFieldSpecified;

        private bool preserveOwnerField;

        private bool preserveOwnerFieldSpecified;

        private bool impersonationField;

        private ImpersonationLogonType impersonationLogonTypeField;

        private string usernameField;

        private string passwordField;

        private string domainField;

        #endregion Private Fields

        #region Public Constructors

        public FolderPollPollNewFileMove()
        {
            this.impersonationField = false;
            this.impersonationLogonTypeField = ImpersonationLogonType.NewCredentials;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <remarks />
        [XmlAttribute]
        public string TargetFolder
        {
            get { return this.targetFolderField; }
            set { this.targetFolderField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Secure
        {
            get { return this.secureField; }
            set { this.secureField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public bool ApplySubdirectories
        {
            get { return this.applySubdirectoriesField; }
            set { this.applySubdirectoriesField = value; }
        }

        /// <remarks />
        [XmlIgnore]
        public bool ApplySubdirectoriesSpecified
        {
            get { return this.applySubdirectoriesFieldSpecified; }
            set { this.applySubdirectoriesFieldSpecified = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public FileConflictResolutionStrategy FileConflict
        {
            get { return this.fileConflictField; }
            set { this.fileConflictField = value; }
        }

        /// <remarks />
        [XmlIgnore]
        public bool FileConflictSpecified
        {
            get { return this.fileConflictFieldSpecified; }
            set { this.fileConflictFieldSpecified = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public bool PreserveModified
        {
            get { return this.preserveModifiedField; }
            set { this.preserveModifiedField = value; }
        }

        /// <remarks />
        [XmlIgnore]
        public bool PreserveModifiedSpecified
        {
            get { return this.preserveModifiedFieldSpecified; }
            set { this.preserveModifiedFieldSpecified = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public bool PreserveOwner
        {
            get { return this.preserveOwnerField; }
            set { this.preserveOwnerField = value; }
        }

        /// <remarks />
        [XmlIgnore]
        public bool PreserveOwnerSpecified
        {
            get { return this.preserveOwnerFieldSpecified; }
            set { this.preserveOwnerFieldSpecified = value; }
        }

        /// <remarks />
        [XmlAttribute]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Impersonation
        {
            get { return this.impersonationField; }
            set { this.impersonationField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        [System.ComponentModel.DefaultValueAttribute(ImpersonationLogonType.NewCredentials)]
        public ImpersonationLogonType ImpersonationLogonType
        {
            get { return this.impersonationLogonTypeField; }
            set { this.impersonationLogonTypeField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Username
        {
            get { return this.usernameField; }
            set { this.usernameField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Password
        {
            get { return this.passwordField; }
            set { this.passwordField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Domain
        {
            get { return this.domainField; }
            set { this.domainField = value; }
        }

        #endregion Public Properties
    }

    /// <remarks />
    [Serializable]
    [XmlType(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FolderPollPollNewFileLaunch
    {
        #region Private Fields

        private string applicationField;

        private string argumentsField;

        private bool impersonationField;

        private ImpersonationLogonType impersonationLogonTypeField;

        private string usernameField;

        private string passwordField;

        private string domainField;

        #endregion Private Fields

        #region Public Constructors

        public FolderPollPollNewFileLaunch()
        {
            this.impersonationField = false;
            this.impersonationLogonTypeField = ImpersonationLogonType.NewCredentials;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <remarks />
        [XmlAttribute]
        public string Application
        {
            get { return this.applicationField; }
            set { this.applicationField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Arguments
        {
            get { return this.argumentsField; }
            set { this.argumentsField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Impersonation
        {
            get { return this.impersonationField; }
            set { this.impersonationField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        [System.ComponentModel.DefaultValueAttribute(ImpersonationLogonType.NewCredentials)]
        public ImpersonationLogonType ImpersonationLogonType
        {
            get { return this.impersonationLogonTypeField; }
            set { this.impersonationLogonTypeField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Username
        {
            get { return this.usernameField; }
            set { this.usernameField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Password
        {
            get { return this.passwordField; }
            set { this.passwordField = value; }
        }

        /// <remarks />
        [XmlAttribute]
        public string Domain
        {
            get { return this.domainField; }
            set { this.domainField = value; }
        }

        #endregion Public Properties
    }
}
