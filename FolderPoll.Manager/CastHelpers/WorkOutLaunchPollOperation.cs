/*
 * Binds the "launch WorkOut protocol" step of a folder poll to its editor view model, starting the
 * WorkOut application with an .apr protocol for each new file. The constructor only enables the
 * step when WorkOutVariables has been set up, and it takes default folders from there. It then
 * registers checks that apply only to the active mode: a fixed protocol file, a protocols folder
 * (auto-named or extracted from the file), or hidden-window credentials. LoadFromPoll and
 * SaveToPoll map these fields to and from the poll's NewFile.LaunchWorkOutProtocol entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using FolderPoll.Core;
using GalaSoft.MvvmLight.CommandWpf;
using JetBrains.Annotations;
using NormeRex.Common;

namespace CastHelpers
{
	internal class WorkOutLaunchPollOperation : AssayProtocolViewModel
	{
		public WorkOutLaunchPollOperation([NotNull] PollEditViewModel pollViewModel) : base(pollViewModel)
		{
			Header = "WorkOut Protocol";
			// Uses the file dialog filter format "description|pattern", which limits browsing to
			// .apr files.
			FileFilter = "Assay Protocol|*.apr";

			// Without initialized WorkOut settings, the step is disabled and unchecked, and the
			// error text explains why. Otherwise the defaults come from WorkOutVariables.
			if (!WorkOutVariables.IsInitialized)
			{
				IsOperationEnabled = false;
				OperationError = "Please run WorkOut application in order to initialize settings and allow this type of polling operation.";
				IsOperationChecked = false;
			}
			else
			{
				DefaultProtocolsFolder = WorkOutVariables.ProtocolsFolder;
				ApplicationPath = WorkOutVariables.MRunResPath;
			}

			#region Validation settup

			// These rules apply only when a specific protocol file is selected.
			AddValidation(() => LaunchProtocolPath, new List<KeyValuePair<Func<bool>, string>>
			{
				new KeyValuePair<Func<bool>, string>(
					new Func<bool>(() =>
					{
						if(IsOperationChecked)
							if(IsSpecifiedProtocolChecked)
								return !String.IsNullOrEmpty(LaunchProtocolPath);

						return true;
					}),
					"* Please select a protocol to launch WorkOut application with."
				),
				new KeyValuePair<Func<bool>, string>(
					new Func<bool>(() =>
					{
						if(IsOperationChecked)
							if(IsSpecifiedProtocolChecked)
								return Regex.Match(LaunchProtocolPath, @"^(.)+\.apr$").Success;

						return true;
					}),
					"* The protocol filename must use an .apr file extension."
				),
				new KeyValuePair<Func<bool>, string>(
					new Func<bool>(() =>
					{
						if(IsOperationChecked)
							if(IsSpecifiedProtocolChecked)
								return File.Exists(LaunchProtocolPath);

						return true;
					}),
					"* Please select a valid protocol to launch WorkOut application with."
				),
			});

			// A protocols folder is required in both the auto-name and the extract-name-from-file
			// modes.
			AddValidation(() => LaunchProtocolsFolder, new List<KeyValuePair<Func<bool>, string>>
			{
				new KeyValuePair<Func<bool>, string>(
					new Func<bool>(() =>
					{
						if(IsOperationChecked)
							if (IsAutonameProtocolChecked ||  IsExtractProtocolNameFromFileChecked)
								return !String.IsNullOrEmpty(LaunchProtocolsFolder);

						return true;
					}),
					"* Please select a folder where protocol can be found to launch WorkOut application with."
				),
				new KeyValuePair<Func<bool>, string>(
					new Func<bool>(() =>
					{
						if(IsOperationChecked)
							if (IsAutonameProtocolChecked ||  IsExtractProtocolNameFromFileChecked)
								return Directory.Exists(LaunchProtocolsFolder);

						return true;
					}),
					"* Please select valid folder with protocols to launch WorkOut application with."
				),
			});

			// Credentials are only required when the window is not shown. The same condition
			// governs the password below.
			AddValidation(() => AccountUsername, new List<KeyValuePair<Func<bool>, string>>
			{
				new KeyValuePair<Func<bool>, string>(
					new Func<bool>(() =>
					{
						if(IsOperationChecked)
							if(!IsShowWindow)
								return !String.IsNullOrEmpty(AccountUsername);

						return true;
					}),
					"* Please specify username to launch WorkOut application with."
				),
			});

			AddValidation(() => AccountPassword, new List<KeyValuePair<Func<bool>, string>>
			{
				new KeyValuePair<Func<bool>, string>(
					new Func<bool>(() =>
					{
						if(IsOperationChecked)
							if(!IsShowWindow)
								return !String.IsNullOrEmpty(AccountPassword);

						return true;
					}),
					"* Please specify password to launch WorkOut application with."
				),
			});

			// An XPath expression is only needed when names are extracted from the file and the
			// XPath method is selected.
			AddValidation(() => NameExtractionXPath, new List<KeyValuePair<Func<bool>, string>>
			{
				new KeyValuePair<Func<bool>, string>(
					new Func<bool>(() =>
					{
						if (IsOperationChecked)
							if(IsExtractProtocolNameFromFileChecked)
								if(ExtractMethodXPathSelected)
									return !String.IsNullOrEmpty(NameExtractionXPath);

						return true;
					}),
					"* Please provide an XPath expression."
				),
			});

			#endregion Validation
		}

		~WorkOutLaunchPollOperation()
		{
			Dispose(false);
		}

		/// <summary>
		/// Copies the saved entry into the UI. A missing entry leaves the operation unchecked.
		/// </summary>
		public override void LoadFromPoll(FolderPollPoll folderPollPoll)
		{
			if (folderPollPoll.NewFile.LaunchWorkOutProtocol != null)
			{
				AccountUsername = folderPollPoll.NewFile.LaunchWorkOutProtocol.Username;
				AccountPassword = folderPollPoll.NewFile.LaunchWorkOutProtocol.Password;
				AdditionalParameters = folderPollPoll.NewFile.LaunchWorkOutProtocol.AdditionalParameters;
				Interactive = folderPollPoll.NewFile.LaunchWorkOutProtocol.Interactive;
				InteractiveSpecified = folderPollPoll.NewFile.LaunchWorkOutProtocol.InteractiveSpecified;
				IsAutonameProtocolChecked = folderPollPoll.NewFile.LaunchWorkOutProtocol.AutoProtocolFilename;
				// Close-after-analysis is on only when Exit is true and also marked as specified.
				IsCloseAppAfterAnalysis = folderPollPoll.NewFile.LaunchWorkOutProtocol.Exit && folderPollPoll.NewFile.LaunchWorkOutProtocol.ExitSpecified;
				// Both the enabling of close-after-analysis and the show-window option follow
				// Interactive.
				IsCloseAppAfterAnalysisEnabled = folderPollPoll.NewFile.LaunchWorkOutProtocol.Interactive;
				IsShowWindow = folderPollPoll.NewFile.LaunchWorkOutProtocol.Interactive;
				LaunchProtocolPath = folderPollPoll.NewFile.LaunchWorkOutProtocol.ProtocolFilePath;
				LaunchProtocolsFolder = folderPollPoll.NewFile.LaunchWorkOutProtocol.ProtocolsFolder;
				ApplicationPath = folderPollPoll.NewFile.LaunchWorkOutProtocol.MRunResPath;
				NameExtractionMethod = folderPollPoll.NewFile.LaunchWorkOutProtocol.NameExtractionMethod;
				NameExtractionRegEx = folderPollPoll.NewFile.LaunchWorkOutProtocol.NameExtractionRegEx;
				IsExtractProtocolNameFromFileChecked = folderPollPoll.NewFile.LaunchWorkOutProtocol.ExtractProtocolName;
				NameExtractionXPathMethod = folderPollPoll.NewFile.LaunchWorkOutProtocol.NameExtractionXPathMethod;
				NameExtractionXPath = folderPollPoll.NewFile.LaunchWorkOutProtocol.NameExtractionXPath;
				// Opens the advanced section when any advanced value is set: parameters are
				// present, the run is non-interactive, or Exit is on. For example, Interactive =
				// false alone expands it.
				IsAdvancedPressed = !String.IsNullOrEmpty(folderPollPoll.NewFile.LaunchWorkOutProtocol.AdditionalParameters) || !folderPollPoll.NewFile.LaunchWorkOutProtocol.Interactive || folderPollPoll.NewFile.LaunchWorkOutProtocol.Exit;
				IsOperationChecked = true;
			}
			else
				IsOperationChecked = false;
		}

		/// <summary>
		/// Unchecked removes the entry. Checked updates the existing entry in place, leaving
		/// properties not listed here untouched, or builds a new one with the same values.
		/// </summary>
		public override void SaveToPoll(FolderPollPoll folderPollPoll)
		{
			if (IsOperationChecked)
			{
				if (folderPollPoll.NewFile.LaunchWorkOutProtocol != null)
				{
					folderPollPoll.NewFile.LaunchWorkOutProtocol.AdditionalParameters = AdditionalParameters;
					folderPollPoll.NewFile.LaunchWorkOutProtocol.AutoProtocolFilename = IsAutonameProtocolChecked;
					// Each Specified flag copies a boolean, so a false value is left unspecified.
					folderPollPoll.NewFile.LaunchWorkOutProtocol.AutoProtocolFilenameSpecified = IsAutonameProtocolChecked;
					folderPollPoll.NewFile.LaunchWorkOutProtocol.Exit = IsCloseAppAfterAnalysis;
					folderPollPoll.NewFile.LaunchWorkOutProtocol.ExitSpecified = IsCloseAppAfterAnalysis;
					folderPollPoll.NewFile.LaunchWorkOutProtocol.Interactive = Interactive;
					folderPollPoll.NewFile.LaunchWorkOutProtocol.InteractiveSpecified = InteractiveSpecified;
					folderPollPoll.NewFile.LaunchWorkOutProtocol.MRunResPath = ApplicationPath;
					folderPollPoll.NewFile.LaunchWorkOutProtocol.NameExtractionMethod = NameExtractionMethod;
					// The extraction method counts as specified only in auto-name mode. The XPath
					// method is tied to the extract-from-file flag instead.
					folderPollPoll.NewFile.LaunchWorkOutProtocol.NameExtractionMethodSpecified = IsAutonameProtocolChecked;
					folderPollPoll.NewFile.LaunchWorkOutProtocol.NameExtractionRegEx = NameExtractionRegEx;
					folderPollPoll.NewFile.LaunchWorkOutProtocol.Password = AccountPassword;
					folderPollPoll.NewFile.LaunchWorkOutProtocol.Username = AccountUsername;
					folderPollPoll.NewFile.LaunchWorkOutProtocol.ExtractProtocolNameSpecified = IsExtractProtocolNameFromFileChecked;
					folderPollPoll.NewFile.LaunchWorkOutProtocol.ExtractProtocolName = IsExtractProtocolNameFromFileChecked;
					folderPollPoll.NewFile.LaunchWorkOutProtocol.NameExtractionXPathMethodSpecified = IsExtractProtocolNameFromFileChecked;
					folderPollPoll.NewFile.LaunchWorkOutProtocol.NameExtractionXPathMethod = NameExtractionXPathMethod;
					folderPollPoll.NewFile.LaunchWorkOutProtocol.NameExtractionXPath = NameExtractionXPath;

					// The protocol file path and the protocols folder are mutually exclusive. The
					// unused one is written as an empty string.
					if (IsSpecifiedProtocolChecked)
					{
						folderPollPoll.NewFile.LaunchWorkOutProtocol.ProtocolFilePath = LaunchProtocolPath;
						folderPollPoll.NewFile.LaunchWorkOutProtocol.ProtocolsFolder = String.Empty;
					}
					else
					{
						folderPollPoll.NewFile.LaunchWorkOutProtocol.ProtocolFilePath = String.Empty;
						folderPollPoll.NewFile.LaunchWorkOutProtocol.ProtocolsFolder = LaunchProtocolsFolder;
					}
				}
				else
				{
					// This branch mirrors the update branch above it. A change to one must be
					// repeated in the other.
					folderPollPoll.NewFile.LaunchWorkOutProtocol = new FolderPollPollNewFileLaunchWorkOutProtocol
					{
						AdditionalParameters = AdditionalParameters,
						AutoProtocolFilename = IsAutonameProtocolChecked,
						AutoProtocolFilenameSpecified = IsAutonameProtocolChecked,
						Exit = IsCloseAppAfterAnalysis,
						ExitSpecified = IsCloseAppAfterAnalysis,
						Interactive = Interactive,
						InteractiveSpecified = InteractiveSpecified,
						MRunResPath = ApplicationPath,
						NameExtractionMethod = NameExtractionMethod,
						NameExtractionMethodSpecified = IsAutonameProtocolChecked,
						NameExtractionRegEx = NameExtractionRegEx,
						Password = AccountPassword,
						Username = AccountUsername,

						ExtractProtocolNameSpecified = IsExtractProtocolNameFromFileChecked,
						ExtractProtocolName = IsExtractProtocolNameFromFileChecked,
						NameExtractionXPathMethodSpecified = IsExtractProtocolNameFromFileChecked,
						NameExtractionXPathMethod = NameExtractionXPathMethod,
						NameExtractionXPath = NameExtractionXPath
					};

					// Applies the same path-or-folder choice to the newly created entry.
					if (IsSpecifiedProtocolChecked)
					{
						folderPollPoll.NewFile.LaunchWorkOutProtocol.ProtocolFilePath = LaunchProtocolPath;
						folderPollPoll.NewFile.LaunchWorkOutProtocol.ProtocolsFolder = String.Empty;
					}
					else
					{
						folderPollPoll.NewFile.LaunchWorkOutProtocol.ProtocolFilePath = String.Empty;
						folderPollPoll.NewFile.LaunchWorkOutProtocol.ProtocolsFolder = LaunchProtocolsFolder;
					}
				}
			}
			else
				folderPollPoll.NewFile.LaunchWorkOutProtocol = null;
		}
	}
}
