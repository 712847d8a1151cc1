// Stand-in for the maker's NormeRex.Common helpers that FolderPoll calls.
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;

namespace NormeRex.Common
{
    /// <summary>Reads registry values by their full key path.</summary>
    public static class RegistryHelper
    {
        public static object GetRegistryValueEx(string keyPath, string valueName, object defaultValue)
        {
            return Registry.GetValue(keyPath, valueName, defaultValue) ?? defaultValue;
        }
    }

    /// <summary>Well-known registry value names.</summary>
    public static class RegistryValueNames
    {
        /// <summary>The name of a key's default value.</summary>
        public const string Default = "";
    }

    /// <summary>Makes deep copies of serializable objects.</summary>
    public static class GenericCloneManager
    {
        public static T CreateCopy<T>(T source)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }

    /// <summary>Creates the character sets used to trim paths.</summary>
    public static class CharArrayFactory
    {
        /// <summary>Creates an array of <paramref name="count" /> backslashes.</summary>
        public static char[] Create(int count)
        {
            return new string('\\', count).ToCharArray();
        }
    }
}
