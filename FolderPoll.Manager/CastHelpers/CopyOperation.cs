/*
 * Edits the copy step of a poll's new-file handling. The constructor registers three checks on the
 * target folder. LoadFromPoll fills the target folder, the subdirectory flag and the checked state
 * from an existing copy definition. SaveToPoll writes them back by removing, updating or creating
 * that definition. Every check passes while the operation is unchecked. When it is checked, the
 * checks use impersonation settings from the owning poll view model and compare the target with
 * the folder that GetFolder returns.
 */
using System;
using System.Collections.Generic;
using NormeRex.Common;
using FolderPoll.Core;

namespace CastHelpers
{

    /// <summary>
    /// Provide a wrapper class for the copy action.
    /// </summary>
    internal class CopyOperation : FolderActionViewModel
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pollEditViewModel">The poll edit view model instance.</param>
        public CopyOperation(PollEditViewModel pollEditViewModel) : base(pollEditViewModel)
        {
            this.Header = "Copy";

            this.MakePropertyValidationChecks();
        }


        /// <summary>
        /// Make the property validation checks.
        /// </summary>
        private void MakePropertyValidationChecks()
        {

            // Each predicate returns true for an acceptable state and is paired with the message
            // describing the failing case. All three are attached to TargetFolder.
            this.AddValidation(
                () => this.TargetFolder,
                new List<KeyValuePair<Func<bool>, string>>
                {

                    // For the target folder cannot be accessed using impersonation settings.

                    new KeyValuePair<Func<bool>, string>(
                        this.IsTargetFolderAccessibleWithImpersonation,
                        "* Copy target folder cannot be accessed using specified impersonation settings. Please check folder and impersonation credentials."
                    ),

                    // For the target folder cannot be accessed.

                    new KeyValuePair<Func<bool>, string>(
                        this.IsTargetFolderAccessible,
                        "* Copy target folder cannot be accessed. Please check folder and if necessary check/specify impersonation credentials."
                    ),

                    // For the target folder is the same as the polled folder.
                    new KeyValuePair<Func<bool>, string>(
                        this.IsTargetFolderDifferentFromPollFolder,
                        "* The destination folder to copy files to cannot be the same as the folder to poll (as this would create multiple operation executions)."
                    )
                });

        }


        public override void LoadFromPoll(
            FolderPollPoll poll
        )
        {

            // With no copy definition, nothing is assigned, so the current values and the checked
            // state stay as they were.
            if (poll.NewFile.Copy is not null)
            {

                this.TargetFolder = poll.NewFile.Copy.TargetFolder;
                this.ApplySubdirectories = poll.NewFile.Copy.ApplySubdirectories;
                this.IsOperationChecked = true;

            }

        }


        public override void SaveToPoll(
            FolderPollPoll poll
        )
        {

            // An unchecked operation drops the whole definition, so the poll keeps no stale target
            // folder.
            if (!this.IsOperationChecked)

                // Not checked, so just remove the operation definition.

                poll.NewFile.Copy = null;

            else if (poll.NewFile.Copy is not null)
            {

                // Checked and operation already exists, so just update it.

                poll.NewFile.Copy.TargetFolder = this.TargetFolder;

                // The subdirectory choice is kept only if the poll itself includes subdirectories;
                // otherwise it is forced to false.
                if (poll.IncludeSubdirectories)
                {

                    // The Specified flag follows the value, so false is left unspecified rather
                    // than recorded as an explicit false.
                    poll.NewFile.Copy.ApplySubdirectories = this.ApplySubdirectories;
                    poll.NewFile.Copy.ApplySubdirectoriesSpecified = this.ApplySubdirectories;

                }
                else
                {

                    poll.NewFile.Copy.ApplySubdirectories = false;
                    poll.NewFile.Copy.ApplySubdirectoriesSpecified = false;

                }

            }
            else if (poll.IncludeSubdirectories)

                // Checked and needs to be added (with subdirectories applied).

                poll.NewFile.Copy = new FolderPollPollNewFileCopy
                {
                    TargetFolder = this.TargetFolder,
                    ApplySubdirectories = this.ApplySubdirectories,
                    ApplySubdirectoriesSpecified = this.ApplySubdirectories
                };

            else

                // Checked and needs to be added (without subdirectories applied).

                poll.NewFile.Copy = new FolderPollPollNewFileCopy
                {
                    TargetFolder = this.TargetFolder
                };

        }


        /// <summary>
        /// Passing false follows the dispose pattern for finalizers, which must not touch other
        /// managed objects that may already be finalized.
        /// </summary>
        ~CopyOperation()
        {
            this.Dispose(false);
        }


        private bool IsTargetFolderAccessibleWithImpersonation()
        {

            ImpersonationSettings settings = this.PollViewModel.GetImpersonationSettings(FolderPollAction.Copy, false);

            // The impersonated probe runs only when impersonation is enabled and the operation is
            // checked; otherwise this check passes and leaves reachability to
            // IsTargetFolderAccessible.
            if (settings.UseImpersonation && this.IsOperationChecked)
                return this.ImpersonateDirectoryExists(settings, this.TargetFolder);

            return true;

        }


        private bool IsTargetFolderAccessible()
        {

            ImpersonationSettings settings = this.PollViewModel.GetImpersonationSettings(FolderPollAction.Copy, false);

            // Unlike the check above, this probes whenever the operation is checked, whatever
            // UseImpersonation says, still passing the settings through.
            if (this.IsOperationChecked)
                return this.ImpersonateDirectoryExists(settings, this.TargetFolder);

            return true;

        }


        private bool IsTargetFolderDifferentFromPollFolder()
        {

            // The comparison ignores case but does no path normalisation: "C:\In" matches "c:\in",
            // but "C:\In\" does not match "C:\In".
            if (this.IsOperationChecked)
                return !this.GetFolder().Equals(this.TargetFolder, StringComparison.CurrentCultureIgnoreCase);

            return true;

        }


    }

}
