/*
 * Drives FolderPollContract the way a client of the service would. In the main test, a poll
 * configuration copies new .txt files from {in} to {out}, and the contract must report Running,
 * copy dropped files, stop copying after Stop and copy again after Run, while
 * RegistrySettings.ServiceState follows each change. Other tests check that a stored stopped state
 * keeps polling off at start, that Run and Stop are harmless on a contract never started, that
 * folder access checks tell an existing folder from a missing one, and that ServiceActions returns
 * its error handler's value when no service answers.
 */
using System.IO;
using System.Threading;
using FolderPoll.Core;
using FolderPoll.WCF;
using NormeRex.Common;
using Xunit;

namespace FolderPoll.Tests
{
    public class ContractTests
    {
        /// <summary>
        /// The tests expect a .txt file dropped into the PollFolder to appear in its Target, so
        /// Start must put the folder's own paths in place of {in} and {out}.
        /// </summary>
        private const string CopyPoll = "<Poll Folder=\"{in}\"><NewFile Filter=\"*.txt\"><Copy TargetFolder=\"{out}\" /></NewFile></Poll>";

        [Fact]
        public void Init_StartsPolling_AndStopRunShutdownControlIt()
        {
            using (var folder = new PollFolder())
            {
                var contract = folder.Start(CopyPoll);
                Assert.True(contract.GetIsServiceRunning());
                Assert.Equal(ServiceStatus.Running, contract.GetServiceStatus());
                Assert.Equal(Path.Combine(folder.Root, "config.xml"), contract.GetConfigFilePath());

                folder.Drop("a.txt");
                Assert.True(PollFolder.WaitFor(() => File.Exists(Path.Combine(folder.Target, "a.txt"))));
                // The copy must also be logged under the file's name, not only performed.
                Assert.Contains("a.txt", File.ReadAllText(folder.LogFile));

                contract.Stop();
                Assert.False(contract.GetIsServiceRunning());
                // Stop also writes the stopped state to the registry; the next test shows that
                // this stored value decides whether a later start polls.
                Assert.False(RegistrySettings.ServiceState);
                folder.Drop("b.txt");
                // A file that is never copied cannot be waited for, so this fixed pause gives the
                // poller time to act. If the pause were too short, the check below could pass even
                // while polling went on.
                Thread.Sleep(3000);
                Assert.False(File.Exists(Path.Combine(folder.Target, "b.txt")));

                contract.Run();
                Assert.True(contract.GetIsServiceRunning());
                Assert.True(RegistrySettings.ServiceState);
                folder.Drop("c.txt");
                Assert.True(PollFolder.WaitFor(() => File.Exists(Path.Combine(folder.Target, "c.txt"))));

                contract.Shutdown();
                Assert.False(contract.GetIsServiceRunning());
            }
        }

        [Fact]
        public void Init_WithStoredStoppedState_DoesNotPoll()
        {
            using (var folder = new PollFolder())
            {
                // With false stored as the service state, starting the same configuration must
                // leave polling off.
                Assert.False(folder.Start(CopyPoll, storedState: false).GetIsServiceRunning());
            }
        }

        [Fact]
        public void RunAndStop_BeforeInit_DoNothing()
        {
            // The contract is built on a fresh container and never started, so Run and Stop have
            // no poll to act on.
            var contract = new FolderPollContract(new FolderPollContainer());
            contract.Run();
            contract.Stop();
            Assert.False(contract.GetIsServiceRunning());
        }

        [Fact]
        public void ValidateFolderAccess_TellsExistingFromMissingFolder()
        {
            using (var folder = new PollFolder())
            {
                var contract = new FolderPollContract(new FolderPollContainer());
                // A new ImpersonationSettings has UseImpersonation false, so the check runs as the
                // current user.
                Assert.True(contract.ValidateFolderAccess(new ImpersonationSettings(), folder.Source).IsValid);
                var missing = contract.ValidateFolderAccess(new ImpersonationSettings(), Path.Combine(folder.Root, "missing"));
                Assert.False(missing.IsValid);
                // The failure message must name the folder that was asked for.
                Assert.Contains("missing", missing.Message);
            }
        }

        [Fact]
        public void ServiceActions_WhenThePipeCannotBeReached_ReturnsOnError()
        {
            // No service answers in the test, so the call fails and the fallback's NonInstalled is
            // returned.
            Assert.Equal(ServiceStatus.NonInstalled,
                ServiceActions.ServiceFunction(contract => contract.GetServiceStatus(), ex => ServiceStatus.NonInstalled));
        }
    }
}
