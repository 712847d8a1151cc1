// Stand-in for the maker's NormeRex.Common.NormeRexDesktopVariables: where NormeRex Desktop is installed,
// read from the registry values this stand-in names (HKLM\SOFTWARE\NormeRex\Desktop: InstallationFolder, DataRoot).
using System.IO;
using Microsoft.Win32;

namespace NormeRex.Common
{
    public static class NormeRexDesktopVariables
    {
        private const string KeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\NormeRex\Desktop";

        /// <summary>Gets the installation folder of NormeRex Desktop, or <c>null</c>.</summary>
        public static string InstallationFolder => Registry.GetValue(KeyPath, "InstallationFolder", null) as string;

        /// <summary>Gets the path of the analysis application (MAnalysis.exe), or <c>null</c>.</summary>
        public static string AnalysisAppPath => InstallationFolder == null ? null : Path.Combine(InstallationFolder, "MAnalysis.exe");

        /// <summary>Gets the data root of NormeRex Desktop, or <c>null</c>.</summary>
        public static string DataRoot => Registry.GetValue(KeyPath, "DataRoot", null) as string;

        /// <summary>Gets whether the data root is set and exists.</summary>
        public static bool IsDataRootConfigured => !string.IsNullOrEmpty(DataRoot) && Directory.Exists(DataRoot);

        /// <summary>Gets the folder of the analysis protocols, or <c>null</c>.</summary>
        public static string ProtocolsFolder => DataRoot == null ? null : Path.Combine(DataRoot, "Protocols");
    }
}
