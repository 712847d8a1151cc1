/*
 * Holds the fixed list of launch-argument macros shown to the user, together with an editable
 * arguments string. The constructor builds the macro list once, and MacrosCollection hands that
 * same list to data binding. ArgumentsString raises a change notification only when its text
 * really changes, so bound controls are not refreshed for repeated identical values.
 */
namespace CastHelpers {
    using FolderPoll.Core;
    using FolderPoll.Manager.Annotations;
    using NormeRex.Common.Desktop;
    using NormeRex.PlugIns;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Media;
    using System.Windows;
    using System.Windows.Controls;
    using GalaSoft.MvvmLight;
    using System.Collections.Generic;


    // ReSharper disable once ClassNeverInstantiated.Global
    [UsedImplicitly]
    internal class MacroArgumentsViewModel : GalaSoft.MvvmLight.ViewModelBase {
        /// <summary>
        /// Filled only in the constructor and never changed afterwards in this class, so its eight
        /// entries stay fixed for the life of the view model.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<MacroDefinition> macros;
        private string argumentsString;

        public MacroArgumentsViewModel() {
            // Each key is a constant from FolderPollOperationsExtensions, paired with the text
            // shown beside it, and the order here is the order in which the entries are listed.
            macros = new System.Collections.ObjectModel.ObservableCollection<MacroDefinition> {
                new MacroDefinition(FolderPollOperationsExtensions.LaunchArgsSourceFilePathKey, "Full path of the processed file."),
                new MacroDefinition(FolderPollOperationsExtensions.LaunchArgsSourceFileName, "File name and extension of the processed file, e.g., \"file.txt\"."),
                new MacroDefinition(FolderPollOperationsExtensions.LaunchArgsSourceFileNameNoExt, "File name of the processed file, e.g., \"file\"."),
                new MacroDefinition(FolderPollOperationsExtensions.LaunchArgsSourceFileNameNoExtNoQuotes, "Unquoted file name of the processed file, e.g., file."),
                new MacroDefinition(FolderPollOperationsExtensions.LaunchArgsSourceFolder, "Folder of the processed file, e.g., \"c:\\MyFolder\"."),
                new MacroDefinition(FolderPollOperationsExtensions.LaunchArgsSourceFolderNoQuotes, "Unquoted folder of the processed file, e.g., c:\\MyFolder."),
                new MacroDefinition(FolderPollOperationsExtensions.LaunchArgsCopiedFilePathKey, "Full path of the copied file (if the copy operation is performed)."),
                new MacroDefinition(FolderPollOperationsExtensions.LaunchArgsMovedFilePathKey, "Full path of the moved file (if the move operation is performed).")
            };
        }

        /// <summary>
        /// Returns the backing collection itself rather than a copy, typed as IEnumerable so the
        /// property offers no add or remove members.
        /// </summary>
        public System.Collections.Generic.IEnumerable<MacroDefinition> MacrosCollection { get { return macros; } }

        public string ArgumentsString {
            get { return argumentsString; }
            set {
                // Skips the notification when the same text is assigned again: setting "a" twice
                // raises PropertyChanged only once.
                if (value == argumentsString) {
                    return;
                }

                argumentsString = value;
                // MvvmLight reads the property name from the lambda, so renaming ArgumentsString
                // keeps the notification name correct.
                RaisePropertyChanged(() => ArgumentsString);
            }
        }
    }
}
