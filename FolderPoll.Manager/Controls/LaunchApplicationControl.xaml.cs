/*
 * Lets the user pick the program to launch with a Windows Forms file dialog, and edit its
 * arguments in a modal dialog. Both handlers write results back into the LaunchOperation that
 * serves as DataContext. They assume the DataContext is set to a LaunchOperation.
 */
using System.Windows.Forms;

using CastHelpers;

using Unity;

namespace FolderPoll.Manager.Controls
{
    public partial class LaunchApplicationControl
    {
        public LaunchApplicationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The associated <see cref="LaunchOperation" />.
        /// </summary>
        private LaunchOperation ViewModel => DataContext as LaunchOperation;

        /// <summary>
        /// Sets the <see cref="LaunchOperation.LaunchApplication" /> value.
        /// </summary>
        private void OnSetApplicationButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only one existing file on an existing path can be picked.
            var dialog = new OpenFileDialog
                         {
                             CheckPathExists = true,
                             CheckFileExists = true,
                             Multiselect = false
                         };

            // Cancelling leaves LaunchApplication unchanged.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                ViewModel.LaunchApplication = dialog.FileName;
            }
        }

        /// <summary>
        /// Shows edit window for the <see cref="LaunchOperation.LaunchArguments" />.
        /// </summary>
        private void OnManageApplicationArgumentsButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The arguments view model is resolved from the Unity container held by the
            // operation's PollViewModel, so the dialog gets its dependencies from there.
            var editWindow = new ApplicationArgumentsDialog
                             {
                                 DataContext = ViewModel.PollViewModel.Container.Resolve<MacroArgumentsViewModel>()
                             };

            // The dialog is seeded with the current arguments before it is shown, so the user
            // edits them rather than starting empty.
            editWindow.ViewModel.ArgumentsString = ViewModel.LaunchArguments;

            // ShowDialog returns a nullable bool, and only true copies the edited string back.
            // False or null keeps the previous arguments.
            if (editWindow.ShowDialog() == true)
            {
                ViewModel.LaunchArguments = editWindow.ViewModel.ArgumentsString;
            }
        }
    }
}
