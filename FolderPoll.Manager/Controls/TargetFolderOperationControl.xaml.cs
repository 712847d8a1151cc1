/*
 * Lets the user choose a target folder with a Windows Forms folder browser and stores it in the
 * FolderActionViewModel that serves as DataContext.
 */
using System.Windows.Forms;

using CastHelpers;

namespace FolderPoll.Manager.Controls
{
    public partial class TargetFolderOperationControl
    {
        public TargetFolderOperationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The associated <see cref="FolderActionViewModel" />.
        /// </summary>
        private FolderActionViewModel ViewModelBase => DataContext as FolderActionViewModel;

        /// <summary>
        /// Shows the folder browser dialog and sets the target folder.
        /// </summary>
        private void OnBrowseFolderButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The current folder is passed in as the fallback, so cancelling reassigns the
            // unchanged value.
            ViewModelBase.TargetFolder = BrowseFolder(ViewModelBase.TargetFolder);
        }

        #region Private methods

        /// <summary>
        /// Returns the selected path after OK. It returns the given folder, null by default, on
        /// cancel or when SelectedPath is null.
        /// </summary>
        private string BrowseFolder(string folder = null)
        {
            var dialog = new FolderBrowserDialog();

            return dialog.ShowDialog() == DialogResult.OK
                   ? dialog.SelectedPath ?? folder
                   : folder;
        }

        #endregion
    }
}
