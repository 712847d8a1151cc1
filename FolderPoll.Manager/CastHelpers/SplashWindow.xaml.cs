using System.Windows;

namespace CastHelpers
{
    /// <summary>
    /// The window shown while the Manager starts.
    /// </summary>
    internal partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            // Loads the window's XAML markup; without it the window is empty.
            this.InitializeComponent();
        }
    }
}
