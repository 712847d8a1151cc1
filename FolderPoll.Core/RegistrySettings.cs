using Microsoft.Win32;

namespace FolderPoll.Core
{
    /// <summary>
    /// The service settings kept in the registry.
    /// </summary>
    public static class RegistrySettings
    {
        internal const string KeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\NormeRex\FolderPoll";

        /// <summary>Gets or sets the configuration file the service polls with.</summary>
        public static string ConfigPath
        {
            // Reads null when the key or the value is missing.
            get => Registry.GetValue(KeyPath, nameof(ConfigPath), null) as string;
            // Null is stored as an empty string, so reading it back gives "" rather than null.
            set => Registry.SetValue(KeyPath, nameof(ConfigPath), value ?? string.Empty);
        }

        /// <summary>Gets or sets whether polling was left running; <c>null</c> when never stored.</summary>
        public static bool? ServiceState
        {
            // Only a DWORD value counts; any other kind reads as null, like a missing one.
            get => Registry.GetValue(KeyPath, nameof(ServiceState), null) is int state ? state != 0 : (bool?)null;
            // Both false and null store 0, so null reads back as false.
            set => Registry.SetValue(KeyPath, nameof(ServiceState), value == true ? 1 : 0, RegistryValueKind.DWord);
        }
    }
}
