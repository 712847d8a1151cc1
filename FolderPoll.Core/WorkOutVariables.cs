/*
 * Finds a product's folders by reading registry values. IsInitialized checks a per-user ProductID.
 * ProtocolsFolder requires it and builds a protocols path from a machine-wide data directory,
 * falling back to a per-user one. InstallationFolder and MRunResPath require IsInstalled and
 * derive their paths from a registered type library location, with TrimRight removing the DLL file
 * name.
 */
#region

using System;
using System.IO;
using Microsoft.Win32;
using NormeRex.Common;
using FolderPoll.Shared;

#endregion

namespace FolderPoll.Core
{
    public static partial class WorkOutVariables
    {
        #region Public Properties

        public static bool IsInitialized
        {
            get
            {
                // Any ProductID other than 0 counts as initialized. The result is unboxed to int,
                // so the cast only succeeds when the value read is an integer.
                return (int)RegistryHelper.GetRegistryValueEx(
                    @"HKEY_CURRENT_USER\SOFTWARE\Dazdaq\Manta",
                    "ProductID",
                    0
                ) != 0;
            }
        }

        public static string ProtocolsFolder
        {
            get
            {
                if (!IsInitialized)
                {
                    throw new InvalidOperationException(
                        "WorkOut is not initialized, protocols folder cannot be found.");
                }

                var parentDataDir =
                    (string)RegistryHelper.GetRegistryValueEx(
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\Dazdaq\Manta",
                        "ParentDataDirAllUsers",
                        string.Empty
                    );

                // The machine-wide directory takes priority over the per-user ParentDataDir read
                // below, and both null and empty fall through to it. For example D:\Data becomes
                // D:\Data\NormeRex\Protocols.
                if (!string.IsNullOrEmpty(parentDataDir))
                {
                    return Path.Combine(
                        parentDataDir.TrimEnd(CharArrayFactory.Create(1)),
                        @"NormeRex\Protocols"
                    );
                }

                parentDataDir =
                    (string)RegistryHelper.GetRegistryValueEx(
                        @"HKEY_CURRENT_USER\SOFTWARE\Dazdaq\Manta",
                        "ParentDataDir",
                        string.Empty
                    );

                // When neither registry value is set this returns null rather than throwing, so
                // callers must check the result.
                return !string.IsNullOrEmpty(parentDataDir)
                    ? Path.Combine(parentDataDir.TrimEnd(CharArrayFactory.Create(1)), @"NormeRex\Protocols")
                    : null;
            }
        }

        public static string InstallationFolder
        {
            get
            {
                if (!IsInstalled)
                {
                    throw new InvalidOperationException(
                        "WorkOut is not installed, instalation folder does not exist.");
                }

                using var key = Registry.LocalMachine
                    .OpenSubKey("SOFTWARE\\Classes\\TypeLib\\{99FB04C2-D116-11D4-8448-0050DAE00239}\\1.0\\0\\win32");

                // A missing type library key yields null instead of an exception, even though the
                // IsInstalled check passed.
                if (key == null)
                {
                    return null;
                }

                var value = key.GetValue(RegistryValueNames.Default);

                // The default value holds the registered DLL path, and removing the file name
                // leaves its folder, e.g. C:\App\MAdmin.dll becomes C:\App.
                return value != null ? value.ToString().TrimRight("\\MAdmin.dll") : null;
            }
        }

        #endregion

        #region Internal Helpers

        /// <summary>
        /// Removes one trailing occurrence of trim, or returns str unchanged if it does not end
        /// with it. EndsWith with a string argument uses the current culture's comparison.
        /// </summary>
        private static string TrimRight(this string str, string trim)
        {
            return str.EndsWith(trim)
                ? str.Substring(0, str.Length - trim.Length)
                : str;
        }

        #endregion

        #region Additional Properties

        public static string MRunResPath
        {
            get
            {
                if (!IsInstalled)
                {
                    throw new InvalidOperationException(
                        "WorkOut is not installed, path to MRunRes.exe does not exist.");
                }

                // InstallationFolder can return null, and in that case Path.Combine throws
                // ArgumentNullException.
                return Path.Combine(InstallationFolder, "MRunRes.exe");
            }
        }

        #endregion
    }
}
