/*
 * Picks a WPF DataTemplate for each displayed item according to the item's runtime type, so one
 * list can show PrintOperation, FolderActionViewModel, LaunchOperation and AssayProtocolViewModel
 * items with different layouts. The five templates are plain properties that must be assigned, for
 * example in XAML, before SelectTemplate runs, since the selector only hands back whatever was
 * stored.
 */
using System.Windows.Controls;
using System.Windows;

namespace FolderPoll.Manager.Views
{
    internal class OperationTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        /// <summary>
        /// Backing fields stay null until their property is set, and SelectTemplate then returns
        /// that null.
        /// </summary>
        private System.Windows.DataTemplate printOperationTemplate;

        private System.Windows.DataTemplate targetFolderOperationTemplate;

        private System.Windows.DataTemplate launchApplicationTemplate;

        private System.Windows.DataTemplate launchAssayProtocolTemplate;

        private System.Windows.DataTemplate defaultTemplate;

        public OperationTemplateSelector()
        {
        }

        public System.Windows.DataTemplate PrintOperationTemplate
        {
            get
            {
                return this.printOperationTemplate;
            }

            set
            {
                this.printOperationTemplate = value;
            }
        }

        public System.Windows.DataTemplate TargetFolderOperationTemplate
        {
            get
            {
                return this.targetFolderOperationTemplate;
            }

            set
            {
                this.targetFolderOperationTemplate = value;
            }
        }

        public System.Windows.DataTemplate LaunchApplicationTemplate
        {
            get
            {
                return this.launchApplicationTemplate;
            }

            set
            {
                this.launchApplicationTemplate = value;
            }
        }

        public System.Windows.DataTemplate LaunchAssayProtocolTemplate
        {
            get
            {
                return this.launchAssayProtocolTemplate;
            }

            set
            {
                this.launchAssayProtocolTemplate = value;
            }
        }

        public System.Windows.DataTemplate DefaultTemplate
        {
            get
            {
                return this.defaultTemplate;
            }

            set
            {
                this.defaultTemplate = value;
            }
        }

        /// <summary>
        /// Tests run in a fixed order and the first match wins, so an item that passed several
        /// checks would get the earlier template; the container argument is never used.
        /// </summary>
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            if (item is CastHelpers.PrintOperation)
            {
                return this.PrintOperationTemplate;
            }

            // FolderActionViewModel items map to TargetFolderOperationTemplate, whose name does
            // not follow the type's.
            if (item is CastHelpers.FolderActionViewModel)
            {
                return this.TargetFolderOperationTemplate;
            }

            if (item is CastHelpers.LaunchOperation)
            {
                return this.LaunchApplicationTemplate;
            }

            if (item is CastHelpers.AssayProtocolViewModel)
            {
                return this.LaunchAssayProtocolTemplate;
            }

            // A null item fails every type test and lands here too.
            return this.DefaultTemplate;
        }
    }
}
