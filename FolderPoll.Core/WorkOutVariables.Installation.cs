using Microsoft.Win32;

namespace FolderPoll.Core
{
    public static partial class WorkOutVariables
    {
        /// <summary>Gets whether WorkOut is installed: its type library is registered.</summary>
        public static bool IsInstalled
        {
            get
            {
                // Only whether the key exists counts; InstallationFolder opens the same key to
                // read its default value.
                using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Classes\\TypeLib\\{99FB04C2-D116-11D4-8448-0050DAE00239}\\1.0\\0\\win32"))
                {
                    return key != null;
                }
            }
        }
    }
}
