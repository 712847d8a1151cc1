using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FolderPoll.Manager.Views
{
    /// <summary>
    /// Runs a command with the selected items each time the selection of a multi-selector (a data grid) changes.
    /// </summary>
    internal static class SelectionChangedCommand
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", typeof(ICommand), typeof(SelectionChangedCommand), new PropertyMetadata(null, OnCommandChanged));

        public static ICommand GetCommand(DependencyObject element) => (ICommand)element.GetValue(CommandProperty);

        public static void SetCommand(DependencyObject element, ICommand value) => element.SetValue(CommandProperty, value);

        private static void OnCommandChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (element is DataGrid grid)
            {
                // Unsubscribing first keeps a single handler when the command is set again.
                // Setting the command to null leaves the handler, which then does nothing.
                // Elements other than DataGrid are ignored.
                grid.SelectionChanged -= OnSelectionChanged;
                grid.SelectionChanged += OnSelectionChanged;
            }
        }

        private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var grid = (DataGrid)sender;
            // SelectedItems is the grid's live list, so a command that keeps it must copy it.
            GetCommand(grid)?.Execute(grid.SelectedItems);
        }
    }
}
