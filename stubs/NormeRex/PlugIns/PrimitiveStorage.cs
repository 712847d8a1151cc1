// Stand-in for the maker's NormeRex.PlugIns.Configuration storage: named settings kept in the registry.
using Microsoft.Win32;

namespace NormeRex.PlugIns.Configuration
{
    /// <summary>Reads simple settings of one scope.</summary>
    public interface IPrimitiveStore
    {
        bool GetBool(string name, bool defaultValue);
    }

    /// <summary>The settings a plug-in can read.</summary>
    public interface IPrimitiveStorage
    {
        /// <summary>Gets the settings of the machine.</summary>
        IPrimitiveStore Machine { get; }
    }

    /// <summary>Settings kept as registry values (DWORD 0 or 1 for a flag).</summary>
    public class RegistryPrimitiveStore : IPrimitiveStore
    {
        private readonly string _keyPath;

        public RegistryPrimitiveStore(string keyPath)
        {
            _keyPath = keyPath;
        }

        public bool GetBool(string name, bool defaultValue)
        {
            return Registry.GetValue(_keyPath, name, null) is int value ? value != 0 : defaultValue;
        }
    }

    /// <summary>The storage of NormeRex Desktop: machine settings under HKLM\SOFTWARE\NormeRex\Settings.</summary>
    public class RegistryPrimitiveStorage : IPrimitiveStorage
    {
        public IPrimitiveStore Machine { get; } = new RegistryPrimitiveStore(@"HKEY_LOCAL_MACHINE\SOFTWARE\NormeRex\Settings");
    }
}
