using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using FolderPoll.Core;
using FolderPoll.WCF;
using NormeRex.Common;

namespace CastHelpers
{
    /// <summary>
    /// Controls the FolderPoll Windows service (through the service controller) and the polling it runs
    /// (through its contract, <see cref="ServiceActions" />).
    /// </summary>
    internal class ApplicationService
    {
        private const string ServiceName = "FolderPollService";

        /// <summary>
        /// Start and stop wait up to this long; past it WaitForStatus throws a timeout exception,
        /// which reaches the caller.
        /// </summary>
        private static readonly TimeSpan ServiceTimeout = TimeSpan.FromSeconds(30);

        /// <summary>Gets the configuration file used when none was set: serviceConfig.xml beside the programs.</summary>
        public string DefaultConfigurationPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "serviceConfig.xml");

        /// <summary>Gets the configuration file the service polls with, or <c>null</c>.</summary>
        public string GetConfigurationFilePath() => RegistrySettings.ConfigPath;

        /// <summary>Installs the Windows service (its exe lies beside the Manager).</summary>
        public ServiceStatus InstallService()
        {
            using (var install = Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FolderPoll.Service.exe"), "install"))
            {
                // Process.Start can return null when no new process is started; the status is read
                // only after the installer has exited.
                install?.WaitForExit();
            }
            return this.GetCurrentServiceStatus();
        }

        /// <summary>Starts the Windows service, then polling with the configuration file when one is given.</summary>
        public ServiceStatus StartService(string configFilePath = null)
        {
            using (var controller = new ServiceController(ServiceName))
            {
                // Starting a service that is already running throws, so only a service not yet
                // running is started.
                if (controller.Status != ServiceControllerStatus.Running)
                {
                    controller.Start();
                    controller.WaitForStatus(ServiceControllerStatus.Running, ServiceTimeout);
                }
            }
            // Without a file the service is running, but its polling is not initialised here.
            return configFilePath == null ? this.GetCurrentServiceStatus() : this.UpdateFileWatchers(configFilePath);
        }

        /// <summary>Makes the running service poll with the configuration file.</summary>
        public ServiceStatus UpdateFileWatchers(string configFilePath)
        {
            ServiceActions.ServiceAction(contract =>
            {
                // Init comes before Run, so polling restarts with the new file.
                contract.Init(configFilePath);
                contract.Run();
            });
            return this.GetCurrentServiceStatus();
        }

        /// <summary>Stops polling; the Windows service keeps running.</summary>
        public ServiceStatus StopService()
        {
            ServiceActions.ServiceAction(contract => contract.Stop());
            return this.GetCurrentServiceStatus();
        }

        /// <summary>Stops the Windows service.</summary>
        public ServiceStatus CloseHost()
        {
            using (var controller = new ServiceController(ServiceName))
            {
                // Stopping a service that is already stopped throws, so only a service not yet
                // stopped is stopped.
                if (controller.Status != ServiceControllerStatus.Stopped)
                {
                    controller.Stop();
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, ServiceTimeout);
                }
            }
            return this.GetCurrentServiceStatus();
        }

        /// <summary>Gets whether the service is installed, and whether it polls.</summary>
        public ServiceStatus GetCurrentServiceStatus()
        {
            try
            {
                using (var controller = new ServiceController(ServiceName))
                {
                    // The controller throws InvalidOperationException on reading Status when no
                    // service has this name; that case is reported as NonInstalled.
                    if (controller.Status != ServiceControllerStatus.Running)
                        return ServiceStatus.Stopped;
                }
            }
            catch (InvalidOperationException)
            {
                return ServiceStatus.NonInstalled;
            }
            // A running service that does not answer through its contract counts as Stopped.
            return ServiceActions.ServiceFunction(contract => contract.GetServiceStatus(), ex => ServiceStatus.Stopped);
        }

        /// <summary>Asks the service whether it reaches the folder with the account.</summary>
        public ValidationResult Validate(ImpersonationSettings settings, string folderPath)
        {
            // When the service cannot be reached, a failed result carries the message instead of
            // an exception.
            return ServiceActions.ServiceFunction(contract => contract.ValidateFolderAccess(settings, folderPath),
                ex => new ValidationResult(false, "The Folder Poll service cannot be reached: " + ex.Message));
        }
    }
}
