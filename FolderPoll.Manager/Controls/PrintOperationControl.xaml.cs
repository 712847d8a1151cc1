/*
 * Code-behind for the print operation view; it only initializes its components.
 */
using System.Windows.Forms;

namespace FolderPoll.Manager.Controls
{
    public partial class PrintOperationControl
    {
        public PrintOperationControl()
        {
            InitializeComponent();
        }
    }
}
