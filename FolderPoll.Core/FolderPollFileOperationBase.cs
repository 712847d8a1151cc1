namespace FolderPoll.Core
{
    using NormeRex.PlugIns;
    using System;
    using System.ComponentModel;
    using System.IO;

    /// <summary>
    /// The base class to implement any folder poll file operation, for exapmple 'Move' or 'Copy'.
    /// </summary>
    public abstract class FolderPollFileOperationBase : FolderPollOperationBase
    {
        /// <summary>
        /// The base class constructor, performs required initialization only, contains no actions implementation.
        /// </summary>
        /// <param name="poll">The current poll's node from the config file.</param>
        /// <param name="secureSettings">The security accounts config.</param>
        /// <param name="logWriter">The poll log writer (passed by poll processing client).</param>
        /// <param name="diskOperationsManager">The helper class to handle disk operations.</param>
        protected FolderPollFileOperationBase(
            ILogWriter logWriter, 
            IDiskOperationsManager diskOperationsManager, 
            FolderPollPoll poll, 
            FolderPollSetting[] secureSettings) 
            : base(logWriter, diskOperationsManager, poll, secureSettings)
        {
        }

        /// <summary>
        /// The method for the target folder existense validation and if absent for its creation.
        /// </summary>
        /// <param name="destinationFolder">The target folder path</param>
        protected bool ValidateTargetFolder(string destinationFolder)
        {
            // Never throws: any failure is logged and returned as false, and the caller then
            // aborts.
            try
            {
                this.Log($"Verifying the existence of the directory \"{destinationFolder}\"...");
                // Throughout this class, a trailing bool passed to the disk operations is true for
                // calls on the source file and false for calls on the target.
                if (!this.DiskOperationsManager.CheckDirectoryExist(destinationFolder, this.Poll, this.Type, false))
                {
                    this.Log($"Destination folder \"{destinationFolder}\" does not exist. Creating folders");
                    this.DiskOperationsManager.CreateDirectory(destinationFolder);
                    this.Log($"Destination folder \"{destinationFolder}\" created.");
                }

                return true;
            }
            catch (Win32Exception wex)
            {
                this.Log($"Logon failure: unknown user name or bad password.\nWin32 exception occurred", wex);
                return false;
            }
            catch (Exception e)
            {
                this.Log("Unhandled exception occurred", e);
                return false;
            }
        }

        /// <summary>
        /// The target file's modified time preserving method.
        /// </summary>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="targetFilePath">The target file path.</param>
        private void PreserveFilesModifiedTime (string sourceFilePath, string targetFilePath)
        {
            // Failures are only logged, so a lost modified time does not fail the file operation.
            try
            {
                DateTime modifiedTime = this.DiskOperationsManager.GetFileLastWriteTimeImpersonated(sourceFilePath, this.Poll, this.Type, true);
                this.DiskOperationsManager.SetFileLastWriteTime(targetFilePath, modifiedTime, this.Poll, this.Type, false);
                this.Log($"Modified time {modifiedTime} was preserved.");
            }
            catch (Exception e)
            {
                this.Log("Unhandled exception occurred", e);
            }
        }

        /// <summary>
        /// The target file's owner preserving method.
        /// </summary>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="targetFilePath">The target file path.</param>
        private void PreserveFilesOwner (string sourceFilePath, string targetFilePath)
        {
            // As with the modified time, a failure here is logged and the operation still
            // succeeds.
            try
            {
                this.DiskOperationsManager.PreserveOwner(sourceFilePath, targetFilePath, this.Poll, this.Type);
            }
            catch (Exception e)
            {
                this.Log("Unhandled exception occurred", e);
            }
        }

        /// <summary>
        /// The method to get an unique file path for the given incomplete path in the case of plugin's settings 'CreateWithNumberPrepend' condition.
        /// </summary>
        /// <param name="destinationPath">An incomplete path to the target file.</param>
        /// <returns>An unique file path.</returns>
        protected string GetNewDestinationPath(string destinationPath)
        {
            // Adds a counter before the extension until the name is free: with "report.csv" and
            // "report (1).csv" present, returns "report (2).csv". A free path is returned
            // unchanged.
            int count = 1;

            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(destinationPath);
            string extension = Path.GetExtension(destinationPath);
            string folderPath = Path.GetDirectoryName(destinationPath);

            while (this.DiskOperationsManager.CheckFileExist(destinationPath, this.Poll, this.Type, false))
            {
                string tempFileName = $"{fileNameWithoutExtension} ({(count++)})";
                destinationPath = Path.Combine(folderPath, $"{tempFileName}{extension}");
            }
            
            return destinationPath;
        }

        /// <summary>
        /// The target file copying method.
        /// </summary>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="targetFilePath">The target file path.</param>
        private void CopyFile(string sourceFilePath, string targetFilePath)
        {
            // The whole file is read into memory; an OutOfMemoryException is caught in
            // HandleFileOperation.
            byte[] bytes = this.DiskOperationsManager.FileReadAllBytes(sourceFilePath, this.Poll, this.Type, true);

            this.DiskOperationsManager.FileWriteAllBytes(targetFilePath, bytes, this.Poll, this.Type, false);
        }

        public string TargetSubfolderPath(string filePath, string targetFolder)
        {
            string sourceFolder = Path.GetDirectoryName(filePath);
            // The part of the source folder below the poll folder: poll folder C:\In, file
            // C:\In\a\b\x.txt and target D:\Out give D:\Out\a\b.
            string sourceSubfolders = sourceFolder.StartsWith(this.Poll.Folder, StringComparison.OrdinalIgnoreCase) ? sourceFolder.Substring(this.Poll.Folder.Length) : sourceFolder;
            
            // Leading separators are trimmed because Path.Combine drops the target folder when the
            // second part is rooted, as "\a\b" is.
            return Path.Combine(targetFolder, sourceSubfolders.TrimStart(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar));    
        }

        /// <summary>
        /// Performs file operation. Depending on the strategy picked performs the following:
        /// if required, dirs in the path are created;
        /// if there're files with the same name as the target path, performs the required operation.
        /// </summary>
        /// <param name="filePath">The source file path.</param>
        /// <param name="targetFolder">The target folder path.</param>
        /// <param name="strategy">The conflict overwriting strategy.</param>
        /// <param name="securitySettingsId">The ID of the security settings to fetch from the common pool.</param>
        /// <param name="deleteSourcePath">Deletes the souce path or not (move x copy)</param>
        /// <param name="preserveModified">Preserves the modified time attribute in the target file.</param>
        /// <param name="preserveOwner">Preserves the owner attribute in the target file.</param>
        /// <returns>The flag of the operation result.</returns>
        protected bool HandleFileOperation(
            string filePath, 
            string targetFolder, 
            FileConflictResolutionStrategy strategy, 
            string securitySettingsId, 
            bool deleteSourcePath, 
            bool preserveModified = false, 
            bool preserveOwner = false)
        {
            // Only Copy and Move polls with ApplySubdirectories set mirror the source subfolders
            // under the target; each setting is read only when Type matches it.
            string newDestinationFolder = targetFolder;
            
            // Check subfolder settings
            if (this.Type == FolderPollAction.Copy && this.Poll.NewFile.Copy.ApplySubdirectories || 
                this.Type == FolderPollAction.Move && this.Poll.NewFile.Move.ApplySubdirectories)
            {
                newDestinationFolder = this.TargetSubfolderPath(filePath, targetFolder);
            }

            this.Log($"HandleFileOperation started for source file: {filePath}.");
            this.LogWriter.WriteLog($"HandleFileOperation started for source file: {filePath}.");

            string fileName = Path.GetFileName(filePath);
            // The file keeps its source name at the target unless a conflict strategy renames it.
            string destinationPath = Path.Combine(newDestinationFolder, fileName);

            this.Log($"HandleFileOperation evaluated target file path: {destinationPath}.");

            // Validate the source path access rights
            if (this.DiskOperationsManager.ValidateSourceFile(filePath, this, true))
            {
                this.Log("HandleFileOperation: ValidateSourceFile failed, the operation is aborted.");
                return false;
            }

            // RemoveSourceFileReadOnlyProperty
            if (!this.DiskOperationsManager.RemoveSourceFileReadOnlyProperty(filePath, this.Poll, this.Type, true))
            {
                this.Log("HandleFileOperation: RemoveSourceFileReadOnlyProperty failed, the operation is aborted.");
                return false;
            }

            // Validate target folder
            if (!this.ValidateTargetFolder(newDestinationFolder))
            {
                this.Log("HandleFileOperation: ValidateTargetFolder failed, the operation is aborted.");
                return false;
            }

            this.Log($"Verifying the existence of the file {destinationPath}");

            // Check target file existence
            bool fileExist;
            // A failed existence check cancels the operation before anything is written.
            try
            {
                fileExist = this.DiskOperationsManager.CheckFileExist(destinationPath, this.Poll, this.Type, false);
            }
            catch (Exception e)
            {
                this.Log("Unable to retrieve a target file state. Operation will be canceled. Error occurred", e);
                return false;
            }
            
            this.Log($"{(deleteSourcePath ? "Moving" : "Copying")} the file {filePath}");

            // Preform the operation
            try
            {
                string message;
                string copyMoveString = deleteSourcePath ? "moved" : "copied";
                this.Log(fileExist? $"The file at {destinationPath} already exists. Following the strategy {strategy}." : "The target file does not exist and will be created.");
                // With CreateWithNumberPrepend, destinationPath is replaced by the numbered path,
                // so the access rules, time and owner below apply to the new file.
                if (fileExist)
                {
                    switch (strategy)
                    {
                        case FileConflictResolutionStrategy.CreateWithNumberPrepend:
                            destinationPath = this.GetNewDestinationPath(destinationPath);
                            this.CopyFile(filePath, destinationPath);
                            break;
                        // Skip writes nothing but does not return: for a move the source is still
                        // deleted below.
                        case FileConflictResolutionStrategy.Skip:
                            message = "A file already exists at \"" + Path.GetDirectoryName(destinationPath) + "\" with the name \"" 
                                + Path.GetFileName(destinationPath) + "\". The FileConflict setting is Skip, therefore the \"" + filePath + "\" has not been " + copyMoveString + ".";
                            this.Log(message);
                            break;
                        // Returns true at once, so no access rules, time, owner or source deletion
                        // apply.
                        case FileConflictResolutionStrategy.SkipNoDeleteSource:
                            message = "A file already exists at \"" + Path.GetDirectoryName(destinationPath) + "\" with the name \""
                                + Path.GetFileName(destinationPath) + "\". The FileConflict setting is Skip without source delete, therefore the \"" + filePath + "\" has not been " + copyMoveString + ".";
                            this.Log(message);
                            return true; // return early to keep the source file
                        case FileConflictResolutionStrategy.Overwrite:
                            message = "A file already exists at \"" + Path.GetDirectoryName(destinationPath) + "\" with the name \""
                                + Path.GetFileName(destinationPath) + "\". The FileConflict setting is Overwrite, therefore the file will be overwritten.";
                            this.CopyFile(filePath, destinationPath);
                            this.Log(message);
                            break;
                    }
                }
                else
                {
                    this.CopyFile(filePath, destinationPath);
                    this.Log("The file was " + copyMoveString + " from " + filePath + " to " + destinationPath);
                }
                
                // A skipped file leaves the existing target file untouched.
                bool skipped = fileExist && strategy == FileConflictResolutionStrategy.Skip;
                if (!skipped && !string.IsNullOrEmpty(securitySettingsId))
                {
                    this.DiskOperationsManager.AddFileAccessRules(destinationPath, securitySettingsId, 
                        this.SecureSettings, this.Poll, this.Type, false);
                }

                if (!skipped && preserveModified)
                {
                    this.PreserveFilesModifiedTime(filePath, destinationPath);
                }

                if (!skipped && preserveOwner)
                {
                    this.PreserveFilesOwner(filePath, destinationPath);
                }

                // The source is deleted last, after the copy and after its time and owner have
                // been read; any exception before this leaves the source in place. A move is thus
                // a copy followed by a delete.
                if (deleteSourcePath)
                {
                    this.DiskOperationsManager.DeleteFile(filePath, this.Poll, this.Type, true);
                }
            }
            catch (FileNotFoundException fnfe)
            {
                this.Log($"Source file \"{filePath}\" was not found. \nFile not found exception occurred", fnfe);
                return false;
            }
            catch (OutOfMemoryException oome) 
            {
                this.Log($"Not enough memory to copy the file \"{filePath}\".\nOut of memory exception occurred", oome);
                return false;
            }
            catch (Exception e)
            {
                this.Log("Unhandled exception occurred", e);
                return false;
            }
            
            // True also covers Skip, where nothing was written.
            return true;
        }
    }
}
