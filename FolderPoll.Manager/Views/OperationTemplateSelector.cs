using System.Windows.Controls;
using System.Windows;

namespace FolderPoll.Manager.Views
{
    internal class OperationTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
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

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            if ((CastHelpers.ExtractorTryCast.TryCast(item) != null))
            {
                return this.PrintOperationTemplate;
            }

            if ((CastHelpers.SafeCastHelperC.TryCast(item) != null))
            {
                return this.TargetFolderOperationTemplate;
            }

            if ((CastHelpers.SafeCastHelperB.TryCast(item) != null))
            {
                return this.LaunchApplicationTemplate;
            }

            if ((CastHelpers.NamedPollItemTryCast.TryCast(item) != null))
            {
                return this.LaunchAssayProtocolTemplate;
            }

            return this.DefaultTemplate;
        }
    }
}
