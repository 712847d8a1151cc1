/*
 * Code-behind for a modal dialog that edits log settings in the LogViewModel taken from
 * DataContext. Cancel closes it with a false result. OK closes with true only when the view model
 * reports no validation errors; otherwise it logs and shows the errors and stays open. Browse
 * fills LogFilePath from a file dialog.
 */
using JetBrains.Annotations;
using NormeRex.Common;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace CastHelpers
{
    /// <summary>
    /// Interaction logic for LogSettingsWindow.xaml
    /// </summary>
    [PublicAPI]
    internal partial class LogSettingsWindow : Window
    {
        public LogSettingsWindow()
        {
            this.InitializeComponent();
        }

        public LogViewModel ViewModel
        {
            get { return (LogViewModel)DataContext; }
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            if (ViewModel.HasErrors)
            {
                Logger.Write.WarnFormat("Validation errors: {0}", this.ViewModel.Error);

                var _ = MessageBoxHelper.ShowMessage(this, "The form input is not correct, please fix the following errors and try again:\n\n" + this.ViewModel.Error,
                    "FolderPoll", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                // Returning without setting DialogResult keeps the window open so the user can
                // correct the input and press OK again.
                return;
            }

            this.DialogResult = true;
        }

        private void BrowseButton_OnClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();

            bool? result = openFileDialog.ShowDialog(Application.Current.MainWindow);            

            // The current path is kept when no file was chosen, judged by an empty FileName rather
            // than by the dialog's result.
            ViewModel.LogFilePath = string.IsNullOrEmpty(openFileDialog.FileName)
                ? ViewModel.LogFilePath
                : openFileDialog.FileName;
        }
    }
}
