using System;
using NormeRex.Common;
using NormeRex.Desktop.Licensing.Common;

namespace FolderPoll.Core.Impersonation
{
    /// <summary>
    /// Defines an impersonation processor for Folder Poll.
    /// </summary>
    public class ImpersonationProcessor : ImpersonationProcessorBase
    {
        private readonly ILogWriter logWriter;
        private readonly ILicensingManager licensingManager;

        /// <summary>
        /// Constructs a new instance of <see cref="ImpersonationProcessor" /> 
        /// from the specified log writer and licensing manager.
        /// </summary>
        /// <param name="logWriter">the log writer</param>
        /// <param name="licensingManager">the licensing manager</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when either <paramref name="logWriter" /> or 
        /// <paramref name="licensingManager" /> is <c>null</c>.
        /// </exception>
        public ImpersonationProcessor(ILogWriter logWriter, ILicensingManager licensingManager)
        {
            this.logWriter = logWriter ?? throw new ArgumentNullException(nameof(logWriter));
            this.licensingManager = licensingManager ??
                throw new ArgumentNullException(nameof(licensingManager));
        }

        /// <summary>
        /// Gets the log writer for the impersonation processor.
        /// </summary>
        public ILogWriter LogWriter => logWriter;

        /// <summary>
        /// Gets the licensing manager for the impersonation processor.
        /// </summary>
        public ILicensingManager LicensingManager => licensingManager;

        /// <summary>
        /// Gets the impersonation settings for the given poll and operation.
        /// </summary>
        /// <param name="poll">the poll to get settings for</param>
        /// <param name="actionType">the operation to get settings for or <c>null</c> to get default impersonation</param>
        /// <param name="isPolledFolderAction">determines whether the action is a poll folder action</param>
        public override ImpersonationSettings GetImpersonationSettings(
            FolderPollPoll poll,
            FolderPollAction? actionType,
            bool isPolledFolderAction = false)
        {
            // Impersonation is available with a bundled license or when the license has any
            // features.
            var isLicensed = LicensingManager.IsBundledLicense || LicensingManager.HasFeatures;

            // An unspecified ImpersonateOn counts as Action.
            var impersonateOn =
                poll.ImpersonateOnSpecified ? poll.ImpersonateOn : FolderPollPollImpersonateOn.Action;

            // A polled-folder action matches unless impersonation is set on Action. Any other
            // action matches unless it is set on FolderPoll. Any other mode value matches both
            // kinds.
            var impersonationTargetMatches = isPolledFolderAction
                ? impersonateOn != FolderPollPollImpersonateOn.Action
                : impersonateOn != FolderPollPollImpersonateOn.FolderPoll;

            WriteLogMessageAndWriteToService(
                "Resolving impersonation settings for '" + poll.Folder + "' polled folder " +
                string.Format("with impersonation on '{0}' and '{1}' operation.", impersonateOn, actionType));

            // The poll's own credentials are the default for every action.
            var useImpersonation = poll.Impersonation;

            var impersonationUsername = poll.Username;
            var impersonationPassword = poll.Password;
            var impersonationDomain = poll.Domain;
            var impersonationLogonType = poll.ImpersonationLogonType;

            // Per-operation credentials replace them only when the license allows impersonation,
            // the mode is not FolderPoll, and the action is not a polled-folder action. A null
            // actionType keeps the poll's credentials.
            if (isLicensed && impersonateOn != FolderPollPollImpersonateOn.FolderPoll && !isPolledFolderAction)
            {
                if (actionType.HasValue)
                {
                    // Only Copy, Move and Launch carry their own credentials; other actions keep
                    // the poll's.
                    switch (actionType.Value)
                    {
                        case FolderPollAction.Copy:
                            var copy = poll.NewFile?.Copy;
                            // An operation overrides only when it names a username, and then all
                            // five values come from it. An operation with a username but
                            // Impersonation off turns impersonation off even if the poll turns it
                            // on.
                            if (!string.IsNullOrEmpty(copy?.Username))
                            {
                                useImpersonation = copy.Impersonation;
                                impersonationUsername = copy.Username;
                                impersonationPassword = copy.Password;
                                impersonationDomain = copy.Domain;
                                impersonationLogonType = copy.ImpersonationLogonType;
                            }

                            break;
                        case FolderPollAction.Move:
                            var move = poll.NewFile?.Move;
                            if (!string.IsNullOrEmpty(move?.Username))
                            {
                                useImpersonation = move.Impersonation;
                                impersonationUsername = move.Username;
                                impersonationPassword = move.Password;
                                impersonationDomain = move.Domain;
                                impersonationLogonType = move.ImpersonationLogonType;
                            }

                            break;
                        case FolderPollAction.Launch:
                            var launch = poll.NewFile?.Launch;
                            if (!string.IsNullOrEmpty(launch?.Username))
                            {
                                useImpersonation = launch.Impersonation;
                                impersonationUsername = launch.Username;
                                impersonationPassword = launch.Password;
                                impersonationDomain = launch.Domain;
                                impersonationLogonType = launch.ImpersonationLogonType;
                            }

                            break;
                    }
                }
            }

            // The password is not written to the log.
            WriteLogMessageAndWriteToService(
                "Resolved impersonation settings:" + Environment.NewLine +
                string.Format("Available:{0};{1}", isLicensed, Environment.NewLine) +
                string.Format("Poll/Action Specified: {0};{1}", useImpersonation, Environment.NewLine) +
                string.Format("Poll/Action Target Match: {0};{1}", impersonationTargetMatches, Environment.NewLine) +
                "Username: " + impersonationUsername);

            // Impersonation needs all three: the flag, a matching target and a non-empty username.
            var finalResolvedImpersonation = useImpersonation && 
                                             impersonationTargetMatches &&
                                             !String.IsNullOrEmpty(impersonationUsername);
            
            // Without a license, a default ImpersonationSettings is returned whatever the poll
            // asks for. The notice is logged only when impersonation would otherwise have been
            // used.
            if (!isLicensed)
            {
                if (finalResolvedImpersonation)
                {
                    WriteLogMessageAndWriteToService(
                        "The Folder poll license does not include the impersonation feature, " +
                        "impersonation will not be used.");
                }

                return new ImpersonationSettings();
            }

            return new ImpersonationSettings(
                finalResolvedImpersonation,
                impersonationUsername,
                impersonationPassword,
                impersonationDomain,
                impersonationLogonType.ToLogonType());
        }

