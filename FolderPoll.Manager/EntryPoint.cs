/*
 * Runs the Folder Poll Manager: it parses command-line switches, then uses a named mutex to tell
 * the first instance from later ones. The first instance checks the license when an action switch
 * is given, optionally stops the polling service, merges a configuration snippet into the current
 * configuration file, and optionally starts the service. It then either exits or opens the
 * application window. A later instance only brings the running window forward and refuses action
 * requests. All steps share the service objects resolved from one container in the static fields.
 */
using CastHelpers;
using FolderPoll.Core;
using FolderPoll.Manager.Utility;
using NormeRex.Common;
using NormeRex.Common.Desktop.Configuration;
using NormeRex.Desktop.Licensing.Common;
using NormeRex.Desktop.Notifications;
using NormeRex.PlugIns.Notifications;
using Unity;
using System;
using System.Linq;
using System.Threading;

namespace FolderPoll.Manager
{
    public class EntryPoint
    {
        /// <summary>
        /// Static initializers run in textual order, so the container must be declared before the
        /// fields below that resolve their services from it.
        /// </summary>
        private static readonly IUnityContainer Container = new FolderPollManagerUnityContainer();
        private static readonly ILicensingManager LicensingManager = Container.Resolve<ILicensingManager>();
        private static readonly INotificationService NotificationService = Container.Resolve<INotificationService>();
        private static readonly ApplicationService PollService = Container.Resolve<ApplicationService>();
        private static readonly FolderPollConfigSerializer FolderPollConfigSerializer = Container.Resolve<FolderPollConfigSerializer>();

        /// <summary>
        /// The constructor asks for initial ownership under a fixed name. When another process
        /// already holds that name, this process does not get ownership, so the zero-timeout wait
        /// in Main fails there.
        /// </summary>
        private static readonly Mutex Mutex = new Mutex(true, "{2625DD14-C3B8-4032-BD3A-122A5ACBF553}");

        /// <summary>
        /// The application window is created and run on this thread, and the UI framework requires
        /// a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            NormeRexConfigurationManager.WriteMADInfoInLog();
            
            // Switches are parsed before the mutex check so that both the owning instance and a
            // later instance can act on them.
            var commandLineArgs = ParseCommandArgs(args);
            // A zero timeout makes this a non-blocking test: it is true only in the process that
            // owns the mutex.
            if (Mutex.WaitOne(TimeSpan.Zero, true))
            {
                // Check configuration modification switches for active license
                if (commandLineArgs.HasAction)
                {
                    // The Folder Poll license is tried first, and the bundled license only if that
                    // fails. The second call overwrites ValidationMessage, so the shown text comes
                    // from the bundled check. HasAction does not include /stop, so /stop alone
                    // skips this check.
                    if (!LicensingManager.TryValidateFolderPollLicense(null, false, out string ValidationMessage))
                    {
                        if (!LicensingManager.TryValidateBundledLicense(null, false, out ErrorType _, out ValidationMessage))
                        {
                            NotificationService.Show(
                                $"The Folder Poll application is not currently licensed. {ValidationMessage}",
                                "Folder Poll license error",
                                NotificationType.Error);

                            return 1;
                        }
                    }
                }

                // The exit code is 1 on any failed step and 0 otherwise. Without a notification
                // controller, TryStopService reports through standalone notifications.
                if (commandLineArgs.StopService)
                {
                    if (!TryStopService())
                    {
                        return 1;
                    }
                }

                // TryAddSnippet also stops a running service. After a successful /stop the service
                // is no longer running, so that second stop does nothing.
                if (commandLineArgs.AddSnippet)
                {
                    if (!TryAddSnippet(commandLineArgs.SnippetFilePath))
                    {
                        return 1;
                    }
                }

                if (commandLineArgs.StartService)
                {
                    // An empty path is treated as an uninstalled service: the service is installed
                    // and started with the default configuration path.
                    var configLocation = PollService.GetConfigurationFilePath();
                    if (string.IsNullOrEmpty(configLocation))
                    {
                        configLocation = PollService.DefaultConfigurationPath;
                        PollService.InstallService();
                    }

                    // Every exception is reduced to one generic notification and exit code 1. The
                    // exception itself is neither shown nor logged.
                    try
                    {
                        PollService.StartService(configLocation);
                    }
                    catch (Exception e)
                    {
                        NotificationService.Show(
                            "Failed to start FolderPoll service.",
                            "FolderPoll service error",
                            NotificationType.Error);

                        return 1;
                    }
                }

                // For automatically called AddSnippets, we don't want to show the UI. 
                if (commandLineArgs.NoAppWin)
                {
                    return 0;
                }

                // Launch application window
                var application = new CastHelpers.App { Container = Container };
                // The container is assigned before InitializeComponent, so the window's code can
                // resolve the same services used above.
                application.InitializeComponent();
                // Run blocks until the application exits. Only after that is the mutex released.
                application.Run();

                // Disable single instance if this was reached.
                Mutex.ReleaseMutex();
                return 0;
            }
            else
            {
                // Runs when another process holds the mutex.
                return ProcessModificationRequest(commandLineArgs);
            }
        }

