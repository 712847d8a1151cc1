/*
 * Runs the polls of one configuration file. Init must come first: it loads the file through the
 * disk operations manager and sets up the poll log, and Run does nothing until a configuration is
 * loaded. Run creates a FolderWatcher for each enabled poll, and Stop disposes them all. Both lock
 * the watcher list, so they never interleave, and repeated Run calls while polling are ignored.
 */
using System;
using System.Collections.Generic;
using Unity;

namespace FolderPoll.Core
{
    /// <summary>
    /// Polls the folders of a configuration file: one <see cref="FolderWatcher" /> per enabled poll.
    /// </summary>
    public class FolderPollService : IDisposable
    {
        private readonly IUnityContainer _container;
        private readonly IDiskOperationsManager _diskOperationsManager;
        private readonly ILogWriter _logWriter;
        private readonly List<FolderWatcher> _watchers = new List<FolderWatcher>();
        private FolderPoll _configuration;

        public FolderPollService(IUnityContainer container, IDiskOperationsManager diskOperationsManager, ILogWriter logWriter)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _diskOperationsManager = diskOperationsManager ?? throw new ArgumentNullException(nameof(diskOperationsManager));
            _logWriter = logWriter ?? throw new ArgumentNullException(nameof(logWriter));
        }

        /// <summary>Gets whether the polls are running.</summary>
        public bool IsPolling { get; private set; }

        /// <summary>Loads the configuration file and sets up its poll log.</summary>
        /// <exception cref="InvalidOperationException">The configuration cannot be read.</exception>
        public void Init(string configPath)
        {
            var configuration = _diskOperationsManager.DeserializeFolderPollFromFile(configPath, out var error);
            // On failure the error goes to the service log, and any previous configuration stays
            // in place, since it is replaced only after a successful read.
            if (configuration == null)
            {
                ServiceLogger.Write.Error(error);
                throw new InvalidOperationException(error);
            }

            _configuration = configuration;
            _logWriter.Init(configuration.LogFilePath, configuration.Log, true);
            Log($"Configuration \"{configPath}\" loaded with {configuration.Poll?.Length ?? 0} polls.");
        }

        /// <summary>Starts watching the folders of the enabled polls.</summary>
        public void Run()
        {
            lock (_watchers)
            {
                if (IsPolling || _configuration == null)
                    return;

                var polls = _configuration.Poll ?? new FolderPollPoll[0];
                for (var index = 0; index < polls.Length; index++)
                {
                    // Disabled polls are skipped, but the index still advances, so poll numbers
                    // follow the file: with the second poll disabled, the third is still #3.
                    if (!polls[index].IsEnable)
                        continue;

                    // A poll that fails to start is logged and the rest still start; IsPolling
                    // becomes true even if every poll failed.
                    try
                    {
                        _watchers.Add(new FolderWatcher(_container, polls[index], _configuration.Security, index + 1));
                    }
                    catch (Exception ex)
                    {
                        Log($"Poll #{index + 1} on \"{polls[index].Folder}\" could not be started: {(ex.InnerException ?? ex).Message}");
                    }
                }

                IsPolling = true;
                Log("Polling started.");
            }
        }

        /// <summary>Stops watching the folders.</summary>
        public void Stop()
        {
            lock (_watchers)
            {
                // Calling Stop when not polling just clears an empty list and logs nothing.
                _watchers.ForEach(watcher => watcher.Dispose());
                _watchers.Clear();
                if (IsPolling)
                    Log("Polling stopped.");
                IsPolling = false;
            }
        }

        public void Dispose() => Stop();

        private void Log(string message)
        {
            _logWriter.WriteLog(message);
            ServiceLogger.Write.Info(message);
        }
    }
}
