/*
 * Starts a configured external application for a newly detected file. ExecuteOperation reads the
 * application path from the poll's launch settings, checks that the executable exists and that the
 * source file validates, and builds the argument string through
 * FolderPollOperationsExtensions.PrepareLaunchArgs. It then launches either with the poll's stored
 * domain, user name and password or without credentials, depending on the licensing and
 * impersonation settings. Launch failures and exceptions from the launcher are logged and reported
 * as false.
 */
using System;
using NormeRex.Desktop.Licensing.Common;

namespace FolderPoll.Core
{
    public sealed class FolderPollOperationLaunchApplication : FolderPollOperationBase
    {
        #region [ Member Variables ]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        private readonly IApplicationLauncher _applicationLauncher;
        private readonly ILicensingManager _licensingManager;
        #endregion

        #region [ Constructor ]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        public FolderPollOperationLaunchApplication(
            ILogWriter logWriter,
            IDiskOperationsManager diskOperationsManager,
            IApplicationLauncher applicationLauncher,
            ILicensingManager licensingManager,
            FolderPollPoll poll,
            FolderPollSetting[] secureSettings
            )
            : base(logWriter, diskOperationsManager, poll, secureSettings)
        {
            _applicationLauncher = applicationLauncher;
            _licensingManager = licensingManager;
        }
        #endregion

        #region [ Private Properties ]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        private IApplicationLauncher ApplicationLauncher =>
            _applicationLauncher;

        private ILicensingManager LicensingManager =>
            _licensingManager;
        #endregion

        #region [ Public Properties ]
        public override FolderPollAction Type => FolderPollAction.Launch;
        #endregion

        #region [ Public Methods ]
        public override bool ExecuteOperation(string filePath)
        {
            var application = Poll.NewFile.Launch.Application;
            return ExecuteOperation(application, filePath);
        }
        #endregion

        #region [ Private Methods ]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
        private bool ExecuteOperation(string application, string filePath)
        {
            Log("Launching the application \"" + application + "\".");

            // The application is checked first, so a missing executable stops the operation before
            // the source file is validated.
            if (!DiskOperationsManager.CheckFileExist(application, Poll, Type))
            {
                Log("The application \"" + application + "\" was not found.");
                return false;
            }

            // ValidateSourceFile returns true when it found problems, so a true result ends the
            // operation with false.
            var hasErrors =
                DiskOperationsManager.ValidateSourceFile(filePath, this, true);

            if (hasErrors)
            {
                return false;
            }

            var appArgument = FolderPollOperationsExtensions.PrepareLaunchArgs(LogWriter, Poll, filePath);

            try
            {
                // Credentials are used only when all of these hold: the license is bundled or has
                // features, impersonation is on, a user name is set, and impersonation is not
                // limited to FolderPoll. For example, ImpersonateOnSpecified false with
                // Impersonation true and a Username set gives true, because an unspecified
                // ImpersonateOn does not limit it.
                var useUserPass =
                    (LicensingManager.IsBundledLicense || LicensingManager.HasFeatures) &&
                    Poll.Impersonation &&
                    !string.IsNullOrEmpty(Poll.Username) &&
                    (!Poll.ImpersonateOnSpecified ||
                    Poll.ImpersonateOn != FolderPollPollImpersonateOn.FolderPoll);

                var launched = useUserPass
                    ? ApplicationLauncher.LaunchInteractively(LogWriter, application, appArgument, Poll.Domain, Poll.Username, Poll.Password)
                    : ApplicationLauncher.LaunchInteractively(LogWriter, application, appArgument);

                Log(launched
                    ? "The application \"" + application + "\" was launched successfully."
                    : "The application \"" + application + "\" failed to launch.");

                return launched;
            }
            catch (Exception ex)
            {
                // Any exception from the launch or the logging inside the try block is logged and
                // turned into a false result.
                Log("Unhandled exception occurred.", ex);
                return false;
            }
        }
        #endregion
    }
}