        /// <summary>
        /// Looks for another process with exactly the same name (ordinal comparison) and brings its
        /// main window forward. Example: a plain second launch returns 0, while a second launch
        /// with /add:x.xml shows the running window, then the error, and returns 1.
        /// </summary>
        private static int ProcessModificationRequest(
            CommandLineOptions commandLineArgs)
        {
            var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            // The first matching process found is taken. Any same-named process other than this
            // one qualifies.
            var runningProcess = System.Diagnostics.Process.GetProcesses()
                .FirstOrDefault(_ => _.Id != currentProcess.Id && _.ProcessName.Equals(currentProcess.ProcessName, StringComparison.Ordinal));

            if (runningProcess is null)
            {
                // The mutex is held but no process with the same name was found, so the request
                // cannot be handed over.
                Logger.Write.Error("Folder Poll Manager session is locked, but an owner process was not found.");
                return 1;
            }

            ApplicationHelper.ShowWindow(runningProcess.MainWindowHandle);

            if (commandLineArgs.HasAction)
            {
                // Prevent configuration modification requests when an instance of manager is handling another request. 
                NotificationService.Show(
                    "Please close the running Folder Poll Manager instance and try again.",
                    "Unable to apply modification", NotificationType.Error);

                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Parses command-line switches to configure the app behavior.
        /// </summary>
        private static CommandLineOptions ParseCommandArgs(
            string[] args)
        {
            // Every flag starts false and the snippet path starts null, which is also the result
            // for null or empty args.
            var result = new CommandLineOptions();

            if (args is null || args.Length == 0) return result;

            var addSnippetSwitch = "/add:";
            var startServiceSwitch = "/start";
            var stopServiceSwitch = "/stop";
            var noWindowSwitch = "/noappwin";

            // Each argument is tested against all four switches. Repeating /add: overwrites the
            // path, so the last one wins. Example: "/ADD:C:\s.xml" sets the path "C:\s.xml", and
            // "/add:" alone sets an empty path that later fails the file-exists check.
            foreach (var arg in args)
            {
                var recognized = false;

                if (arg.StartsWith(addSnippetSwitch, StringComparison.OrdinalIgnoreCase))
                {
                    result.SnippetFilePath = arg.Substring(addSnippetSwitch.Length);
                    result.AddSnippet = true;
                    recognized = true;
                }

                // The other switches need an exact case-insensitive match, so "/start:x" is not
                // recognized. Unknown arguments are only logged and never cause a failure.
                if (StringComparer.OrdinalIgnoreCase.Equals(arg, noWindowSwitch))
                {
                    result.NoAppWin = true;
                    recognized = true;
                }

                if (StringComparer.OrdinalIgnoreCase.Equals(arg, startServiceSwitch))
                {
                    result.StartService = true;
                    recognized = true;
                }

                if (StringComparer.OrdinalIgnoreCase.Equals(arg, stopServiceSwitch))
                {
                    result.StopService = true;
                    recognized = true;
                }

                if (!recognized)
                {
                    Logger.Write.WarnFormat("Unknown command-line argument was used: \"{0}\"", arg);
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the snippet steps in order: read the snippet, stop the service, read the current
        /// configuration, merge, and save. One progress notification is carried through all of
        /// them, and each failing step completes it with an error before false is returned. The
        /// service is not restarted here; that happens only with /start.
        /// </summary>
        private static bool TryAddSnippet(
            string snippetFilePath)
        {
            Logger.Write.InfoFormat("Applying config snippet from file \"{0}\"", snippetFilePath);
            // The returned controller stays open across the later steps, which update or complete
            // it.
            var notification = NotificationService.ShowPuppet("Updating Folder Poll configuration.", "Folder Poll");

            var snippet = TryDeserializeConfigSnippet(snippetFilePath, notification);
            if (snippet is null)
            {
                return false;
            }

            // In case any changes are about to be made, stop the polling service.
            if (!TryStopService(notification))
            {
                return false;
            }

            // configLocation may come back replaced by the default path when no configuration file
            // exists.
            var configModel = TryReadCurrentConfig(out var configLocation);
            if (configModel is null)
            {
                notification.Complete("The current poll configuration is inaccessible or invalid.", null, NotificationType.Error);
                return false;
            }

            // Both Poll arrays are non-null here, because the reader and the snippet loader
            // replace null with an empty array.
            MergePollingSettings(configModel, snippet);

            if (!FolderPollConfigSerializer.SerializeToFile(configModel, configLocation))
            {
                Logger.Write.Error("Failed to save an updated configuration.");
                notification.Complete("Failed to save an updated poll configuration.", null, NotificationType.Error);
                return false;
            }

            // Reached only after the file was saved, so the completion message is shown only on
            // success.
            var message = GenerateCompletionStatusMessage(snippet);
            notification.Complete(message);
            return true;
        }

        /// <summary>
        /// Replaces matching polls in place and appends new ones in snippet order. A match replaces
        /// the whole poll rather than merging its fields. Example: current [A, B, C] and snippet
        /// [B2, D], where B2 matches B, gives [A, B2, C, D]. If two snippet polls match each other,
        /// the later one replaces the earlier, because the list already holds the first.
        /// </summary>
        private static void MergePollingSettings(
            Core.FolderPoll currentConfig,
            Core.FolderPoll snippet)
        {
            var newPolls = currentConfig.Poll.ToList();
            foreach (var snippetPoll in snippet.Poll)
            {
                // Apply settings to existing poll if possible.
                var existingPoll = newPolls.FirstOrDefault(_ => ArePollsSame(_, snippetPoll));
                if (existingPoll != null)
                {
                    // Update the existing poll, while keeping the order.
                    var existingIndex = newPolls.IndexOf(existingPoll);
                    newPolls.RemoveAt(existingIndex);

                    // After the removal, an index equal to Count means the replaced poll was last,
                    // so it is appended instead.
                    if (existingIndex < newPolls.Count)
                    {
                        newPolls.Insert(existingIndex, snippetPoll);
                    }
                    else
                    {
                        newPolls.Add(snippetPoll);
                    }
                }
                else
                {
                    // Apply settings as a new poll configuration.
                    newPolls.Add(snippetPoll);
                }
            }
            currentConfig.Poll = newPolls.ToArray();
        }

        /// <summary>
        /// A poll's identity is its Folder plus its NewFile filter, both compared ordinally and
        /// case-insensitively. A missing NewFile counts as a null filter, and two nulls are equal.
        /// Paths are not normalized, so "C:\In" and "C:\In\" are different polls.
        /// </summary>
        private static bool ArePollsSame(
            FolderPollPoll pollA,
            FolderPollPoll pollB)
        {
            if (pollA is null || pollB is null)
            {
                return false;
            }

            if (!StringComparer.OrdinalIgnoreCase.Equals(pollA.Folder, pollB.Folder)) return false;
            if (!StringComparer.OrdinalIgnoreCase.Equals(pollA.NewFile?.Filter, pollB.NewFile?.Filter)) return false;

            return true;
        }

        /// <summary>
        /// Zero polls and several polls get generic texts. A single poll is described by its
        /// analysis protocol file name, otherwise by its workout protocol file name, and otherwise
        /// by its folder. The wording says "added" even when an existing poll was replaced.
        /// </summary>
        private static string GenerateCompletionStatusMessage(
            Core.FolderPoll snippet)
        {
            if (snippet.Poll.Length == 0)
            {
                return "No polls were added to current configuration.";
            }

            if (snippet.Poll.Length > 1)
            {
                return $"{snippet.Poll.Length} polls were added to current configuration.";
            }

            if (snippet.Poll[0].NewFile != null)
            {
                if (snippet.Poll[0].NewFile.LaunchNormeRexAnalysis != null)
                {
                    var analysisInfo = snippet.Poll[0].NewFile.LaunchNormeRexAnalysis;
                    return $"Updated to launch {System.IO.Path.GetFileName(analysisInfo.ProtocolFilePath)} automatically.";
                }
                else if (snippet.Poll[0].NewFile.LaunchWorkOutProtocol != null)
                {
                    var protocolInfo = snippet.Poll[0].NewFile.LaunchWorkOutProtocol;
                    return $"Updated to launch {System.IO.Path.GetFileName(protocolInfo.ProtocolFilePath)} automatically.";
                }
            }

            return $"Updated to check {snippet.Poll[0].Folder} folder for new files.";
        }

        /// <summary>
        /// Acts only when the status is Running; any other status returns true without doing
        /// anything. With a controller, success only updates its message so later steps can keep
        /// using it, while failure completes it.
        /// </summary>
        private static bool TryStopService(
            INotificationController notification = null)
        {
            if (PollService.GetCurrentServiceStatus() == ServiceStatus.Running)
            {
                try
                {
                    PollService.StopService();

                    if (notification != null)
                    {
                        notification.UpdateMessage("The polling service was stopped to update its configuration.");
                    }
                    else
                    {
                        NotificationService.Show(
                            "The polling service was stopped.",
                            "Northwind Lab", NotificationType.Information);
                    }
                }
                catch (Exception e)
                {
                    if (notification != null)
                    {
                        notification.Complete(
                            "We were unable to stop a polling service to apply changes. The operation is canceled.",
                            "FolderPoll service error", NotificationType.Error);
                    }
                    else
                    {
                        NotificationService.Show(
                            "We were unable to stop a polling service to apply changes. The operation is canceled.",
                            "FolderPoll service error",
                            NotificationType.Error);
                    }

                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Try to read an existing config file, and make a new one if a configuration can't be found.
        /// </summary>
        private static Core.FolderPoll TryReadCurrentConfig(
            out string configLocation)
        {
            // The returned path may be null or empty. File.Exists is false for both, so such
            // values reach the rooted-path test below.
            configLocation = PollService.GetConfigurationFilePath();

            Core.FolderPoll configData = null;
            if (System.IO.File.Exists(configLocation))
            {
                configData = FolderPollConfigSerializer.DeserializeFromFile(configLocation, out string error);
                if (configData == null)
                {
                    Logger.Write.Error($"Failed to read the current configuration. {error}");
                    return null;
                }
            }
            else if (!System.IO.Path.IsPathRooted(configLocation))
            {
                Logger.Write.Info("Config file was not found. A new empty config will be created in a default location.");
                configLocation = PollService.DefaultConfigurationPath;
            }

            if (configData == null)
            {
                configData = new Core.FolderPoll();
            }
            // Guarantees a non-null Poll array for the merge step.
            if (configData.Poll == null)
            {
                configData.Poll = new FolderPollPoll[0];
            }

            return configData;
        }

        /// <summary>
        /// Returns null after completing the notification with an error when the file is missing or
        /// cannot be read. A snippet with no polls still succeeds: it merges nothing and reports
        /// that no polls were added.
        /// </summary>
        private static Core.FolderPoll TryDeserializeConfigSnippet(
            string filePath,
            INotificationController notification)
        {
            if (!System.IO.File.Exists(filePath))
            {
                Logger.Write.Error("The snippet file was not found at the specified location.");
                notification.Complete(
                    "The snippet file was not found, please check the path and try again.",
                    null, NotificationType.Error);
                return null;
            }

            var snippet = FolderPollConfigSerializer.DeserializeSnippetFile(filePath, out string message);
            if (snippet is null)
            {
                Logger.Write.Error($"Failed to read the configuration snippet. {message}");
                notification.Complete("The given snippet file is inaccessible or invalid.", null, NotificationType.Error);
                return null;
            }

            if (snippet.Poll is null)
            {
                snippet.Poll = new FolderPollPoll[0];
                Logger.Write.Warn("The given snippet file is empty (contains no polls).");
            }

            return snippet;
        }

        private class CommandLineOptions
        {
            public string SnippetFilePath { get; set; }
            public bool AddSnippet { get; set; }
            public bool StartService { get; set; }
            public bool StopService { get; set; }
            public bool NoAppWin { get; set; }

            /// <summary>
            /// Used both to require a license and to make a second instance refuse the request.
            /// StopService is not part of it.
            /// </summary>
            public bool HasAction => AddSnippet || StartService || NoAppWin;
        }
    }
}
