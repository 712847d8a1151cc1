using System;
using System.Collections.Generic;
using System.Xml;

namespace FolderPoll.Core
{
    /// <summary>
    /// Writes the poll log file.
    /// </summary>
    public interface ILogWriter
    {
        /// <summary>Gets the log file used when the configuration names none.</summary>
        string DefaultLogFilePath { get; }

        /// <summary>Sets the log file and whether it is written.</summary>
        /// <param name="logFilePath">The log file path.</param>
        /// <param name="isEnabled">Whether the log is written.</param>
        /// <param name="useDefaultPath">Whether <see cref="DefaultLogFilePath" /> is used when no path is given.</param>
        void Init(string logFilePath, bool isEnabled, bool useDefaultPath);

        /// <summary>Appends a line to the log file.</summary>
        void WriteLog(string message);
    }

    /// <summary>
    /// Holds the delays of the polling engine.
    /// </summary>
    public interface IDelayManager
    {
        /// <summary>Gets the time, in milliseconds, that file events are gathered before they are handled.</summary>
        int Inertia { get; }

        /// <summary>Waits the given number of milliseconds.</summary>
        void Wait(int milliseconds);
    }

    /// <summary>
    /// Queues the executors that handle a file, one queue per file.
    /// </summary>
    public interface IOperationQueue
    {
        /// <summary>
        /// FolderWatcher calls this once per detected file, passing the poll's executor.
        /// </summary>
        void EnqueueOperation(string filePath, IOperationExecutor handler);
    }

    /// <summary>
    /// Runs the operations of one poll on a file.
    /// </summary>
    public interface IOperationExecutor : IDisposable
    {
        string Name { get; }

        int Delay { get; }

        int ConfigOrder { get; }

        /// <summary>
        /// FolderWatcher reads this right after Initialize and creates no file watcher when it is
        /// false.
        /// </summary>
        bool HasActiveHandlers { get; }

        /// <summary>
        /// FolderPollService passes the poll's one-based position in the configuration as index.
        /// </summary>
        void Initialize(FolderPollPoll poll, FolderPollSetting[] settings, int index);

        bool ExecuteOperations(string filePath);
    }

    /// <summary>
    /// Watches a poll's folder and reports each new file.
    /// </summary>
    public interface IFileWatcher : IDisposable
    {
        /// <summary>
        /// FolderWatcher may pass the poll's filter with its trailing dot removed.
        /// </summary>
        void Initialize(FolderPollPoll poll, string filter, Action<string> callback);
    }

    /// <summary>
    /// One operation of a poll.
    /// </summary>
    public interface IFolderPollOperation
    {
        /// <summary>
        /// Copy, Move and Launch operations can carry their own impersonation credentials.
        /// </summary>
        FolderPollAction Type { get; }

        bool ExecuteOperation(string filePath);
    }

    /// <summary>
    /// Starts programs.
    /// </summary>
    public interface IApplicationLauncher
    {
        bool Launch(ILogWriter logWriter, string application, string arguments, string domain, string userName, string password);

        bool LaunchInteractively(ILogWriter logWriter, string application, string arguments);

        bool LaunchInteractively(ILogWriter logWriter, string application, string arguments, string domain, string userName, string password);
    }

    /// <summary>
    /// The disk operations of the polls, each run under the poll's impersonation settings.
    /// </summary>
    public interface IDiskOperationsManager
    {
        /// <summary>
        /// IntervalWatcher compares the returned paths as strings from one scan to the next, so a
        /// file must be reported the same way every time.
        /// </summary>
        List<string> GetPolledItems(FolderPollPoll poll, string filter);

        bool GetIncludeSubFolders(FolderPollPoll poll);

        /// <summary>
        /// actionType and isPolledFolderAction are the inputs GetImpersonationSettings uses to
        /// choose credentials. A null actionType keeps the poll's own.
        /// </summary>
        bool CheckDirectoryExist(string path, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false);

        bool CheckFileExist(string path, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false);

        /// <summary>
        /// Takes no poll, so no per-poll impersonation can be chosen for it.
        /// </summary>
        void CreateDirectory(string path);

        byte[] FileReadAllBytes(string path, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false);

        void FileWriteAllBytes(string path, byte[] bytes, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false);

        void DeleteFile(string path, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false);

        /// <returns><c>true</c> when the source file has errors: it is missing or cannot be read.</returns>
        bool ValidateSourceFile(string filePath, FolderPollOperationBase operation, bool isPolledFolderAction);

        bool RemoveSourceFileReadOnlyProperty(string path, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false);

        DateTime GetFileLastWriteTimeImpersonated(string path, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false);

        void SetFileLastWriteTime(string path, DateTime time, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false);

        void PreserveOwner(string sourcePath, string targetPath, FolderPollPoll poll, FolderPollAction? actionType);

        void AddFileAccessRules(string path, string securitySettingsId, FolderPollSetting[] settings, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false);

        XmlDocument ReadDocument(string path);

        /// <summary>
        /// Returns null and sets error when the file cannot be read; FolderPollService relies on
        /// that null.
        /// </summary>
        FolderPoll DeserializeFolderPollFromFile(string path, out string error);
    }
}

namespace FolderPoll.Core.OperationResolvers
{
    /// <summary>
    /// Builds the operations a poll configures.
    /// </summary>
    public interface IOperationResolver
    {
        List<IFolderPollOperation> ResolveOperations(FolderPollPoll poll, FolderPollSetting[] settings);
    }
}
