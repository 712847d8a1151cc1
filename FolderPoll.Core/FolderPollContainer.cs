/*
 * Registers the engine's services in a Unity container. The singletons are shared by everything
 * resolved from this container, while resolvers and executors are created anew on each resolve.
 */
using FolderPoll.Core.Impersonation;
using FolderPoll.Core.OperationResolvers;
using NormeRex.Desktop.Licensing.Common;
using Unity;

namespace FolderPoll.Core
{
    /// <summary>
    /// The Unity container of the polling engine.
    /// </summary>
    public class FolderPollContainer : UnityContainer
    {
        public FolderPollContainer()
        {
            this.RegisterSingleton<ILicensingManager, UnlicensedLicensingManager>();
            this.RegisterSingleton<ILogWriter, LogWriter>();
            this.RegisterSingleton<IDelayManager, DelayManager>();
            this.RegisterSingleton<IOperationQueue, FolderPollOperationQueue>();
            this.RegisterSingleton<ImpersonationProcessorBase, ImpersonationProcessor>();
            this.RegisterSingleton<FolderPollConfigSerializer>();
            this.RegisterSingleton<IDiskOperationsManager, DiskOperationsManager>();
            this.RegisterSingleton<IApplicationLauncher, ApplicationLauncher>();
            this.RegisterType<IOperationResolver, OperationResolver>();
            this.RegisterType<IOperationExecutor, OperationExecutor>();
            // Both IFileWatcher registrations can coexist because each is named after its type's
            // full name, and callers must resolve by that name.
            this.RegisterType<IFileWatcher, FileSystemWatcher>(typeof(FileSystemWatcher).ToString());
            this.RegisterType<IFileWatcher, IntervalWatcher>(typeof(IntervalWatcher).ToString());
        }
    }
}
