/*
 * Gives each test its own temporary folder tree and a config file, started through the same
 * FolderPollContract the service uses. It also provides helpers to drop files, create recording
 * shell scripts and wait for conditions. The assembly attribute makes tests run one at a time,
 * since they share static settings and registry keys.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FolderPoll.Core;
using FolderPoll.WCF;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FolderPoll.Tests
{
    /// <summary>
    /// A temporary polled folder, its target folder and config file, and the service contract polling them.
    /// </summary>
    internal sealed class PollFolder : IDisposable
    {
        public PollFolder()
        {
            // A GUID in "N" form keeps folders from separate instances apart.
            Root = Path.Combine(Path.GetTempPath(), "folderpoll-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Source);
            Directory.CreateDirectory(Target);
        }

        public string Root { get; }

        public string Source => Path.Combine(Root, "in");

        public string Target => Path.Combine(Root, "out");

        public string LogFile => Path.Combine(Root, "poll.log");

        public FolderPollContract Contract { get; private set; }

        /// <summary>Writes the config with the given Poll elements and starts polling it, as the service does.</summary>
        public FolderPollContract Start(string polls, bool? storedState = true)
        {
            var path = Path.Combine(Root, "config.xml");
            // The {in}, {out} and {root} placeholders in the poll XML become this instance's
            // folders. Logging goes to poll.log.
            File.WriteAllText(path, $"<FolderPoll Log=\"true\" LogFilePath=\"{LogFile}\">{polls.Replace("{in}", Source).Replace("{out}", Target).Replace("{root}", Root)}</FolderPoll>");
            // The stored service state is written before Init, which starts the polling.
            RegistrySettings.ServiceState = storedState;
            Contract = new FolderPollContract(new FolderPollContainer());
            Contract.Init(path);
            return Contract;
        }

        public string Drop(string name, string content = "data", string folder = null)
        {
            var path = Path.Combine(folder ?? Source, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>Writes an executable script that appends its arguments, one line a call, to <paramref name="name" />.out.</summary>
        public string Script(string name, int exitCode = 0)
        {
            var path = Path.Combine(Root, name);
            // Each call appends its arguments as one line to name.out and then exits with
            // exitCode.
            File.WriteAllText(path, $"#!/bin/sh\necho \"$@\" >> \"{path}.out\"\nexit {exitCode}\n");
            // The script must be executable before any operation launches it.
            Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
            return path;
        }

        /// <summary>
        /// Returns null if the .out file does not appear within the default wait.
        /// </summary>
        public string ScriptOutput(string name) => WaitFor(() => File.Exists(Path.Combine(Root, name + ".out")))
            ? File.ReadAllText(Path.Combine(Root, name + ".out")) : null;

        /// <summary>
        /// Checks the condition every 100 ms and returns true as soon as it holds, or false once
        /// more than seconds have passed. The condition is always checked at least once.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        public void Dispose()
        {
            // Polling is shut down before the folder is deleted.
            Contract?.Shutdown();
            try
            {
                // If deletion fails with an IOException, the folder is simply left in place.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
