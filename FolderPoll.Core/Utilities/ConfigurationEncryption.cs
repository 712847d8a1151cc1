using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace FolderPoll.Core.Utilities
{
    /// <summary>
    /// The FolderPoll settings shared by the Manager and the service.
    /// </summary>
    public static class NormeRexFolderPollVariables
    {
        /// <summary>Gets or sets whether the configuration file is stored encrypted.</summary>
        public static bool EncryptConfiguration
        {
            // A missing key or value, or a value that is not a DWORD, reads as false.
            get => Registry.GetValue(RegistrySettings.KeyPath, nameof(EncryptConfiguration), 0) is int value && value != 0;
            set => Registry.SetValue(RegistrySettings.KeyPath, nameof(EncryptConfiguration), value ? 1 : 0, RegistryValueKind.DWord);
        }
    }

    /// <summary>
    /// Encrypts text for this machine (DPAPI, machine scope), as base64.
    /// </summary>
    public static class StringCipher
    {
        /// <summary>
        /// Machine scope: any account on this machine can decrypt the result, but another machine
        /// cannot. text must not be null.
        /// </summary>
        public static string Encrypt(string text, Encoding encoding)
        {
            return Convert.ToBase64String(ProtectedData.Protect(encoding.GetBytes(text), null, DataProtectionScope.LocalMachine));
        }

        public static string Decrypt(string text, Encoding encoding)
        {
            // Base64 that is not valid throws FormatException, and data protected on another
            // machine throws CryptographicException. encoding must match the one used to encrypt.
            return encoding.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.LocalMachine));
        }
    }
}
