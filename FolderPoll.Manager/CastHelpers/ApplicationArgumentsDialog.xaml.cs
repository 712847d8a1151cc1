using System.Windows;

namespace CastHelpers
{
    /// <summary>
    /// Edits the arguments of the Launch operation, listing the macros they can hold.
    /// </summary>
    internal partial class ApplicationArgumentsDialog : Window
    {
        public ApplicationArgumentsDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The cast fails unless the caller has set a MacroArgumentsViewModel as DataContext before
        /// this is read.
        /// </summary>
        public MacroArgumentsViewModel ViewModel => (MacroArgumentsViewModel)this.DataContext;

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
