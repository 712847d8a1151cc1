/*
 * Launches the service under mono in the test output folder, which must hold its config file, and
 * expects licence failure messages and exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace FolderPoll.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void Service_StopsAtTheLicenceCheck_WithTheFailureExitCode()
        {
            var directory = AppDomain.CurrentDomain.BaseDirectory;
            Assert.True(File.Exists(Path.Combine(directory, "serviceConfig.xml")));

            var start = new ProcessStartInfo("mono", "FolderPoll.Service.exe")
            {
                WorkingDirectory = directory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                // Closing stdin gives the service end-of-input, so a console read cannot block it.
                process.StandardInput.Close();
                // Reading all output before waiting keeps a full pipe from stalling the child.
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));

                Assert.Equal(1, process.ExitCode);
                Assert.Contains("License validation was unsuccessful", output);
                Assert.Contains("Service will not be started.", output);
            }
        }
    }
}
