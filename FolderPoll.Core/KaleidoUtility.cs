using Microsoft.Win32;

namespace FolderPoll.Core
{
    /// <summary>
    /// Tells which Kaleido version is installed, from the Version value of its registry key.
    /// </summary>
    public static class KaleidoUtility
    {
        /// <summary>
        /// The Revvity key is read first, then the PerkinElmer key. A missing or non-string value
        /// gives an empty string, so every check is false.
        /// </summary>
        private static string InstalledVersion =>
            (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Revvity\Kaleido", "Version", null)
             ?? Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\PerkinElmer\Kaleido", "Version", null)) as string ?? string.Empty;

        /// <summary>
        /// This is a prefix match, so any version beginning "2.0" counts.
        /// </summary>
        public static bool IsKaleido20Installed() => InstalledVersion.StartsWith("2.0");

        public static bool IsKaleido30Installed() => InstalledVersion.StartsWith("3.0");

        public static bool IsKaleido40Installed() => InstalledVersion.StartsWith("4.0");

        public static bool IsKaleido41Installed() => InstalledVersion.StartsWith("4.1");
    }
}
