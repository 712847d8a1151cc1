using System.IO;
using System.Linq;
using FolderPoll.Core;
using FolderPoll.Core.Utilities;
using FolderPoll.Manager.Data;
using Xunit;

namespace FolderPoll.Tests
{
    /// <summary>
    /// The configuration model of the Manager's window and command line, on the service's configuration file.
    /// </summary>
    public class ManagerConfigurationTests
    {
        private static FolderPollConfiguration Open(PollFolder folder, string polls = null)
        {
            var path = Path.Combine(folder.Root, "config.xml");
            if (polls != null)
                File.WriteAllText(path, $"<FolderPoll Log=\"true\" LogFilePath=\"{folder.LogFile}\">{polls}</FolderPoll>");
            RegistrySettings.ConfigPath = path;
            return new FolderPollConfiguration(new FolderPollContainer());
        }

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
                var configuration = Open(folder, "<Poll Folder=\"a\" Name=\"first\"><NewFile Filter=\"*.txt\" /></Poll><Poll Folder=\"b\"><NewFile Filter=\"*.csv\" /></Poll>");
                Assert.True(configuration.Exists);
                Assert.Equal(new[] { "first", null }, configuration.Polls.Select(poll => poll.Name));
                Assert.True(configuration.IsLogEnabled);
                Assert.Equal(folder.LogFile, configuration.LogFilePath);
                Assert.False(configuration.HasChanges);
            }
        }

        [Fact]
        public void AddReplaceRemove_ThenSubmitChanges_WriteAConfigurationTheServicePollsFrom()
        {
            using (var folder = new PollFolder())
            {
                var configuration = Open(folder);
                Assert.False(configuration.Exists);
                var removed = CopyPoll(configuration, folder, "*.old");
                var replaced = CopyPoll(configuration, folder, "*.tmp");
                configuration.AddPoll(removed);
                configuration.AddPoll(replaced);
                configuration.ReplacePoll(replaced, CopyPoll(configuration, folder, "*.txt"));
                configuration.RemovePoll(removed);
                Assert.True(configuration.HasChanges);

                configuration.SubmitChanges();
                Assert.False(configuration.HasChanges);
                Assert.Equal("*.txt", Open(folder).Polls.Single().NewFile.Filter);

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
                NormeRexFolderPollVariables.EncryptConfiguration = true;
                try
                {
                    configuration.SubmitChanges();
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
                var configuration = Open(folder, "");
                Assert.False(configuration.ValidateFolderPoll(true, out var message));
                Assert.Equal("There are no polls in current configuration.", message);

                var poll = CopyPoll(configuration, folder, "*.txt");
                configuration.AddPoll(poll);
                Assert.False(configuration.ValidateFolderPoll(false, out message));
                Assert.Equal("The configuration has some unsaved changes.", message);
                Assert.True(configuration.ValidateFolderPoll(true, out message));

                poll.NewFile.Copy = null;
                Assert.False(configuration.ValidateFolderPoll(true, out message));
                poll.NewFile.Copy = new FolderPollPollNewFileCopy { TargetFolder = folder.Target };
                poll.NewFile.Filter = "a|b";
                Assert.False(configuration.ValidateFolderPoll(true, out message));
                Assert.Equal("Current poll configuration is not valid. Please review it and try again.", message);
            }
        }

        [Fact]
        public void Delete_RemovesTheFileAndThePolls()
        {
            using (var folder = new PollFolder())
            {
                var configuration = Open(folder, "<Poll Folder=\"a\"><NewFile Filter=\"*.txt\" /></Poll>");
                string changedTo = null;
                configuration.ConfigurationChanged += (sender, e) => changedTo = e.XmlConfiguration;
                configuration.Delete();
                Assert.False(File.Exists(configuration.Path));
                Assert.Empty(configuration.Polls);
                Assert.Equal(string.Empty, changedTo);
            }
        }
    }
}
