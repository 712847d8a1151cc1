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
        private readonly System.Collections.ObjectModel.ObservableCollection<MacroDefinition> macros;
        private string argumentsString;

        public MacroArgumentsViewModel() {
            macros = new System.Collections.ObjectModel.ObservableCollection<MacroDefinition> {
                new MacroDefinition("<SourceFilePath>", "Full path of the processed file."),
                new MacroDefinition("<SourceFileName>", "File name and extension of the processed file, e.g., \"file.txt\"."),
                new MacroDefinition("<SourceFileNameNoExt>", "File name of the processed file, e.g., \"file\"."),
                new MacroDefinition("<SourceFileNameNoExtNoQuotes>", "Unquoted file name of the processed file, e.g., file."),
                new MacroDefinition("<SourceFolder>", "Folder of the processed file, e.g., \"c:\\MyFolder\"."),
                new MacroDefinition("<SourceFolderNoQuotes>", "Unquoted folder of the processed file, e.g., c:\\MyFolder."),
                new MacroDefinition("<CopiedFilePath>", "Full path of the copied file (if the copy operation is performed)."),
                new MacroDefinition("<MovedFilePath>", "Full path of the moved file (if the move operation is performed).")
            };
        }

        public System.Collections.Generic.IEnumerable<MacroDefinition> MacrosCollection { get { return macros; } }

        public string ArgumentsString {
            get { return argumentsString; }
            set {
                if (value == argumentsString) {
                    return;
                }

                argumentsString = value;
                RaisePropertyChanged(() => ArgumentsString);
            }
        }
    }
}