        /// <summary>
        /// Wraps an action execution with the impersonation account for the given poll and operation.
        /// </summary>
        /// <param name="d">the delegate for the action to run</param>
        /// <param name="poll">the poll</param>
        /// <param name="actionType">the operation or <c>null</c> for default impersonation</param>
        /// <param name="isPolledFolderAction">determines if the action is a poll folder action</param>
        /// <param name="delegateParams">the delegate method's parameters</param>
        /// <returns>the function result wrapped with the impersonation settings of the given poll</returns>
        protected override object ImpersonateFunction(
            Delegate d,
            FolderPollPoll poll,
            FolderPollAction? actionType,
            bool isPolledFolderAction = false, params object[] delegateParams)
        {
            // Settings are resolved again on every call, so every call also logs the resolution.
            var settings = GetImpersonationSettings(poll, actionType, 
                isPolledFolderAction);
            return ImpersonateFunction(settings, d, delegateParams);
        }

        /// <summary>
        /// Wraps an action execution with the impersonation account for the given poll and operation.
        /// </summary>
        /// <param name="settings">the specified impersonation settings</param>
        /// <param name="d">the delegate for the action to run</param>
        /// <param name="delegateParams">the delegate method's parameters</param>
        /// <returns>the function result wrapped with the impersonation settings of the given poll</returns>
        public override object ImpersonateFunction(ImpersonationSettings settings, Delegate d,
            params object[] delegateParams)
        {
            if (settings.UseImpersonation)
            {
                WriteLogMessageAndWriteToService("Impersonating with account " + settings.UserName +
                                                 " and domain '" +
                                                 settings.Domain + "'.");
                // "Finished impersonating" is logged only when Impersonate returns, not when it
                // throws.
                var result = settings.Impersonate(d, delegateParams);
                WriteLogMessageAndWriteToService("Finished impersonating");
                return result;
            }
            else
            {
                WriteLogMessageAndWriteToService("Running a function without impersonation.");
                // DynamicInvoke runs the delegate under the current account. Any exception the
                // delegate throws arrives wrapped in a TargetInvocationException.
                return d.DynamicInvoke(delegateParams);
            }
        }

        void WriteLogMessageAndWriteToService(string msg)
        {
            LogWriter.WriteLog(msg);
            ServiceLogger.Write.Info(msg);
        }
    }
}
