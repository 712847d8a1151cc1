/*
 * Code-behind for the poll configuration dialog, whose DataContext must be a PollEditViewModel. It
 * implements IWin32Window so it can be the owner of WinForms dialogs such as the folder browser.
 * OK refreshes and validates the view model, and on errors it logs them, shows them and keeps the
 * dialog open. Otherwise it applies the poll, marks the main configuration table as changed
 * through the container and closes with a true result.
 */
namespace CastHelpers {
    using FolderPoll.Manager;
    using NormeRex.Common;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Media3D;
    using System.Windows.Shell;
    using Unity;


    /// <summary>
    /// PollConfigurationWindow
    /// </summary>
    internal partial class PollConfigurationWindow : System.Windows.Window, System.Windows.Forms.IWin32Window {
        private readonly nint windowHandle;

        public PollConfigurationWindow() {
            this.InitializeComponent();
            // During construction the native window usually does not exist yet, so this value is
            // normally IntPtr.Zero, and Handle falls back to a live lookup.
            windowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
        }

        public nint Handle {
            get {
                // A zero cached handle is looked up again on every call, so a handle is returned
                // once the window has been created.
                if (windowHandle == System.IntPtr.Zero) {
                    return new System.Windows.Interop.WindowInteropHelper(this).Handle;
                }
                return windowHandle;
            }
        }

        private PollEditViewModel ViewModel {
            get {
                // A DataContext of another type throws InvalidCastException here, and a null
                // DataContext returns null.
                return ((PollEditViewModel)(this.DataContext));
            }
        }

        private void OnOKButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            // Refreshes the operations first so that HasErrors and Error reflect the current
            // input.
            this.ViewModel.RefreshOperations();
            
            if (this.ViewModel.HasErrors) {
                NormeRex.Common.Logger.Write.WarnFormat("Validation errors: {0}", this.ViewModel.Error);
                MessageBoxHelper.ShowMessage(this, "The form input is not correct, please fix the following errors and try again:\n\n" + this.ViewModel.Error, "FolderPoll", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return;
            }
            // Runs only when validation passed, so invalid input never reaches the operations.
            this.ViewModel.ApplyPollToOperations();
            this.ViewModel.Container.Resolve<PollServicesViewModel>().FolderPollViewModel.ConfigTableHasChanges = true;
            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // caller.
            DialogResult = true;
        }

        private string BrowseForFolder(string defaultPath = null) {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            // Cancelling returns defaultPath, so the caller's value is assigned back unchanged.
            if (dialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK) {
                return defaultPath;
            }
            return dialog.SelectedPath ?? defaultPath;
        }

        private void OnCancelButtonClick(object sender, System.Windows.RoutedEventArgs e) {
        }

        private void OnBrowsePollFolderButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            // Passing the current folder as the default leaves Folder unchanged when the user
            // cancels the browser.
            this.ViewModel.Folder = BrowseForFolder(this.ViewModel.Folder);
        }
    }
}
