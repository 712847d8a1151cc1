namespace CastHelpers
{
    using NormeRex.Desktop.XmlEditor;
    using NormeRex.Common;
    using FolderPoll.Core;
    using System.Windows.Navigation;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows.Input;
    using FolderPoll.Manager.Views;
    using System.Windows.Controls;
    using System.Linq;
    using System.Windows;
    using System.Collections.Generic;
    using System.Windows.Markup;
    using System;
    
    
    internal class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        private bool isRestoringTabSelection;
        
        internal System.Windows.Controls.Grid RootGrid;
        
        internal System.Windows.Controls.TabControl ManagerTabs;
        
        internal System.Windows.Controls.TabItem ServiceTab;
        
        internal System.Windows.Controls.Button ToggleServiceButton;
        
        internal System.Windows.Controls.Button RefreshButton;
        
        internal System.Windows.Controls.DataGrid PollsDataGrid;
        
        internal System.Windows.Controls.Button AddPollButton;
        
        internal System.Windows.Controls.Button EditPollButton;
        
        internal System.Windows.Controls.Button RemovePollButton;
        
        internal System.Windows.Controls.Button MovePollUpButton;
        
        internal System.Windows.Controls.TextBlock StatusTextBlock;
        
        internal System.Windows.Controls.Button ApplyChangesButton;
        
        internal System.Windows.Controls.TabItem ConfigTab;
        
        internal XmlEditorControl XmlEditor;
        
        private bool _contentLoaded;
        
        public MainWindow() {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnWindowLoaded);
            this.DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.OnDataContextChanged);
        }
        
        private PollServicesViewModel ViewModel {
            get {
                return ((PollServicesViewModel)this.DataContext);
            }
        }
        
        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            this.XmlEditor.XmlText = this.ViewModel.XmlConfiguration;
            this.ViewModel.XmlConfigurationChanged += this.OnXmlConfigurationChanged;
            this.ViewModel.ValidationErrorsRequested += this.OnValidationErrorsRequested;
            this.ViewModel.FolderPollViewModel.XmlEditorHasChanges = false;
            this.ViewModel.FolderPollViewModel.ConfigTableHasChanges = false;
        }
        
        private void OnWindowLoaded(object sender, System.Windows.RoutedEventArgs e) {
            this.ManagerTabs.Items.CurrentChanging -= new System.ComponentModel.CurrentChangingEventHandler(this.ManagerTabs_OnCurrentChanging);
            this.ManagerTabs.Items.CurrentChanging += new System.ComponentModel.CurrentChangingEventHandler(this.ManagerTabs_OnCurrentChanging);
            this.ManagerTabs.IsSynchronizedWithCurrentItem = new System.Nullable<bool>(true);
        }
        
        private void UIElement_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            var dataGrid = sender as System.Windows.Controls.DataGrid;
            if ((dataGrid != null)) {
                dataGrid.SelectedItem = null;
            }
        }
        
        private void XmlEditorControl_OnTextChanged(object sender, System.Windows.RoutedEventArgs routedEventArgs) {
            string xml = XmlEditor.XmlText;
            if ((string.Compare(xml, ViewModel.XmlConfiguration, System.StringComparison.Ordinal) != 0)) {
                ViewModel.FolderPollViewModel.XmlEditorHasChanges = true;
                this.ViewModel.XmlConfiguration = xml;
            }
        }
        
        private void Hyperlink_OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
        
        private void FolderPath_OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
            if ((ViewModel.FolderPollViewModel.SelectedPollViewModel.Poll.Folder.Length <= 2)) {
                string message = (ViewModel.FolderPollViewModel.SelectedPollViewModel.Poll.Folder + " incorrect path. Please provide a valid folder for polling.");
                this.ShowError(message);
                return;
            }
            if (System.IO.Directory.Exists(e.Uri.LocalPath)) {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.LocalPath));
                e.Handled = true;
                return;
            }
            this.ShowError(e.Uri.LocalPath + " does not exist. Please provide a valid folder for polling.");
        }
        
        private void MainWindowDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (((App)System.Windows.Application.Current).IsClosing) {
                return;
            }
            if (!this.ViewModel.FolderPollViewModel.ConfigTableHasChanges) {
                if (!this.ViewModel.FolderPollViewModel.XmlEditorHasChanges) {
                    return;
                }
            }
            if ((System.Windows.MessageBox.Show(this, "There are changes that have not been saved. If you exit the application these changes will be lost. Are you sure that you would like to exit now?", "Folder Poll", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation) != System.Windows.MessageBoxResult.Yes)) {
                e.Cancel = true;
            }
        }
        
        private void ManagerTabs_OnCurrentChanging(object sender, System.ComponentModel.CurrentChangingEventArgs e) {
            if (isRestoringTabSelection) {
                return;
            }
            if (!e.IsCancelable) {
                return;
            }
            var concreteTab = ((System.ComponentModel.ICollectionView)sender).CurrentItem;
            var removeItem = false;
            if ((concreteTab == this.ServiceTab)) {
                removeItem = !this.TryApplyChanges(forceApply: false, revertOnDecline: true);
            }
            else {
                removeItem = !this.TryApplyChanges(forceApply: false, revertOnDecline: true);
            }
            if (removeItem) {
                e.Cancel = true;
                isRestoringTabSelection = true;
                this.ManagerTabs.SelectedItem = concreteTab;
                isRestoringTabSelection = false;
            }
        }
        
        private void OnApplyConfigChangesButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            this.TryApplyChanges(forceApply: false, revertOnDecline: false);
        }
        
        private void OnToggleServiceStateButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.ViewModel.FolderPollViewModel.ConfigTableHasChanges || this.ViewModel.FolderPollViewModel.XmlEditorHasChanges)) {
                if ((System.Windows.MessageBox.Show(this, "Do you want to apply the recent unsaved changes?", "Folder Poll", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)) {
                    if (!this.TryApplyChanges(forceApply: true, revertOnDecline: false)) {
                        return;
                    }
                }
            }
            string message;
            if (!this.ViewModel.TryStartService(out message)) {
                this.ShowError(message);
            }
        }
        
        private bool TryApplyChanges(bool forceApply, bool revertOnDecline = false) {
            if (!this.ViewModel.FolderPollViewModel.ConfigTableHasChanges) {
                if (!this.ViewModel.FolderPollViewModel.XmlEditorHasChanges) {
                    return true;
                }
            }
            string message = null;
            bool success = false;
            try {
                success = this.ViewModel.TryValidateXml(out message);
            }
            catch (System.Exception exc) {
                Logger.Write.Error("Poll unsaved changes validation error.", exc);
                message = exc.Message;
            }
            if (!string.IsNullOrEmpty(message)) {
                System.Windows.MessageBox.Show(this, message, "Folder Poll", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return false;
            }
            bool noPolls = !ViewModel.FolderPollConfiguration.Polls.Any();
            if (!(forceApply || (noPolls ? this.ConfirmRemoveAllConfiguration() : this.ConfirmApplyChanges(revertOnDecline)))) {
                if (!revertOnDecline || this.ViewModel.TryRevertConfiguration(out message)) {
                    return true;
                }
                this.ShowError(message);
                return false;
            }
            if (!this.ViewModel.TryApplyConfiguration(out message)) {
                this.ShowError(message);
                return false;
            }
            if (!noPolls) {
                if (!forceApply) {
                    if ((ViewModel.PollingServiceStatus != ServiceStatus.Stopped)) {
                        this.ViewModel.PollingServiceStatus = ServiceStatus.Outdated;
                    }
                    if ((System.Windows.MessageBox.Show(this, "The configuration has been updated. Do you want to start the Folder Poll service now?", "Folder Poll", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)) {
                        if (this.ViewModel.TryStartService(out message)) {
                            return true;
                        }
                        this.ShowError(message);
                        return false;
                    }
                }
            }
            string warning = this.ViewModel.GetMissingFoldersMessage();
            if ((warning != null)) {
                System.Windows.MessageBox.Show(this, warning, "Folder Poll", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
            return true;
        }
        
        private void ShowInfo(string message) {
            this.ViewModel.NotificationService.Show(message, "Folder Poll", NormeRex.Desktop.Notifications.NotificationType.Information, null);
        }
        
        private void ShowError(string message) {
            this.ViewModel.NotificationService.Show(message, "Folder Poll", NormeRex.Desktop.Notifications.NotificationType.Error, null);
        }
        
        private bool ConfirmApplyChanges(bool revertOnDecline) {
            string message =
                (revertOnDecline ? "Do you want to apply these changes (if No is selected these changes will be lost)?" : "Are you sure that you want apply this configuration?");
            return (System.Windows.MessageBox.Show(this, message, "Folder Poll", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes);
        }
        
        private bool ConfirmRemoveAllConfiguration() {
            string template = "Applying this change will {1}remove all folder poll configuration data{0}. Are you sure you want to continue?";
            string logMessage = null;
            if (!this.ViewModel.FolderPollViewModel.IsLogEnabled) {
                logMessage = string.Empty;
            }
            else {
                logMessage = " (including the log configuration settings)";
            }
            string serviceStopping = null;
            if ((this.ViewModel.PollingServiceStatus != ServiceStatus.Running)) {
                serviceStopping = string.Empty;
            }
            else {
                serviceStopping = "stop the service and ";
            }
            string message = string.Format(template, logMessage, serviceStopping);
            return (System.Windows.MessageBox.Show(this, message, "Folder Poll", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "7.0.10.0")]
        public void InitializeComponent() {
            if (this._contentLoaded) {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/FolderPoll.Manager;V10.3.242.907;component/casthelpers/mainwindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "7.0.10.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "7.0.10.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((System.Windows.Window)(target)).Closing += this.MainWindowDialog_Closing;
            return;
            case 2:
            this.RootGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.ManagerTabs = ((System.Windows.Controls.TabControl)(target));
            return;
            case 4:
            this.ServiceTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 5:
            ((System.Windows.Controls.Button)(target)).Click += this.OnToggleServiceStateButtonClick;
            return;
            case 6:
            this.ToggleServiceButton = ((System.Windows.Controls.Button)(target));
            return;
            case 7:
            this.RefreshButton = ((System.Windows.Controls.Button)(target));
            return;
            case 8:
            this.PollsDataGrid = ((System.Windows.Controls.DataGrid)(target));
            this.PollsDataGrid.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.UIElement_OnMouseLeftButtonDown);
            return;
            case 10:
            this.AddPollButton = ((System.Windows.Controls.Button)(target));
            return;
            case 11:
            this.EditPollButton = ((System.Windows.Controls.Button)(target));
            return;
            case 12:
            this.RemovePollButton = ((System.Windows.Controls.Button)(target));
            return;
            case 13:
            this.MovePollUpButton = ((System.Windows.Controls.Button)(target));
            return;
            case 14:
            this.StatusTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 15:
            this.ApplyChangesButton = ((System.Windows.Controls.Button)(target));
            this.ApplyChangesButton.Click += new System.Windows.RoutedEventHandler(this.OnApplyConfigChangesButtonClick);
            return;
            case 16:
            this.ConfigTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 17:
            this.XmlEditor = ((NormeRex.Desktop.XmlEditor.XmlEditorControl)(target));
            this.XmlEditor.TextChanged += new System.Windows.RoutedEventHandler(this.XmlEditorControl_OnTextChanged);
            return;
            case 18:
            ((System.Windows.Controls.Button)(target)).Click += this.OnApplyConfigChangesButtonClick;
            return;
            case 19:
            ((System.Windows.Documents.Hyperlink)(target)).RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(this.Hyperlink_OnRequestNavigate);
            return;
            }
            this._contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "7.0.10.0")]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            if ((connectionId == 9)) {
            ((System.Windows.Documents.Hyperlink)(target)).RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(this.FolderPath_OnRequestNavigate);
            }
        }
        
        private void OnXmlConfigurationChanged(string xml) {
            XmlEditor.XmlText = xml;
        }
        
        private System.Collections.Generic.List<string> OnValidationErrorsRequested() {
            return XmlEditor.ValidateXml();
        }
    }
}
