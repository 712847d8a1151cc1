/*
 * Tests the Manager's FolderPollConfiguration model against a config file kept in a PollFolder,
 * and reaches internal Manager types (EntryPoint, view models, operation editors) by reflection.
 * Open sets RegistrySettings.ConfigPath before building each configuration, so every configuration
 * and view model reads that file. The tests change static state — ConfigPath, ServiceState, the
 * encryption flag and registry values. Only the encryption flag and the desktop registry values
 * are reset in finally blocks.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using FolderPoll.Core;
using FolderPoll.Core.Utilities;
using FolderPoll.Manager.Data;
using Microsoft.Win32;
using Unity;
using Xunit;

namespace FolderPoll.Tests
{
    /// <summary>
    /// The configuration model of the Manager's window and command line, on the service's configuration file.
    /// </summary>
    public class ManagerConfigurationTests
    {
        /// <summary>
        /// When polls is null the file is left as it is. Reopening a folder therefore reads
        /// whatever an earlier SubmitChanges wrote, or finds no file.
        /// </summary>
        private static FolderPollConfiguration Open(PollFolder folder, string polls = null)
        {
            var path = Path.Combine(folder.Root, "config.xml");
            if (polls != null)
                File.WriteAllText(path, $"<FolderPoll Log=\"true\" LogFilePath=\"{folder.LogFile}\">{polls}</FolderPoll>");
            // The static path is set before the configuration is constructed, so the new instance
            // reads this file.
            RegistrySettings.ConfigPath = path;
            return new FolderPollConfiguration(new FolderPollContainer());
        }

        /// <summary>
        /// This relies on CreatePoll returning a poll whose NewFile is already set, because Filter
        /// and Copy are assigned without a null check.
        /// </summary>
        private static FolderPollPoll CopyPoll(FolderPollConfiguration configuration, PollFolder folder, string filter)
        {
            var poll = configuration.CreatePoll();
            poll.Folder = folder.Source;
            poll.NewFile.Filter = filter;
            poll.NewFile.Copy = new FolderPollPollNewFileCopy { TargetFolder = folder.Target };
            return poll;
        }

        [Fact]
        public void Load_ReadsThePollsOfTheServiceConfiguration()
        {
            using (var folder = new PollFolder())
            {
                // The second poll has no Name attribute, so its Name reads back as null.
                var configuration = Open(folder, "<Poll Folder=\"a\" Name=\"first\"><NewFile Filter=\"*.txt\" /></Poll><Poll Folder=\"b\"><NewFile Filter=\"*.csv\" /></Poll>");
                Assert.True(configuration.Exists);
                Assert.Equal(new[] { "first", null }, configuration.Polls.Select(poll => poll.Name));
                Assert.True(configuration.IsLogEnabled);
                Assert.Equal(folder.LogFile, configuration.LogFilePath);
                // A configuration that was just loaded reports no changes.
                Assert.False(configuration.HasChanges);
            }
        }

        [Fact]
        public void AddReplaceRemove_ThenSubmitChanges_WriteAConfigurationTheServicePollsFrom()
        {
            using (var folder = new PollFolder())
            {
                // The folder is fresh and Open writes nothing, so no file exists yet.
                var configuration = Open(folder);
                Assert.False(configuration.Exists);
                var removed = CopyPoll(configuration, folder, "*.old");
                var replaced = CopyPoll(configuration, folder, "*.tmp");
                configuration.AddPoll(removed);
                configuration.AddPoll(replaced);
                // After the replace and the remove, the only poll left is the *.txt one.
                configuration.ReplacePoll(replaced, CopyPoll(configuration, folder, "*.txt"));
                configuration.RemovePoll(removed);
                Assert.True(configuration.HasChanges);

                // SubmitChanges writes the file and clears HasChanges.
                configuration.SubmitChanges();
                Assert.False(configuration.HasChanges);
                // Reopening reads the file from disk, which shows what was written.
                Assert.Equal("*.txt", Open(folder).Polls.Single().NewFile.Filter);

                // The stored service state is set to true before Init, then the contract polls the
                // file that was just submitted.
                RegistrySettings.ServiceState = true;
                var contract = new FolderPoll.WCF.FolderPollContract(new FolderPollContainer());
                contract.Init(configuration.Path);
                folder.Drop("new.txt");
                Assert.True(PollFolder.WaitFor(() => File.Exists(Path.Combine(folder.Target, "new.txt"))));
                contract.Shutdown();
            }
        }

        [Fact]
        public void EncryptedConfiguration_IsNotPlainXml_AndStillLoads()
        {
            using (var folder = new PollFolder())
            {
                var configuration = Open(folder);
                configuration.AddPoll(CopyPoll(configuration, folder, "*.txt"));
                // The encryption flag is static and shared, so the finally block turns it off
                // again even if an assertion fails.
                NormeRexFolderPollVariables.EncryptConfiguration = true;
                try
                {
                    configuration.SubmitChanges();
                    // On disk the file no longer contains the XML root, while ToString still
                    // returns the plain XML.
                    Assert.DoesNotContain("<FolderPoll", File.ReadAllText(configuration.Path));
                    Assert.Contains("<FolderPoll", configuration.ToString());
                    Assert.Equal("*.txt", Open(folder).Polls.Single().NewFile.Filter);
                }
                finally
                {
                    NormeRexFolderPollVariables.EncryptConfiguration = false;
                }
            }
        }

        [Fact]
        public void ValidateFolderPoll_RefusesUnsavedChanges_NoPolls_AndInvalidPolls()
        {
            using (var folder = new PollFolder())
            {
                // An empty string writes a FolderPoll element with no polls.
                var configuration = Open(folder, "");
                // Passing true as the first argument lets unsaved changes pass the check. Even
                // then, a config with no polls is refused.
                Assert.False(configuration.ValidateFolderPoll(true, out var message));
                Assert.Equal("There are no polls in current configuration.", message);

                var poll = CopyPoll(configuration, folder, "*.txt");
                configuration.AddPoll(poll);
                // With false, the unsaved poll makes validation fail before the poll itself is
                // checked.
                Assert.False(configuration.ValidateFolderPoll(false, out message));
                Assert.Equal("The configuration has some unsaved changes.", message);
                Assert.True(configuration.ValidateFolderPoll(true, out message));

                // A poll with no operation is invalid.
                poll.NewFile.Copy = null;
                Assert.False(configuration.ValidateFolderPoll(true, out message));
                poll.NewFile.Copy = new FolderPollPollNewFileCopy { TargetFolder = folder.Target };
                // A filter containing "|" is invalid and produces the generic message checked
                // below.
                poll.NewFile.Filter = "a|b";
                Assert.False(configuration.ValidateFolderPoll(true, out message));
                Assert.Equal("Current poll configuration is not valid. Please review it and try again.", message);
            }
        }

        private static readonly Assembly Manager = typeof(FolderPollConfiguration).Assembly;

        /// <summary>
        /// The lookup covers public and non-public, static and instance methods. Static methods are
        /// called with a null target.
        /// </summary>
        private static object Call(Type type, object target, string method, params object[] arguments) =>
            type.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(target, arguments);

        private static object Get(object target, string property) => target.GetType().GetProperty(property).GetValue(target);

        [Fact]
        public void AddSnippet_KeepsAnUnreadableConfiguration_AndMergesPollsWithoutANewFileSection()
        {
            using (var folder = new PollFolder())
            {
                Open(folder, "<Poll Folder=\"a\"><NewFile Filter=\"*.txt\" /></Poll>");
                var entryPoint = Manager.GetType("FolderPoll.Manager.EntryPoint");
                // The null is wrapped in an object array so it is passed as the single argument,
                // not as the argument list.
                var current = (FolderPoll.Core.FolderPoll)Call(entryPoint, null, "TryReadCurrentConfig", new object[] { null });
                // A NewFile-less poll for folder b is added to the loaded poll for folder a.
                current.Poll = current.Poll.Concat(new[] { new FolderPollPoll { Folder = "b" } }).ToArray();
                // The snippet repeats b, again without NewFile, and a, with its filter in
                // different case.
                var snippet = new FolderPoll.Core.FolderPoll { Poll = new[] { new FolderPollPoll { Folder = "b" }, new FolderPollPoll { Folder = "a", NewFile = new FolderPollPollNewFile { Filter = "*.TXT" } } } };
                Call(entryPoint, null, "MergePollingSettings", current, snippet);
                // After the merge, the list holds only the snippet's own poll objects, a before b,
                // with no duplicates. The *.TXT poll has replaced the loaded *.txt one.
                Assert.Equal(new[] { snippet.Poll[1], snippet.Poll[0] }, current.Poll);

                // The config is truncated so its XML cannot be read.
                File.WriteAllText(RegistrySettings.ConfigPath, "<FolderPoll><Poll");
                // An unreadable file yields null rather than an exception.
                Assert.Null(Call(entryPoint, null, "TryReadCurrentConfig", new object[] { null }));
            }
        }

        [Fact]
        public void ConfigurationViewModel_KeepsTheCustomLogFileItLoads()
        {
            using (var folder = new PollFolder())
            {
                Open(folder, "<Poll Folder=\"a\"><NewFile Filter=\"*.txt\" /></Poll>");
                // The Manager's own container is created by reflection, and the view model is
                // resolved from it.
                var container = (IUnityContainer)Activator.CreateInstance(Manager.GetType("FolderPoll.Manager.FolderPollManagerUnityContainer"));
                // The view model loads the config from the ConfigPath that Open set.
                var viewModel = container.Resolve(Manager.GetType("CastHelpers.PollConfigurationViewModel"));
                Assert.Equal(folder.LogFile, Get(viewModel, "LogFilePath"));
                Assert.Equal(true, Get(viewModel, "IsCustomLogEnabled"));
            }
        }

        [Fact]
        public void AnalysisOperation_KeepsASpecifiedNonInteractiveLaunch_AndReportsAnIllegalProtocolPath()
        {
            // Installation and data folders are pointed at the temporary root. The finally block
            // deletes both values again.
            const string desktopKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\NormeRex\Desktop";
            using (var folder = new PollFolder())
            {
                Registry.SetValue(desktopKey, "InstallationFolder", folder.Root);
                Registry.SetValue(desktopKey, "DataRoot", folder.Root);
                try
                {
                    // Interactive is false and InteractiveSpecified is true. Under the
                    // XmlSerializer *Specified convention, an explicit false is then written out
                    // instead of being dropped.
                    var launch = new FolderPollPollNewFileLaunchNormeRexAnalysis { Interactive = false, InteractiveSpecified = true, ProtocolFilePath = "p.assay-protocol", Username = "u", Password = "p" };
                    var poll = new FolderPollPoll { Folder = folder.Source, NewFile = new FolderPollPollNewFile { Filter = "*.xml", LaunchNormeRexAnalysis = launch } };
                    var container = (IUnityContainer)Activator.CreateInstance(Manager.GetType("FolderPoll.Manager.FolderPollManagerUnityContainer"));
                    // The editor is built from the poll, and it creates one operation view model
                    // per configured operation.
                    var editor = Activator.CreateInstance(Manager.GetType("CastHelpers.PollEditViewModel"), container, poll);
                    var operation = ((IEnumerable)Get(editor, "OperationViewModels")).Cast<object>().Single(o => o.GetType().Name == "LaunchAnalysisOperation");

                    // Saving back into the poll must not clear InteractiveSpecified.
                    Call(operation.GetType(), operation, "SaveToPoll", poll);
                    Assert.True(launch.InteractiveSpecified);

                    // A NUL character makes the path illegal.
                    operation.GetType().GetProperty("LaunchProtocolPath").SetValue(operation, "p\0.assay-protocol");
                    // The string indexer, read with the property name, returns an error text for
                    // the illegal path.
                    Assert.NotNull(operation.GetType().GetProperty("Item").GetValue(operation, new object[] { "LaunchProtocolPath" }));
                }
                finally
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\NormeRex\Desktop", true))
                    {
                        key.DeleteValue("InstallationFolder");
                        key.DeleteValue("DataRoot");
                    }
                }
            }
        }

        [Fact]
        public void Delete_RemovesTheFileAndThePolls()
        {
            using (var folder = new PollFolder())
            {
                // The config is loaded from a file with one poll, so Delete has both a file and a
                // poll to remove.
                var configuration = Open(folder, "<Poll Folder=\"a\"><NewFile Filter=\"*.txt\" /></Poll>");
                string changedTo = null;
                configuration.ConfigurationChanged += (sender, e) => changedTo = e.XmlConfiguration;
                // Delete removes the file, clears the polls and raises ConfigurationChanged.
                configuration.Delete();
                Assert.False(File.Exists(configuration.Path));
                Assert.Empty(configuration.Polls);
                // The event carries an empty XML string.
                Assert.Equal(string.Empty, changedTo);
            }
        }
    }
}
