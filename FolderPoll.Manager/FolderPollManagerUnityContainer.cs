using CastHelpers;
using FolderPoll.Core;
using FolderPoll.Manager.Data;
using NormeRex.Desktop.Notifications;
using NormeRex.PlugIns.Configuration;
using Unity;

namespace FolderPoll.Manager
{
    /// <summary>
    /// The Unity container of the Manager: the polling engine's registrations, and the Manager's services,
    /// view models and operation view models (named after their <see cref="FolderPollAction" />).
    /// </summary>
    internal class FolderPollManagerUnityContainer : FolderPollContainer
    {
        /// <summary>
        /// The base FolderPollContainer constructor runs first, so the polling engine's
        /// registrations exist before these, and a registration here with the same key replaces the
        /// base one.
        /// </summary>
        public FolderPollManagerUnityContainer()
        {
            // Singletons are shared by every view model that resolves them, so any state they hold
            // is app-wide.
            this.RegisterSingleton<IPrimitiveStorage, RegistryPrimitiveStorage>();
            this.RegisterSingleton<INotificationService, PopupNotification>();
            this.RegisterSingleton<ApplicationService>();
            this.RegisterSingleton<FolderPollConfiguration>();
            this.RegisterSingleton<PollConfigurationViewModel>();
            this.RegisterSingleton<PollServicesViewModel>();
            // Operation view models are transient and named by the FolderPollAction member name. A
            // lookup by that name gets a new instance each time, and renaming an enum member
            // changes the key.
            this.RegisterType<ActionViewModelBase, PrintOperation>(nameof(FolderPollAction.Print));
            this.RegisterType<ActionViewModelBase, CopyOperation>(nameof(FolderPollAction.Copy));
            this.RegisterType<ActionViewModelBase, MoveFilesPollOperation>(nameof(FolderPollAction.Move));
            this.RegisterType<ActionViewModelBase, LaunchOperation>(nameof(FolderPollAction.Launch));
            this.RegisterType<ActionViewModelBase, WorkOutLaunchPollOperation>(nameof(FolderPollAction.LaunchWorkOutProtocol));
            this.RegisterType<ActionViewModelBase, LaunchAnalysisOperation>(nameof(FolderPollAction.LaunchNormeRexAnalysis));
        }
    }
}
