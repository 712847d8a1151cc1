// Stand-in for the maker's NormeRex.Common desktop helpers that the FolderPoll Manager calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace NormeRex.Common
{
    /// <summary>Checks file paths.</summary>
    public static class FilePathHelper
    {
        /// <summary>Tells whether the path is a valid file path.</summary>
        /// <param name="path">The path.</param>
        /// <param name="allowRelative">Whether a relative path (or a plain file name) is valid.</param>
        /// <param name="requireFileName">Whether the path must name a file.</param>
        /// <param name="error">Why the path is not valid.</param>
        public static bool TryValidateFilePath(string path, bool allowRelative, bool requireFileName, out string error)
        {
            error = null;
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                error = "The path is empty or contains invalid characters.";
            else if (requireFileName && (string.IsNullOrEmpty(Path.GetFileName(path)) || Path.GetFileName(path).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))
                error = "The path does not name a valid file.";
            else if (!allowRelative && !Path.IsPathRooted(path))
                error = "The path is not a full path.";
            return error == null;
        }
    }

    /// <summary>Collection helpers.</summary>
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}

namespace NormeRex.Common.Desktop.Configuration
{
    /// <summary>The administration data of NormeRex Desktop.</summary>
    public class AdminData
    {
        /// <summary>Gets the folder of the analysis protocols.</summary>
        public string ProtocolsFolderPath => NormeRexDesktopVariables.ProtocolsFolder;
    }

    /// <summary>The configuration of the NormeRex application that runs.</summary>
    public static class NormeRexConfigurationManager
    {
        /// <summary>Gets the version of the application.</summary>
        public static Version GetNormeRexVersion() => (Assembly.GetEntryAssembly() ?? typeof(NormeRexConfigurationManager).Assembly).GetName().Version;

        /// <summary>Writes the machine, user and application version to the log.</summary>
        public static void WriteMADInfoInLog()
        {
            Logger.Write.InfoFormat("Machine: {0}; user: {1}\\{2}; application version: {3}.",
                Environment.MachineName, Environment.UserDomainName, Environment.UserName, GetNormeRexVersion());
        }
    }
}
