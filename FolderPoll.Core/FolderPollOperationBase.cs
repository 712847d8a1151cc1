namespace FolderPoll.Core
{
    using NormeRex.Common;
    using NormeRex.PlugIns;
    using System;

    /// <summary>
    /// The base class for all the folder poll operation plugins, such as 'Copy' or 'Move'.
    /// </summary>
    public abstract class FolderPollOperationBase : IFolderPollOperation
    {
        /// <summary>
        /// The poll's node from the config file.
        /// </summary>
        public readonly FolderPollPoll Poll;

        /// <summary>
        /// The log writer provided by client app.
        /// </summary>
        private readonly ILogWriter logWriter;
        
        /// <summary>
        /// The class to handle disk operations.
        /// </summary>
        private readonly IDiskOperationsManager diskOperationsManager;
        
        /// <summary>
        /// The security accounts seeings.
        /// </summary>
        protected readonly FolderPollSetting[] SecureSettings;
        
        /// <summary>
        /// The plugin type string value.
        /// </summary>
        public abstract FolderPollAction Type { get; }

        /// <summary>
        /// The method for poll operation implementation in custom plugins.
        /// </summary>
        /// <param name="filePath">The source file path.</param>
        /// <returns>Whether the operation was successfully finished or not.</returns>
        public abstract bool ExecuteOperation(string filePath);

        /// <summary>
        /// The base class constructor, performs required initialization only, contains no actions implementation.
        /// </summary>
        /// <param name="poll">The current poll's node from the config file.</param>
        /// <param name="secureSettings">The security accounts config.</param>
        /// <param name="logWriter">The client side poll log writer.</param>
        /// <param name="diskOperationsManager">The agent to manipulate with poll-related files.</param>
        protected FolderPollOperationBase(
            ILogWriter logWriter, 
            IDiskOperationsManager diskOperationsManager, 
            FolderPollPoll poll,
            FolderPollSetting[] secureSettings)
        {
            this.logWriter = logWriter ?? throw new ArgumentNullException(nameof(logWriter));
            this.diskOperationsManager = diskOperationsManager ?? throw new ArgumentNullException(nameof(diskOperationsManager));
            // The poll must be non-null and carry a NewFile node; without NewFile no operation can
            // be configured.
            if (poll.NewFile == null)
            {
                throw new ArgumentException($"The given poll contain no configuration and could not be processed.");
            }
            // Poll is public and read by plugins, so it is stored as the result of
            // GenericCloneManager.CreateCopy rather than the caller's reference.
            this.Poll = GenericCloneManager.CreateCopy(poll);
            // SecureSettings is not checked and may be null, so derived plugins must handle a
            // missing array.
            this.SecureSettings = secureSettings;
        }

        /// <summary>
        /// The client side poll log writer.
        /// </summary>
        protected ILogWriter LogWriter => this.logWriter;

        /// <summary>
        /// The agent to manipulate with poll-related files.
        /// </summary>
        protected IDiskOperationsManager DiskOperationsManager => this.diskOperationsManager;

        /// <summary>
        /// Overloaded method to save the given message to the client and service-side logs.
        /// </summary>
        /// <param name="message">The value to passs to the logs.</param>
        protected void Log(string message)
        {
            // Every message goes to both the client-side writer and the service log, client first.
            this.LogWriter.WriteLog(message);
            ServiceLogger.Write.Info(message);
        }

        /// <summary>
        /// Overloaded method to save the given message and exception object to the client and service-side logs.
        /// </summary>
        /// <param name="message">The value to passs to the logs.</param>
        /// <param name="exception">The exception to passs to the logs.</param>
        protected void Log(string message, Exception exception)
        {
            // The client log gets the exception text appended to the message, while the service
            // log receives the exception object separately.
            this.LogWriter.WriteLog($"{message}. {exception}");
            ServiceLogger.Write.Error($"{message}.", exception);
        }
    }
}
