/*
 * Code-behind for the assay protocol launch settings. It copies the account password between the
 * PasswordBox and AssayProtocolViewModel by hand: it fills the box once on load and pushes every
 * change back. It also lets the user pick a protocol file or a protocols folder, and writes the
 * choice into the view model.
 */
using System.Windows.Forms;

using CastHelpers;

using Application = System.Windows.Application;
using UserControl = System.Windows.Controls.UserControl;

namespace FolderPoll.Manager.Controls
{
    public partial class LaunchAssayProtocolControl : UserControl
    {
        public LaunchAssayProtocolControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The associated <see cref="AssayProtocolViewModel" />.
        /// </summary>
        private AssayProtocolViewModel ViewModel => DataContext as AssayProtocolViewModel;

        /// <summary>
        /// Fills the password box with the <see cref="AssayProtocolViewModel.AccountPassword" /> value.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // A missing view model or null password shows an empty box instead of failing.
            AccountPasswordBox.Password = ViewModel?.AccountPassword ?? string.Empty;
        }

        /// <summary>
        /// Sets the <see cref="AssayProtocolViewModel.AccountPassword" /> value.
        /// </summary>
        private void OnAccountPasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // Password changes are ignored while DataContext is not an AssayProtocolViewModel.
            if (ViewModel != null)
            {
                ViewModel.AccountPassword = AccountPasswordBox.Password;
            }
        }

        /// <summary>
        /// Sets the <see cref="AssayProtocolViewModel.LaunchProtocolPath" /> value.
        /// </summary>
        private void OnSetWorkOutProtocolFilePathButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
                         {
                             Filter = "Assay Protocol|*.apr"
                         };

            // Both the filter and the starting folder come from the view model.
            dialog.Filter = ViewModel.FileFilter;
            dialog.InitialDirectory = ViewModel.DefaultProtocolsFolder;

            // Cancelling keeps the existing LaunchProtocolPath.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                ViewModel.LaunchProtocolPath = dialog.FileName;
            }
        }

        /// <summary>
        /// Sets the <see cref="AssayProtocolViewModel.LaunchProtocolsFolder" /> value.
        /// </summary>
        private void OnSetWorkOutProtocolsFolderPathButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var dialog = new FolderBrowserDialog();

            // The browser opens at the current protocols folder when one is set, and otherwise at
            // the default folder.
            dialog.SelectedPath = string.IsNullOrEmpty(ViewModel.LaunchProtocolsFolder) == false
                                  ? ViewModel.LaunchProtocolsFolder
                                  : ViewModel.DefaultProtocolsFolder;

            // The property is assigned in every case. On cancel, or when SelectedPath is null, it
            // gets its own current value back, so only an OK with a path changes it.
            ViewModel.LaunchProtocolsFolder = dialog.ShowDialog() == DialogResult.OK
                                              ? dialog.SelectedPath ?? ViewModel.LaunchProtocolsFolder
                                              : ViewModel.LaunchProtocolsFolder;
        }
    }
}
