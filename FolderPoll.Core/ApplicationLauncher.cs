using System;
using System.Diagnostics;
using System.IO;
using System.Security;

namespace FolderPoll.Core
{
    /// <summary>
    /// Starts programs, as the current account or as the given one.
    /// </summary>
    internal class ApplicationLauncher : IApplicationLauncher
    {
        public bool Launch(ILogWriter logWriter, string application, string arguments, string domain, string userName, string password)
            => Start(logWriter, application, arguments, domain, userName, password);

        public bool LaunchInteractively(ILogWriter logWriter, string application, string arguments)
            => Start(logWriter, application, arguments, null, null, null);

        public bool LaunchInteractively(ILogWriter logWriter, string application, string arguments, string domain, string userName, string password)
            => Start(logWriter, application, arguments, domain, userName, password);

        /// <summary>
        /// Starts the application; an application that is no file is read as a whole command line, the program first.
        /// </summary>
        private static bool Start(ILogWriter logWriter, string application, string arguments, string domain, string userName, string password)
        {
            // Only a call without arguments whose application is not an existing file is split, so
            // an existing path that contains spaces is always started as a whole.
            if (string.IsNullOrEmpty(arguments) && !File.Exists(application))
            {
                var command = application.Trim();
                // A quoted program ends at the next quote and an unquoted one at the first space.
                // For example "\"C:\\My Tools\\run.exe\" -a b" gives application C:\My
                // Tools\run.exe with arguments "-a b".
                var end = command.StartsWith("\"") ? command.IndexOf('"', 1) : command.IndexOf(' ');
                // With no closing quote or no space, the whole trimmed command becomes the
                // application and the arguments stay empty.
                application = end < 0 ? command : command.Substring(0, end).Trim('"');
                arguments = end < 0 ? string.Empty : command.Substring(end + 1).Trim();
            }

            // UseShellExecute must be false for Process.Start to use UserName, Domain and
            // Password.
            var startInfo = new ProcessStartInfo(application, arguments ?? string.Empty) { UseShellExecute = false };
            if (!string.IsNullOrEmpty(userName))
            {
                startInfo.UserName = userName;
                startInfo.Domain = domain;
                startInfo.Password = new SecureString();
                // A null password is sent as an empty one.
                foreach (var c in password ?? string.Empty)
                {
                    startInfo.Password.AppendChar(c);
                }
            }

            logWriter.WriteLog($"Starting \"{application}\" with arguments \"{startInfo.Arguments}\".");
            // The returned process handle is disposed at once; the started program keeps running.
            // False only means Process.Start returned no process.
            using (var process = Process.Start(startInfo))
            {
                return process != null;
            }
        }
    }

    /// <summary>
    /// Reads the print commands that the registry holds for file extensions.
    /// </summary>
    public static class PrintHelper
    {
        /// <summary>
        /// Gets the print command of the extension's file type, with "%1" standing for the file.
        /// </summary>
        /// <param name="extension">The extension, with its dot.</param>
        /// <param name="error">Why no command was found, or <c>null</c>.</param>
        public static string GetPrintOperationFromRegistry(string extension, out string error)
        {
            error = null;
            using (var extensionKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(extension ?? string.Empty))
            {
                // The default value of the extension key names its file type, whose print verb
                // command lives under that type's shell\print\command key.
                var fileType = extensionKey?.GetValue(string.Empty) as string;
                if (!string.IsNullOrEmpty(fileType))
                {
                    using (var commandKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(fileType + @"\shell\print\command"))
                    {
                        if (commandKey?.GetValue(string.Empty) is string command && !string.IsNullOrEmpty(command))
                            return command;
                    }
                }
            }

            // Reached when the extension key, its file type or a non-empty command is missing.
            error = $"No print command is registered for the \"{extension}\" file type; the file was not printed.";
            return null;
        }
    }
}
