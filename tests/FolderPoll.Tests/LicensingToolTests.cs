/*
 * Runs Licensing.SettingsAccess.exe under mono, as a separate process. Its single argument is a
 * JSON record encrypted with ProtectedData at local-machine scope and then base64-encoded. The
 * tests check the registry values the tool writes, the folder it creates under
 * CommonApplicationData, and its exit code on bad input.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace FolderPoll.Tests
{
    public class LicensingToolTests
    {
        /// <summary>
        /// A registry key reserved for these tests; the tool writes its values here.
        /// </summary>
        private const string KeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\NormeRex\LicensingToolTests";

        private static readonly string LicensingFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"NormeRex\Licensing");

        /// <summary>Runs the tool as its users do, with the argument made from the record's JSON.</summary>
        private static int RunTool(string argument)
        {
            // The tool is expected next to the test assembly in the base directory.
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Licensing.SettingsAccess.exe");
            using (var process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" \"{argument}\"") { UseShellExecute = false }))
            {
                // The exit code is read only after the process has ended.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// The JSON is encrypted as UTF-8 bytes, with no extra entropy.
        /// </summary>
        private static string Protect(string json) =>
            Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(json), null, DataProtectionScope.LocalMachine));

        [Fact]
        public void Tool_WritesTheDwordAndBinaryValuesOfItsArgument()
        {
            // Backslashes in the key path are doubled so the JSON string holds the path unchanged.
            var escapedPath = KeyPath.Replace(@"\", @"\\");
            // valueJson is itself JSON nested as a string, so its quotes are escaped twice.
            RunTool(Protect($"{{\"path\":\"{escapedPath}\",\"key\":\"Seats\",\"valueType\":\"Dword\",\"valueJson\":\"{{\\\"Value\\\":7}}\"}}"));
            RunTool(Protect($"{{\"path\":\"{escapedPath}\",\"key\":\"Blob\",\"valueType\":\"Binary\",\"valueJson\":\"{{\\\"Value\\\":\\\"AQID\\\"}}\"}}"));

            Assert.Equal(7, Registry.GetValue(KeyPath, "Seats", null));
            Assert.Equal(new byte[] { 1, 2, 3 }, Registry.GetValue(KeyPath, "Blob", null));
            Assert.True(Directory.Exists(LicensingFolder));
        }

        [Fact]
        public void Tool_WithAMalformedArgument_FailsBeforeItsStorageStep()
        {
            if (Directory.Exists(LicensingFolder))
                Directory.Delete(LicensingFolder);
            // A string that is not valid base64 must make the tool exit with 255.
            Assert.Equal(255, RunTool("not base64"));
            // The tool must fail before it creates the licensing folder.
            Assert.False(Directory.Exists(LicensingFolder));
        }
    }
}
