/*
 * Carries out the file and folder work of the polls. Most calls are passed as delegates to the
 * impersonation processor, together with the poll, the action type and whether the call concerns
 * the polled folder, so the processor can choose the account to run under. CreateDirectory,
 * ReadDocument and DeserializeFolderPollFromFile instead call the file system or the serializer
 * directly. Most failures reach the caller; ValidateSourceFile and
 * RemoveSourceFileReadOnlyProperty catch them and turn them into a logged result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;
using FolderPoll.Core.Impersonation;
using FolderPoll.Shared;

namespace FolderPoll.Core
{
    /// <summary>
    /// The disk operations of the polls, each run through the impersonation processor.
    /// </summary>
    internal class DiskOperationsManager : IDiskOperationsManager
    {
        private readonly ILogWriter _logWriter;
        private readonly ImpersonationProcessorBase _impersonation;
        private readonly FolderPollConfigSerializer _serializer;

        public DiskOperationsManager(ILogWriter logWriter, ImpersonationProcessorBase impersonationProcessor, FolderPollConfigSerializer serializer)
        {
            _logWriter = logWriter ?? throw new ArgumentNullException(nameof(logWriter));
            _impersonation = impersonationProcessor ?? throw new ArgumentNullException(nameof(impersonationProcessor));
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }

        public List<string> GetPolledItems(FolderPollPoll poll, string filter)
        {
            // Both the Specified flag and the value must be true, because XmlSerializer leaves an
            // absent optional element at false; without an IncludeHidden element, hidden files are
            // dropped.
            var option = GetIncludeSubFolders(poll) ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            var includeHidden = poll.NewFile.IncludeHiddenSpecified && poll.NewFile.IncludeHidden;
            // The whole listing, including each per-file attribute check, runs inside one
            // impersonated call marked as a polled-folder call with no action type.
            return _impersonation.ImpersonateFunction(
                folder => Directory.GetFiles(folder, filter, option)
                                   .Where(path => includeHidden || (File.GetAttributes(path) & FileAttributes.Hidden) == 0)
                                   .ToList(),
                poll.Folder, poll, null, true);
        }

        public bool GetIncludeSubFolders(FolderPollPoll poll) => poll.IncludeSubdirectoriesSpecified && poll.IncludeSubdirectories;

        public bool CheckDirectoryExist(string path, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false)
            => _impersonation.ImpersonateFunction(Directory.Exists, path, poll, actionType, isPolledFolderAction);

        public bool CheckFileExist(string path, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false)
            => _impersonation.ImpersonateFunction(File.Exists, path, poll, actionType, isPolledFolderAction);

        /// <summary>
        /// Unlike its neighbours, this takes no poll and does not go through the impersonation
        /// processor, so it runs under the process's own account.
        /// </summary>
        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public byte[] FileReadAllBytes(string path, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false)
            => _impersonation.ImpersonateFunction(File.ReadAllBytes, path, poll, actionType, isPolledFolderAction);

        public void FileWriteAllBytes(string path, byte[] bytes, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false)
            => _impersonation.ImpersonateAction(File.WriteAllBytes, path, bytes, poll, actionType, isPolledFolderAction);

        public void DeleteFile(string path, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false)
            => _impersonation.ImpersonateAction(File.Delete, path, poll, actionType, isPolledFolderAction);

        /// <summary>
        /// Opens the file for reading and closes it at once; FileShare.ReadWrite stops the open
        /// from being refused just because other handles read or write the file. The result is
        /// inverted: false means the file opened, and true means an exception was thrown, such as
        /// for a missing or locked file. The inner exception's message is logged when there is one.
        /// </summary>
        public bool ValidateSourceFile(string filePath, FolderPollOperationBase operation, bool isPolledFolderAction)
        {
            try
            {
                _impersonation.ImpersonateAction(path => File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite).Dispose(),
                    filePath, operation.Poll, operation.Type, isPolledFolderAction);
                return false;
            }
            catch (Exception ex)
            {
                Log($"The source file \"{filePath}\" cannot be read: {(ex.InnerException ?? ex).Message}");
                return true;
            }
        }

        /// <summary>
        /// Returns true on success, the opposite sense to ValidateSourceFile. Only the read-only
        /// bit is cleared, so ReadOnly|Archive becomes Archive; a failure is logged and returned as
        /// false.
        /// </summary>
        public bool RemoveSourceFileReadOnlyProperty(string path, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false)
        {
            try
            {
                _impersonation.ImpersonateAction(
                    file => File.SetAttributes(file, File.GetAttributes(file) & ~FileAttributes.ReadOnly),
                    path, poll, actionType, isPolledFolderAction);
                return true;
            }
            catch (Exception ex)
            {
                Log($"The read-only attribute of \"{path}\" cannot be removed: {(ex.InnerException ?? ex).Message}");
                return false;
            }
        }

        public DateTime GetFileLastWriteTimeImpersonated(string path, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false)
            => _impersonation.ImpersonateFunction(File.GetLastWriteTime, path, poll, actionType, isPolledFolderAction);

        public void SetFileLastWriteTime(string path, DateTime time, FolderPollPoll poll, FolderPollAction? actionType, bool isPolledFolderAction = false)
            => _impersonation.ImpersonateAction(File.SetLastWriteTime, path, time, poll, actionType, isPolledFolderAction);

        /// <summary>
        /// The owner is read from the source as a SID in a polled-folder call, then written to the
        /// target in an action call. Giving a file an owner other than the caller needs the
        /// privileges that PrivilegeToggler turns on around the write. Nothing is caught here, so a
        /// failed read or write reaches the caller unlogged.
        /// </summary>
        public void PreserveOwner(string sourcePath, string targetPath, FolderPollPoll poll, FolderPollAction? actionType)
        {
            var owner = _impersonation.ImpersonateFunction(
                path => File.GetAccessControl(path).GetOwner(typeof(SecurityIdentifier)), sourcePath, poll, actionType, true);
            _impersonation.ImpersonateAction((path, identity) =>
            {
                using (new PrivilegeToggler())
                {
                    var security = File.GetAccessControl(path);
                    security.SetOwner(identity);
                    File.SetAccessControl(path, security);
                }
            }, targetPath, owner, poll, actionType);
            Log($"The owner {owner} of \"{sourcePath}\" was preserved.");
        }

        public void AddFileAccessRules(string path, string securitySettingsId, FolderPollSetting[] settings, FolderPollPoll poll,
            FolderPollAction? actionType, bool isPolledFolderAction = false)
        {
            // Takes the first setting with a matching ID; a null settings array, an unknown ID or
            // a setting without access entries each end in a log line and leave the file
            // unchanged.
            var setting = settings?.FirstOrDefault(s => s.ID == securitySettingsId);
            if (setting?.FileSystemAccess == null)
            {
                Log($"The security setting \"{securitySettingsId}\" was not found, no access rules were added.");
                return;
            }

            // Rules are added to the file's existing ACL rather than replacing it, and the ACL is
            // written back once, after every entry has been added.
            _impersonation.ImpersonateAction(file =>
            {
                var security = File.GetAccessControl(file);
                foreach (var access in setting.FileSystemAccess)
                {
                    security.AddAccessRule(new FileSystemAccessRule(ToIdentity(access.Identity), access.Right.Map(), access.Permission.Map()));
                }
                File.SetAccessControl(file, security);
            }, path, poll, actionType, isPolledFolderAction);
            Log($"The access rules of the security setting \"{securitySettingsId}\" were added to \"{path}\".");
        }

        public XmlDocument ReadDocument(string path)
        {
            var document = new XmlDocument();
            document.Load(path);
            return document;
        }

        public FolderPoll DeserializeFolderPollFromFile(string path, out string error) => _serializer.DeserializeFromFile(path, out error);

        /// <summary>
        /// "anyone" and "everyone", in any letter case, map to the well-known World SID, which does
        /// not depend on the localized name of that group; any other text is taken as an account
        /// name.
        /// </summary>
        private static IdentityReference ToIdentity(string identity)
        {
            return string.Equals(identity, "anyone", StringComparison.OrdinalIgnoreCase) || string.Equals(identity, "everyone", StringComparison.OrdinalIgnoreCase)
                ? (IdentityReference)new SecurityIdentifier(WellKnownSidType.WorldSid, null)
                : new NTAccount(identity);
        }

        /// <summary>
        /// Each message goes to both the poll log and the service log.
        /// </summary>
        private void Log(string message)
        {
            _logWriter.WriteLog(message);
            ServiceLogger.Write.Info(message);
        }
    }
}
