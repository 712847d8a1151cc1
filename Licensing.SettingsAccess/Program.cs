/*
 * Optionally writes one registry value described by an encrypted command-line argument, then makes
 * sure the NormeRex licensing folder under ProgramData exists and gives the built-in Users group
 * full control over its contents. Main runs SetRegistryValue first, and only when an argument is
 * given, then InitializeStorage, and turns any exception into exit code -1.
 */
using System;
using System.IO;
using System.Text;
using System.Security.AccessControl;
using System.Security.Principal;
using Newtonsoft.Json;
using NormeRex.Desktop.Licensing.Common;
using Microsoft.Win32;

namespace LicenseRegistrySetup
{
    class LicenseSetupProgram
    {
        private static int Main(string[] args)
        {
            try
            {
                // Only the first argument is read and any others are ignored. Storage setup runs
                // whether or not an argument is given.
                if (args.Length != 0)
                {
                    SetRegistryValue(args[0]);
                }
                InitializeStorage();
                return 0;
            }
            catch (Exception)
            {
                // A failure in decoding, decrypting, parsing or changing access rules all end
                // here, and the exception details are discarded.
                return -1;
            }
        }

        private static void SetRegistryValue(string base64EncodedEncryptedValue)
        {
            // The argument is Base64 text, which is decoded to bytes, decrypted through
            // DpapiHelper with the LocalMachine option, read as UTF-8 and parsed as a JSON
            // RegistryRecord.
            var reg = JsonConvert.DeserializeObject<RegistryRecord>(Encoding.UTF8.GetString(DpapiHelper.Create(DpapiOptions.LocalMachine).Decrypt(Convert.FromBase64String(base64EncodedEncryptedValue))));
            string path = reg.path;
            // A record whose type is neither Dword nor Binary writes nothing and raises no error.
            if (reg.valueType == RegistryValueType.Dword)
            {
                var val = JsonConvert.DeserializeObject<RegistryValueShort>(reg.valueJson);
                RegistryHelper.SetValue(path, reg.key, val.Value, RegistryValueKind.DWord);
            }
            if (reg.valueType == RegistryValueType.Binary)
            {
                var val = JsonConvert.DeserializeObject<RegistryValueBinary>(reg.valueJson);
                RegistryHelper.SetValue(path, reg.key, val.Value, RegistryValueKind.Binary);
            }
        }

        private static void InitializeStorage()
        {
            // ProgramData, e. g. C:\ProgramData
            var commonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // Folder to keep licensing data in our app
            var folder = Path.Combine(commonApplicationData, @"NormeRex\Licensing");

            // If folder does not exist - create it
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // Allow access for all local users for that folder
            DirectorySecurity folderSecurity = Directory.GetAccessControl(folder);
            // Create a new access rule
            var accessRule = new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.InheritOnly,
                AccessControlType.Allow
            );

            // Add new access rule
            folderSecurity.AddAccessRule(accessRule);
            // Set replaces any existing Allow rules for the Users group on this folder with this
            // one rule. InheritOnly makes it apply to files and subfolders inside the folder, not
            // to the folder itself.
            folderSecurity.ModifyAccessRule(AccessControlModification.Set, accessRule, out _);
            Directory.SetAccessControl(folder, folderSecurity);
        }
    }
}
