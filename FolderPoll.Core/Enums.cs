namespace FolderPoll.Core
{
    /// <summary>
    /// The operations a poll runs on a new file.
    /// </summary>
    public enum FolderPollAction
    {
        /// <summary>
        /// Values are implicit and follow declaration order from 0, so inserting or reordering
        /// members renumbers every later one.
        /// </summary>
        Print,
        Copy,
        Move,
        Launch,
        LaunchWorkOutProtocol,
        LaunchNormeRexAnalysis
    }

    /// <summary>
    /// What a copy or move does when the target file already exists.
    /// </summary>
    public enum FileConflictResolutionStrategy
    {
        /// <summary>
        /// Values are implicit and follow declaration order, so reordering changes the number
        /// behind each strategy.
        /// </summary>
        CreateWithNumberPrepend,
        Skip,
        SkipNoDeleteSource,
        Overwrite
    }

    /// <summary>
    /// The logon type of an impersonated account.
    /// </summary>
    public enum ImpersonationLogonType
    {
        /// <summary>
        /// The implicit values 0 to 5 are not the Windows LogonUser logon-type constants, so these
        /// members cannot be cast directly to those constants.
        /// </summary>
        Interactive,
        Network,
        Batch,
        Service,
        NetworkCleartext,
        NewCredentials
    }

    /// <summary>
    /// Where a poll's account is used: for its operations, for the polled folder, or for both.
    /// </summary>
    public enum FolderPollPollImpersonateOn
    {
        Action,
        FolderPoll,
        Both
    }

    /// <summary>
    /// How the protocol name is taken from the new file's name.
    /// </summary>
    public enum ProtocolNameExtractionMethod
    {
        Kaleido,
        MainFileName,
        RegEx
    }

    /// <summary>
    /// How the protocol name is read from the new file's XML content.
    /// </summary>
    public enum ExtractProtocolNameXPathMethod
    {
        Kaleido,
        MainFileName
    }

    /// <summary>
    /// The file system rights a security setting grants or denies.
    /// </summary>
    public enum FolderPollSettingFileSystemAccessRight
    {
        /// <summary>
        /// The members carry the names of FileSystemRights flags but implicit values 0 to 22, so
        /// converting them needs a mapping by name and not a cast.
        /// </summary>
        AppendData,
        ChangePermissions,
        CreateDirectories,
        CreateFiles,
        Delete,
        DeleteSubdirectoriesAndFiles,
        ExecuteFile,
        FullControl,
        ListDirectory,
        Modify,
        Read,
        ReadAndExecute,
        ReadAttributes,
        ReadData,
        ReadExtendedAttributes,
        ReadPermissions,
        Synchronize,
        TakeOwnership,
        Traverse,
        Write,
        WriteAttributes,
        WriteData,
        WriteExtendedAttributes
    }

    /// <summary>
    /// Whether a security setting allows or denies its right.
    /// </summary>
    public enum FolderPollSettingFileSystemAccessPermission
    {
        Allow,
        Deny
    }

    /// <summary>
    /// The products that come with a preconfigured set of polls.
    /// </summary>
    public enum Addin
    {
        KaleidoWorkout,
        Kaleido20NormeRexAnalysis,
        Kaleido30NormeRexAnalysis,
        Kaleido40NormeRexAnalysis,
        Kaleido41NormeRexAnalysis
    }

    /// <summary>
    /// The state of the FolderPoll service.
    /// </summary>
    public enum ServiceStatus
    {
        NonInstalled,
        Stopped,
        Running,
        Paused,
        Outdated
    }
}
