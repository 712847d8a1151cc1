// Stand-in for the helpers of the maker's licensing library (NormeRex.Desktop.Licensing.Common) that the
// licence settings tool calls: DPAPI decryption and registry records. They are no licence check and work for real.
using System.Security.Cryptography;
using Microsoft.Win32;

namespace NormeRex.Desktop.Licensing.Common
{
    /// <summary>The DPAPI scope data was protected with.</summary>
    public enum DpapiOptions
    {
        CurrentUser,
        LocalMachine
    }

    /// <summary>Decrypts data protected by DPAPI.</summary>
    public class DpapiHelper
    {
        private readonly DataProtectionScope _scope;

        private DpapiHelper(DataProtectionScope scope)
        {
            _scope = scope;
        }

        public static DpapiHelper Create(DpapiOptions options)
        {
            return new DpapiHelper(options == DpapiOptions.LocalMachine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser);
        }

        public byte[] Decrypt(byte[] data) => ProtectedData.Unprotect(data, null, _scope);
    }

    /// <summary>Writes registry values by their full key path.</summary>
    public static class RegistryHelper
    {
        public static void SetValue(string keyPath, string valueName, object value, RegistryValueKind kind)
        {
            Registry.SetValue(keyPath, valueName, value, kind);
        }
    }

    /// <summary>The kind of a registry record's value.</summary>
    public enum RegistryValueType
    {
        Dword,
        Binary
    }

    /// <summary>A registry value to write: its key path, name, kind and the JSON of its value.</summary>
    public class RegistryRecord
    {
        public string path;

        public string key;

        public RegistryValueType valueType;

        public string valueJson;
    }

    /// <summary>The JSON of a DWORD value.</summary>
    public class RegistryValueShort
    {
        public int Value { get; set; }
    }

    /// <summary>The JSON of a binary value.</summary>
    public class RegistryValueBinary
    {
        public byte[] Value { get; set; }
    }
}
