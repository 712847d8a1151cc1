// Stand-in for the maker's NormeRex.Common message box helper (WPF).
using System.Windows;

namespace NormeRex.Common
{
    public static class MessageBoxHelper
    {
        /// <summary>Shows a message box over the main window.</summary>
        public static MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            return ShowMessage(Application.Current?.MainWindow, message, caption, buttons, image);
        }

        /// <summary>Shows a message box over the owner window.</summary>
        public static MessageBoxResult ShowMessage(Window owner, string message, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            return owner == null
                ? MessageBox.Show(message, caption, buttons, image)
                : MessageBox.Show(owner, message, caption, buttons, image);
        }
    }
}
