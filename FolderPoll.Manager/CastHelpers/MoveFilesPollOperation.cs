/*
 * Binds the "Move" step of a folder poll to its editor view model, moving each new file to a
 * target folder. The constructor registers three checks on TargetFolder, and each one passes while
 * the operation is unchecked. SaveToPoll and LoadFromPoll convert between this view model and the
 * poll's NewFile.Move entry.
 */
using System;
using System.Collections.Generic;
using FolderPoll.Core;
using JetBrains.Annotations;
using NormeRex.Common;

namespace CastHelpers
{
	internal class MoveFilesPollOperation : FolderActionViewModel
	{
		public MoveFilesPollOperation([NotNull] PollEditViewModel pollViewModel) : base(pollViewModel) 
		{
			Header = "Move";

			#region Validation settup

			// The three rules check access with impersonation, plain access, and that the target
			// differs from the polled folder.
			AddValidation(() => TargetFolder, new List<KeyValuePair<Func<bool>, string>>
			{
				new KeyValuePair<Func<bool>, string>(
					new Func<bool>(() =>
					{
						// Fetches impersonation settings for the Move action. The first rule only
						// reports a failure when impersonation is turned on.
						var impersonationSettings = PollViewModel.GetImpersonationSettings(FolderPollAction.Move, false);
						if(impersonationSettings.UseImpersonation)
							if(IsOperationChecked)
								if(impersonationSettings.UseImpersonation)
									return ImpersonateDirectoryExists(impersonationSettings, TargetFolder);

						return true;
					}),
					"* Move target folder cannot be accessed using specified impersonation settings. Please check folder and impersonation credentials."
				),
				new KeyValuePair<Func<bool>, string>(
					new Func<bool>(() =>
					{
						// Uses the same settings whether or not impersonation is on, so any
						// unreachable target fails this rule.
						var impersonationSettings = PollViewModel.GetImpersonationSettings(FolderPollAction.Move, false);
						if(IsOperationChecked)
							return ImpersonateDirectoryExists(impersonationSettings, TargetFolder);

						return true;
					}),
					"* Move target folder cannot be accessed. Please check folder and if necessary check/specify impersonation credentials."
				),
				new KeyValuePair<Func<bool>, string>(
					new Func<bool>(() =>
					{
						// Compares case-insensitively, so a target of "c:\in" fails against a
						// polled folder "C:\In".
						if(IsOperationChecked)
							return !GetFolder().Equals(TargetFolder, StringComparison.CurrentCultureIgnoreCase);

						return true;
					}),
					"* The destination folder to move files to cannot be the same as the folder to poll (as this would create multiple operation executions)."
				),
			});

			#endregion Validation
		}

		~MoveFilesPollOperation()
		{
			Dispose(false);
		}

		/// <summary>
		/// Writes the UI state into the poll. Unchecked removes the Move entry. Checked either
		/// updates the existing entry in place or creates a new one.
		/// </summary>
		public override void SaveToPoll(FolderPollPoll folderPollPoll)
		{
			if (!IsOperationChecked)
				folderPollPoll.NewFile.Move = null;
			else
			{
				if (folderPollPoll.NewFile.Move != null)
				{
					folderPollPoll.NewFile.Move.TargetFolder = TargetFolder;

					if (folderPollPoll.IncludeSubdirectories)
					{
						folderPollPoll.NewFile.Move.ApplySubdirectories = ApplySubdirectories;
						// The Specified flag copies the value, so true is written as specified and
						// false is left unspecified.
						folderPollPoll.NewFile.Move.ApplySubdirectoriesSpecified = ApplySubdirectories;
					}
					else
					{
						// Without IncludeSubdirectories on the poll, the subdirectory option is
						// forced off, whatever the UI shows.
						folderPollPoll.NewFile.Move.ApplySubdirectories = false;
						folderPollPoll.NewFile.Move.ApplySubdirectoriesSpecified = false;
					}
				}
				else
				{
					// A new entry built without subdirectories gets only TargetFolder and keeps
					// its type's defaults for the rest.
					if (folderPollPoll.IncludeSubdirectories)
						folderPollPoll.NewFile.Move = new FolderPollPollNewFileMove
						{
							TargetFolder = TargetFolder,
							ApplySubdirectories = ApplySubdirectories,
							ApplySubdirectoriesSpecified = ApplySubdirectories
						};
					else
						folderPollPoll.NewFile.Move = new FolderPollPollNewFileMove
						{
							TargetFolder = TargetFolder
						};
				}
			}
		}

		/// <summary>
		/// When the poll has no Move entry, the current field values and IsOperationChecked stay as
		/// they are.
		/// </summary>
		public override void LoadFromPoll(FolderPollPoll folderPollPoll)
		{
			if (folderPollPoll.NewFile.Move != null)
			{
				TargetFolder = folderPollPoll.NewFile.Move.TargetFolder;
				ApplySubdirectories = folderPollPoll.NewFile.Move.ApplySubdirectories;
				IsOperationChecked = true;
			}
		}
	}
}
