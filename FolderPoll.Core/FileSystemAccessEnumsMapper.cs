namespace FolderPoll.Core
{
    using System.Collections.Generic;
    using System.Security.AccessControl;

    /// <summary>
    /// The map of enums for file system access settings. 
    /// <remarks>The available settings differ in policy (allow, deny) and the permission levels (rw, rx, r etc.)</remarks>
    /// </summary>
    public static class FileSystemAccessEnumsMapper
    {
        /// <summary>
        /// The map for file system permission levels in the form of bindings between service FileSystemRights and Windows framework FileSystemRights.
        /// </summary>
        private static readonly Dictionary<FolderPollSettingFileSystemAccessRight, FileSystemRights> PermissionsMap = new Dictionary<FolderPollSettingFileSystemAccessRight, FileSystemRights>() 
        {
            { FolderPollSettingFileSystemAccessRight.AppendData, FileSystemRights.AppendData },
            { FolderPollSettingFileSystemAccessRight.ChangePermissions, FileSystemRights.ChangePermissions },
            { FolderPollSettingFileSystemAccessRight.CreateDirectories, FileSystemRights.AppendData },
            { FolderPollSettingFileSystemAccessRight.CreateFiles, FileSystemRights.WriteData },
            { FolderPollSettingFileSystemAccessRight.Delete, FileSystemRights.Delete },
            { FolderPollSettingFileSystemAccessRight.DeleteSubdirectoriesAndFiles, FileSystemRights.DeleteSubdirectoriesAndFiles },
            { FolderPollSettingFileSystemAccessRight.ExecuteFile, FileSystemRights.ExecuteFile },
            { FolderPollSettingFileSystemAccessRight.FullControl, FileSystemRights.FullControl },
            { FolderPollSettingFileSystemAccessRight.ListDirectory, FileSystemRights.ReadData },
            { FolderPollSettingFileSystemAccessRight.Modify, FileSystemRights.Modify },
            { FolderPollSettingFileSystemAccessRight.Read, FileSystemRights.Read },
            { FolderPollSettingFileSystemAccessRight.ReadAndExecute, FileSystemRights.ReadAndExecute },
            { FolderPollSettingFileSystemAccessRight.ReadAttributes, FileSystemRights.ReadAttributes },
            { FolderPollSettingFileSystemAccessRight.ReadData, FileSystemRights.ReadData },
            { FolderPollSettingFileSystemAccessRight.ReadExtendedAttributes, FileSystemRights.ReadExtendedAttributes },
            { FolderPollSettingFileSystemAccessRight.ReadPermissions, FileSystemRights.ReadPermissions },
            { FolderPollSettingFileSystemAccessRight.Synchronize, FileSystemRights.Synchronize },
            { FolderPollSettingFileSystemAccessRight.TakeOwnership, FileSystemRights.TakeOwnership },
            { FolderPollSettingFileSystemAccessRight.Traverse, FileSystemRights.ExecuteFile },
            { FolderPollSettingFileSystemAccessRight.Write, FileSystemRights.Write },
            { FolderPollSettingFileSystemAccessRight.WriteAttributes, FileSystemRights.WriteAttributes },
            { FolderPollSettingFileSystemAccessRight.WriteData, FileSystemRights.WriteData },
            { FolderPollSettingFileSystemAccessRight.WriteExtendedAttributes, FileSystemRights.WriteExtendedAttributes },
        };

        /// <summary>
        /// The map for access rules in the form of bindings between service AccessControlType and Windows framework AccessControlType.
        /// </summary>
        private static readonly Dictionary<FolderPollSettingFileSystemAccessPermission, AccessControlType> AccessRulesMap = new Dictionary<FolderPollSettingFileSystemAccessPermission, AccessControlType>()
        {
            { FolderPollSettingFileSystemAccessPermission.Allow, AccessControlType.Allow },
            { FolderPollSettingFileSystemAccessPermission.Deny, AccessControlType.Deny },
        };

        /// <summary>
        /// The file system permission level mapping method from service enum to a framwork's one.
        /// </summary>
        /// <param name="folderPollRight">The service-side enum value.</param>
        /// <returns>The framework's enum value.</returns>
        public static FileSystemRights Map(this FolderPollSettingFileSystemAccessRight folderPollRight)
        {
            // Unknown or unmapped values give default(FileSystemRights), which has no rights bits
            // set, instead of throwing.
            if (!PermissionsMap.ContainsKey(folderPollRight))
            {
                return default;
            }
            // Pairs like CreateDirectories/AppendData, CreateFiles/WriteData,
            // ListDirectory/ReadData and Traverse/ExecuteFile map to framework members that share
            // the same flag values, so the result matches the directory-named framework member.
            return PermissionsMap[folderPollRight];
        }

        /// <summary>
        /// The file system policy mapping method from service enum to a framwork's one.
        /// </summary>
        /// <param name="access">The service-side enum value.</param>
        /// <returns>The framework's enum value.</returns>
        public static AccessControlType Map(this FolderPollSettingFileSystemAccessPermission access)
        {
            // Any policy value missing from AccessRulesMap produces AccessControlType.Allow, not
            // Deny, so a new policy member needs its own entry to be honoured.
            if (!AccessRulesMap.ContainsKey(access))
            {
                return AccessControlType.Allow;
            }
            // Only Allow and Deny are mapped, each to the framework member of the same name.
            return AccessRulesMap[access];
        }
    }
}
