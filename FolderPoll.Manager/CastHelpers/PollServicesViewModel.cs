using FolderPoll.Core;
using FolderPoll.Manager.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using NormeRex.Common;
using NormeRex.Common.Desktop.Configuration;
using NormeRex.Desktop.Licensing.Common;
using NormeRex.Desktop.Notifications;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Unity;

namespace CastHelpers
{
  /// <summary>
  ///     Represents the view model for the poll services page.
  /// </summary>
  internal class PollServicesViewModel : ViewModelBase
  {
    #region Constants and Fields

    /// <summary>
    ///     Holds path for loading wait icon on Service Loading page.
    /// </summary>
    private const string WaitingIcon = "../Assets/Icons/WaitingIcon.png";

    /// <summary>
    ///     Holds a reference to unity container.
    /// </summary>
    private readonly IUnityContainer container;

    /// <summary>
    ///     Holds the polling service status.
    /// </summary>
    private ServiceStatus pollingServiceStatus;

    /// <summary>
    ///     Represents a value that indicates whether the Service tab is the selected tab.
    /// </summary>
    private bool isServiceTabSelected;

    /// <summary>
    ///     Represents a value that indicates whether the start service button is enabled.
    /// </summary>
    private bool isStartServiceButtonEnabled;

    /// <summary>
    ///     Represents a value that indicates whether the start service button is visible.
    /// </summary>
    private bool isStartServiceButtonVisible;

    /// <summary>
    ///     Represents a value that indicates whether the Xml tab is the selected tab.
    /// </summary>
    private bool isXmlTabSelected;

    /// <summary>
    ///     Represents the logo image.
    /// </summary>
    private string logo;

    /// <summary>
    ///     Represents the service status, containing the path to the service status image.
    /// </summary>
    private string serviceStatus;

    /// <summary>
    ///     Represents the icon of the start service button.
    /// </summary>
    private string startButtonIcon;

    /// <summary>
    ///     Represents the text that appears on the start service button.
    /// </summary>
    private string startButtonText;

    /// <summary>
    ///     Represents the text that appears in the summary.
    /// </summary>
    private string summaryText;

    /// <summary>
    ///     Represents the xml configuration.
    /// </summary>
    private string xmlConfiguration;

    /// <summary>
    ///     Represents the assembly version.
    /// </summary>
    private string assemblyVersion;

    #endregion

    #region Constructors

    /// <summary>
    ///     Initializes a new instance of the <see cref="PollServicesViewModel" /> class: its commands, the configuration
    ///     shown in the XML tab, and the service status.
    /// </summary>
    /// <param name="container">The unity container.</param>
    public PollServicesViewModel(IUnityContainer container)
    {
      // Every service is resolved from this container on each property access; no property keeps a
      // reference of its own.
      this.container = container ?? throw new ArgumentNullException(nameof(container));

      this.AddNewPollCommand = new RelayCommand(this.AddNewPollCommandExecute);
      this.EditPollCommand = new RelayCommand(this.EditPollCommandExecute);
      this.EnablePollCommand = new RelayCommand(this.EnablePollCommandExecute);
      this.OpenLogFileCommand = new RelayCommand(this.OpenLogFileCommandExecute);
      this.OpenLogSettingsCommand = new RelayCommand(this.OpenLogSettingsCommandExecute);
      this.ReloadPollsFromFileCommand = new RelayCommand(this.ReloadPollsFromFileCommandExecute);
      this.RemoveSelectedPollCommand = new RelayCommand(this.RemoveSelectedPollCommandExecute);
      this.ShowLicensingDetailsCommand = new RelayCommand(this.ShowLicensingDetailsCommandExecute);
      this.ShowHelpCommand = new RelayCommand(this.ShowHelpCommandExecute);

      // The handler is subscribed before the initial XML is read. The field is set directly, so no
      // XmlConfigurationChanged is raised during construction.
      this.FolderPollConfiguration.ConfigurationChanged += this.PollConfigurationChanged;
      this.xmlConfiguration = this.FolderPollConfiguration.ToString();
      this.AssemblyVersion = GetAssemblyVersion();
      // Set through the property so that UpdateControlsState runs and the button, icon and summary
      // match the initial status. That call resolves FolderPollViewModel, so it must already be
      // resolvable here.
      this.PollingServiceStatus = this.PollServiceManager.GetCurrentServiceStatus();
    }

    #endregion

    #region Public Events

    /// <summary>
    ///     Occurs when the xml configuration has changed.
    /// </summary>
    public event Action<string> XmlConfigurationChanged;

    /// <summary>
    ///     Occurs when the validation errors of the xml configuration are requested.
    /// </summary>
    public event Func<List<string>> ValidationErrorsRequested;

    #endregion

    #region Public Properties

    /// <summary>
    ///     Gets the container.
    /// </summary>
    public IUnityContainer Container => this.container;

    /// <summary>
    ///     Gets the notification service.
    /// </summary>
    /// <value>The notification service.</value>
    public INotificationService NotificationService => this.Container.Resolve<INotificationService>();

    /// <summary>
    ///     Gets the folder poll view model.
    /// </summary>
    public PollConfigurationViewModel FolderPollViewModel => this.Container.Resolve<PollConfigurationViewModel>();

    /// <summary>
    ///     Gets the poll service manager.
    /// </summary>
    public ApplicationService PollServiceManager => this.Container.Resolve<ApplicationService>();

    /// <summary>
    ///     Gets the folder poll configuration.
    /// </summary>
    public FolderPollConfiguration FolderPollConfiguration => this.Container.Resolve<FolderPollConfiguration>();

    /// <summary>
    ///     Gets the licensing manager.
    /// </summary>
    public ILicensingManager LicensingManager => this.Container.Resolve<ILicensingManager>();

    /// <summary>
    ///     Gets the disk operations manager.
    /// </summary>
    public IDiskOperationsManager DiskOperationsManager => this.Container.Resolve<IDiskOperationsManager>();

    /// <summary>
    ///     Gets the log writer.
    /// </summary>
    private ILogWriter LogWriter => this.Container.Resolve<ILogWriter>();

    /// <summary>
    ///     Gets or sets the polling service status.
    /// </summary>
    public ServiceStatus PollingServiceStatus
    {
      get => this.pollingServiceStatus;

      set
      {
        // No PropertyChanged is raised for this property itself. The dependent icon, text and
        // button properties raise their own notifications in UpdateControlsState.
        this.pollingServiceStatus = value;
        this.UpdateControlsState();
      }
    }

    /// <summary>
    ///     Gets a value indicating whether the Service tab is the selected tab.
    /// </summary>
    public bool IsServiceTabSelected
    {
      get => this.isServiceTabSelected;

      set
      {
        this.isServiceTabSelected = value;
        this.RaisePropertyChanged(() => this.IsServiceTabSelected);
      }
    }

    /// <summary>
    ///     Gets a value indicating whether the start service button is enabled.
    /// </summary>
    public bool IsStartServiceButtonEnabled
    {
      get => this.isStartServiceButtonEnabled;

      set
      {
        this.isStartServiceButtonEnabled = value;
        this.RaisePropertyChanged(() => this.IsStartServiceButtonEnabled);
      }
    }

    /// <summary>
    ///     Gets a value indicating whether the start service button is visible.
    /// </summary>
    public bool IsStartServiceButtonVisible
    {
      get => this.isStartServiceButtonVisible;

      set
      {
        this.isStartServiceButtonVisible = value;
        this.RaisePropertyChanged(() => this.IsStartServiceButtonVisible);
      }
    }

    /// <summary>
    ///     Gets a value indicating whether the Xml tab is the selected tab.
    /// </summary>
    public bool IsXmlTabSelected
    {
      get => this.isXmlTabSelected;

      set
      {
        this.isXmlTabSelected = value;
        this.RaisePropertyChanged(() => this.IsXmlTabSelected);
      }
    }

    /// <summary>
    ///     Gets a value indicating whether xml editor panel is visible.
    /// </summary>
    public bool IsXmlTabVisible
    {
      get
      {
        // Returns true in design mode so the designer never needs the licensing manager.
        if (this.IsInDesignMode)
        {
          return true;
        }

        // A bundled license always shows the panel; otherwise HasFeatures decides. IsLogAvailable
        // applies the same rule with the condition inverted.
        return this.LicensingManager.IsBundledLicense
            ? true
            : this.LicensingManager.HasFeatures;
      }
    }

    /// <summary>
    ///     Gets a value indicating whether log is available.
    /// </summary>
    public bool IsLogAvailable
    {
      get
      {
        if (this.IsInDesignMode)
        {
          return true;
        }

        return !this.LicensingManager.IsBundledLicense
            ? this.LicensingManager.HasFeatures
            : true;
      }
    }

    /// <summary>
    ///     Gets the logo.
    /// </summary>
    public string Logo
    {
      get => this.logo;

      private set
      {
        this.logo = value;
        this.RaisePropertyChanged(() => this.Logo);
      }
    }

    /// <summary>
    ///     Gets or sets the service status.
    /// </summary>
    public string ServiceStatus
    {
      get => this.serviceStatus;

      set
      {
        this.serviceStatus = value;
        this.RaisePropertyChanged(() => this.ServiceStatus);
      }
    }

    /// <summary>
    ///     Gets the start button icon.
    /// </summary>
    public string StartButtonIcon
    {
      get => this.startButtonIcon;

      set
      {
        this.startButtonIcon = value;
        this.RaisePropertyChanged(() => this.StartButtonIcon);
      }
    }

    /// <summary>
    ///     Gets the start button text.
    /// </summary>
    public string StartButtonText
    {
      get => this.startButtonText;

      set
      {
        this.startButtonText = value;
        this.RaisePropertyChanged(() => this.StartButtonText);
      }
    }

    /// <summary>
    ///     Gets the summary text.
    /// </summary>
    public string SummaryText
    {
      get => this.summaryText;
      set
      {
        this.summaryText = value;
        this.RaisePropertyChanged(() => this.SummaryText);
      }
    }

    /// <summary>
    ///     Gets the Xml configuration.
    /// </summary>
    public string XmlConfiguration
    {
      get => this.xmlConfiguration;

      set
      {
        this.xmlConfiguration = value;
        this.RaisePropertyChanged(() => this.XmlConfiguration);
        // Raised on every assignment, even when the value has not changed, and after
        // PropertyChanged.
        this.OnXmlConfigurationChanged(this.xmlConfiguration);
      }
    }

    /// <summary>
    /// Gets or sets the assembly version.
    /// </summary>
    public string AssemblyVersion
    {
      get => this.assemblyVersion;

      // Raises no PropertyChanged, so only the value assigned in the constructor reaches bindings
      // made afterwards.
      set => this.assemblyVersion = value;
    }

    /// <summary>
    ///     Gets the add new poll command.
    /// </summary>
    public RelayCommand AddNewPollCommand { get; private set; }

    /// <summary>
    ///     Gets the edit poll command.
    /// </summary>
    public RelayCommand EditPollCommand { get; private set; }

    /// <summary>
    ///     Gets the enable poll command.
    /// </summary>
    public RelayCommand EnablePollCommand { get; private set; }

    /// <summary>
    ///     Gets the open log file command.
    /// </summary>
    public RelayCommand OpenLogFileCommand { get; private set; }

    /// <summary>
    ///     Gets the open log settings command.
    /// </summary>
    public RelayCommand OpenLogSettingsCommand { get; private set; }

    /// <summary>
    ///     Gets the reload polls from file command.
    /// </summary>
    public RelayCommand ReloadPollsFromFileCommand { get; private set; }

    /// <summary>
    ///     Gets the remove selected poll command.
    /// </summary>
    public RelayCommand RemoveSelectedPollCommand { get; private set; }

    /// <summary>
    ///     Gets the show licensing details command.
    /// </summary>
    public RelayCommand ShowLicensingDetailsCommand { get; private set; }

    /// <summary>
    ///     Gets the show help command.
    /// </summary>
    public RelayCommand ShowHelpCommand { get; private set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    ///     Checks whether the folder paths of the polls are valid.
    /// </summary>
    /// <returns>
    ///     The <see cref="bool" />.
    /// </returns>
    public bool HasValidFolderPaths()
    {
      // An empty poll list yields true. Disabled polls always pass. An enabled poll needs a
      // trimmed folder longer than 2 characters: "C:\" passes, "C:" fails. The loop stops at the
      // first failure.
      var isValid = true;
      foreach (var pollModel in this.FolderPollViewModel.PollModels)
      {
        isValid = pollModel.Folder.Trim().Length > 2 || !pollModel.Poll.IsEnable;
        if (!isValid)
        {
          break;
        }
      }

      return isValid;
    }

    /// <summary>
    ///     Servce polling logic on Config panel.
    /// </summary>
    /// <param name="validationMessage">
    ///     The validation Message.
    /// </param>
    /// <returns>
    ///     The <see cref="bool" />.
    /// </returns>
    public bool TryStartService(out string validationMessage)
    {
      validationMessage = null;

      // check service state and make sure that it is not a new state
      if (!this.CheckServiceState())
      {
        validationMessage = "The service status was out of sync. Please perform the desired operation again.";
        return false;
      }

      try
      {
        // start the service while it is stopped  
        // stop the service while it is running
        this.StartStopPollingService(this.PollingServiceStatus != FolderPoll.Core.ServiceStatus.Running);

        // The path check runs for both start and stop requests. On failure the service is stopped
        // and false is returned, whatever the request was.
        if (!this.HasValidFolderPaths())
        {
          validationMessage = "The service could not be started. One of the polls has an incorrect path";
          this.PollServiceManager.StopService();
          return false;
        }

        if (this.PollingServiceStatus != FolderPoll.Core.ServiceStatus.Running)
        {
          if (!this.FolderPollConfiguration.ValidateFolderPoll(false, out validationMessage))
          {
            return false;
          }

          // check install service if it not exists
          if (this.PollingServiceStatus == FolderPoll.Core.ServiceStatus.NonInstalled)
          {
            // InstallService returning NonInstalled means the install failed.
            if (this.PollServiceManager.InstallService() == FolderPoll.Core.ServiceStatus.NonInstalled)
            {
              validationMessage =
                  "The service host could not be initialized. Please contact administrator for further assistance.";
              return false;
            }
          }

          var result = this.PollServiceManager.StartService(this.FolderPollConfiguration.Path);
          if (result != FolderPoll.Core.ServiceStatus.Running)
          {
            var pollModelList = this.FolderPollViewModel.PollModels.ToList();
            // An empty poll list also lands here, since 0 equals 0 and the count of disabled polls
            // is then 0 too.
            if (pollModelList.Count == pollModelList.Where(p => !p.Poll.IsEnable).Count())
            {
              validationMessage = "The service could not be started. All polls are disabled";
            }
            else
            {
              validationMessage =
                  "The service could not be started. Please contact administrator for further assistance.";
            }

            return false;
          }
        }
        else
        {
          this.PollServiceManager.StopService();
        }

        return true;
      }
      catch (Exception ex)
      {
        Logger.Write.Error("Error when changing service state.", ex);
        // The caller gets a new Exception carrying only the original message. The original
        // exception goes to the log and is not attached as the inner exception.
        throw new Exception("Failed to complete the operation: " + ex.Message);
      }
      finally
      {
        // The finally block runs on every return and on a throw. It re-reads the real status so
        // the UI matches the service even after a failure, and UpdateControlsState clears the wait
        // cursor.
        this.PollingServiceStatus = this.PollServiceManager.GetCurrentServiceStatus();

        // update the controls
        this.UpdateControlsState();
      }
    }

    /// <summary>
    ///     Validates the folder poll.
    /// </summary>
    /// <param name="validationMessage">
    ///     Out parameter. Provides validation message, if current poll was failed validation. Otherwise - null.
    /// </param>
    /// <returns>
    ///     TRUE if poll is valid, False if poll is not valid.
    /// </returns>
    public bool TryValidateXml(out string validationMessage)
    {
      validationMessage = null;
      // The editor text is parsed only when the XML editor reports changes. When no handler is
      // attached to ValidationErrorsRequested, the list is empty and the text counts as valid.
      if (this.FolderPollViewModel.XmlEditorHasChanges)
      {
        // check for errors
        var configurationValidationMessages = this.GetValidationMessages();
        // Empty editor text skips the error check and is passed to LoadFromString as it is.
        if (!string.IsNullOrEmpty(this.XmlConfiguration) && configurationValidationMessages.Any())
        {
          // For errors "a" and "b" the message is "There are following validation
          // errors:\r\na\r\nb\r\n" and the log line is "Validation errors: a | b | ".
          validationMessage = configurationValidationMessages.Aggregate(
              "There are following validation errors:\r\n",
              (cf, cb) => cf + cb + "\r\n");
          Logger.Write.Warn(
              configurationValidationMessages.Aggregate("Validation errors: ", (cf, cb) => cf + cb + " | "));
          return false;
        }

        this.FolderPollConfiguration.LoadFromString(this.XmlConfiguration);
      }

      // Folder validation runs only when there are unsaved changes and at least one poll, so an
      // empty configuration always passes.
      if (this.FolderPollConfiguration.HasChanges && this.FolderPollConfiguration.Polls.Any()
          && !this.FolderPollConfiguration.ValidateFolderPoll(true, out validationMessage))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    ///     Applies changes to the configuration
    /// </summary>
    /// <param name="validationMessage">
    ///     The validation Message.
    /// </param>
    /// <returns>
    ///     The <see cref="bool" />.
    /// </returns>
    public bool TryApplyConfiguration(out string validationMessage)
    {
      validationMessage = null;

      Logger.Write.Debug("Applying configuration changes...");

      try
      {
        if (this.FolderPollConfiguration.Polls.Any())
        {
          Mouse.OverrideCursor = Cursors.Wait;

          // Captured before stopping, so that only a service that was running gets restarted once
          // the changes are submitted.
          var isStarted = this.PollingServiceStatus == FolderPoll.Core.ServiceStatus.Running;
          if (isStarted)
          {
            this.PollServiceManager.StopService();
          }

          // Submitted while the service is stopped, if it had been running.
          this.FolderPollConfiguration.SubmitChanges();

          // Assigning through the property raises XmlConfigurationChanged, so the editor shows the
          // submitted text. The change flags are cleared afterwards, so they end up false whatever
          // that assignment triggers.
          this.XmlConfiguration = this.FolderPollConfiguration.ToString();

          this.FolderPollViewModel.ConfigTableHasChanges = false;
          this.FolderPollViewModel.XmlEditorHasChanges = false;

          // check service state
          this.CheckServiceState();

          // refresh polls agree their config
          foreach (var pollModel in this.FolderPollViewModel.PollModels)
          {
            // Polls that are disabled in the submitted configuration are given the disabled
            // status.
            if (!pollModel.Poll.IsEnable)
            {
              pollModel.Status = OptionKind.Fourth;
            }
          }

          if (isStarted)
          {
            // Puts the UI into its starting state before the restart call blocks.
            this.StartStopPollingService(true);

            var result = this.PollServiceManager.StartService(this.FolderPollConfiguration.Path);
            if (result != FolderPoll.Core.ServiceStatus.Running)
            {
              validationMessage = "Failed to restart the service after configuration update.";
              return false;
            }
          }
        }
        else
        {
          // With zero polls the configuration is deleted instead of being submitted.
          this.DeleteFolderPoll();
        }

        this.FolderPollViewModel.UpdateDisplayNames();

        Logger.Write.Debug("Configuration changes were applied successfully.");
        return true;
      }
      catch (Exception ex)
      {
        Logger.Write.Error("Failed to update the poll configuration.", ex);
        // Unlike TryStartService, failures here become a message and are never rethrown.
        validationMessage = "Failed to apply the updated configuration. Please review the changes or contact your administrator.";
        return false;
      }
      finally
      {
        // Restores the cursor set above, even when an exception was thrown or the method returned
        // early.
        this.PollingServiceStatus = this.PollServiceManager.GetCurrentServiceStatus();
        Mouse.OverrideCursor = null;
        this.UpdateControlsState();
      }
    }

    /// <summary>
    ///     Reverts the polls from file.
    /// </summary>
    /// <param name="validationMessage">
    ///     The validation Message.
    /// </param>
    /// <returns>
    ///     The <see cref="bool" />.
    /// </returns>
    public bool TryRevertConfiguration(out string validationMessage)
    {
      validationMessage = null;
      try
      {
        this.FolderPollConfiguration.Load();

        this.FolderPollViewModel.ConfigTableHasChanges = false;
        this.FolderPollViewModel.XmlEditorHasChanges = false;

        this.UpdateControlsState();
        return true;
      }
      catch (Exception ex)
      {
        validationMessage = "Unable to revert current configuration. Please try again or contact your administrator";
        Logger.Write.Error("Unable to revert current configuration.", ex);
        return false;
      }
    }

    /// <summary>
    ///     Validates folder poll paths are correct
    /// </summary>
    /// <returns>
    ///     Returns a formatted warning message if paths are incorrect. Otherwise, it returns null
    /// </returns>
    public string GetMissingFoldersMessage()
    {
      // Warning about a nonexisting folder while there are other valid folder polls
      var invalidPollsList = from fp in this.FolderPollConfiguration.Polls
                             where
                                 !this.DiskOperationsManager.CheckDirectoryExist(fp.Folder, fp, null, true)
                             select fp;

      string foldersToString = invalidPollsList.Aggregate(string.Empty, (cf, fp) => cf + fp.Folder + "\r\n");
      if (!string.IsNullOrEmpty(foldersToString))
      {
        return "The specified folder(s) to poll do not exist and will be ignored:\r\n" + foldersToString;
      }

      return null;
    }

    #endregion

    #region Methods

    private static string GetAssemblyVersion()
    {
      // Adds the prefix "v. " to the version text.
      var version = NormeRexConfigurationManager.GetNormeRexVersion().ToString();
      return "v. " + version;
    }

    /// <summary>
    /// Pushes a nested dispatcher frame that ends when a Background-priority callback runs.
    /// Background is below Render, so pending layout and rendering run first, and the
    /// "Starting..."/"Stopping..." text and wait cursor appear before the blocking service call
    /// that follows. Must be called on the UI thread, because it uses Dispatcher.CurrentDispatcher.
    /// </summary>
    private static void WaitUiThread()
    {
      var frame = new DispatcherFrame();
      Dispatcher.CurrentDispatcher.BeginInvoke(
          DispatcherPriority.Background,
          new DispatcherOperationCallback(
              delegate
              {
                frame.Continue = false;
                return null;
              }),
          null);

      Dispatcher.PushFrame(frame);
    }

    /// <summary>
    ///     Raises the <see cref="XmlConfigurationChanged" /> event.
    /// </summary>
    /// <param name="configuration">The xml configuration.</param>
    private void OnXmlConfigurationChanged(string configuration)
    {
      if (this.XmlConfigurationChanged != null)
      {
        this.XmlConfigurationChanged(configuration);
      }
    }

    /// <summary>
    ///     Gets the validation messages of the xml configuration.
    /// </summary>
    /// <returns>The validation messages.</returns>
    private List<string> GetValidationMessages()
    {
      if (this.ValidationErrorsRequested != null)
      {
        // A multicast Func returns only the last handler's result.
        return this.ValidationErrorsRequested();
      }

      return new List<string>();
    }

    /// <summary>
    /// Handles the Changed event of the PollConfiguration control.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="eventArgs">
    /// The <see cref="ConfigurationChangedEventArgs"/> instance containing the event data.
    /// </param>
    private void PollConfigurationChanged(FolderPollConfiguration sender, ConfigurationChangedEventArgs eventArgs)
    {
      // Keeps the XML editor in step with every configuration change raised by
      // FolderPollConfiguration.
      this.XmlConfiguration = eventArgs.XmlConfiguration;
    }

    /// <summary>
    ///     Fires the add new poll command logic.
    /// </summary>
    private void AddNewPollCommandExecute()
    {
      Logger.Write.Debug("Add Poll command");
      var stopwatch = new Stopwatch();
      stopwatch.Start();
      // Each existing poll's selected folder is handed to the new dialog's view model before the
      // dialog opens.
      var viewModel = this.FolderPollViewModel.CreatePollViewModel();
      stopwatch.Restart();
      foreach (var poll in this.FolderPollViewModel.PollModels)
      {
        viewModel.AddFolder(poll.SelectedFolder);
      }

      var pollWindow = new PollConfigurationWindow { DataContext = viewModel, Owner = Application.Current.MainWindow };
      // The open window is registered in the container so other parts can resolve it while the
      // dialog is shown. Each new window replaces the previous registration.
      this.Container.RegisterInstance(pollWindow);
      stopwatch.Reset();

      var dialogResult = pollWindow.ShowDialog();

      // A null or false dialog result discards the new poll.
      if (dialogResult.HasValue && dialogResult.Value)
      {
        this.FolderPollViewModel.AddPoll(pollWindow.DataContext as PollEditViewModel);

        // Adding a poll makes the start button usable even before anything is applied.
        this.IsStartServiceButtonEnabled = true;
        this.IsStartServiceButtonVisible = true;
      }
    }

    /// <summary>
    ///     Fires the enable poll command logic.
    /// </summary>
    private void EnablePollCommandExecute()
    {
      this.LogCommandExecute("Enable Poll");

      if (this.FolderPollViewModel.SelectedPollViewModel == null)
      {
        return;
      }

      // The clone is toggled and then pushed back through UpdateSelectedPoll. Disabling sets
      // Status to OptionKind.Fourth, the same value TryApplyConfiguration gives disabled polls.
      var selectedPollViewModel = this.FolderPollViewModel.SelectedPollViewModel.Clone();

      if (selectedPollViewModel.Poll.IsEnable)
      {
        selectedPollViewModel.Poll.IsEnable = false;
        selectedPollViewModel.Status = OptionKind.Fourth;
      }
      else
      {
        selectedPollViewModel.Poll.IsEnable = true;

        selectedPollViewModel.Status = OptionKind.Second;
      }

      this.FolderPollViewModel.ConfigTableHasChanges = true;

      this.FolderPollViewModel.UpdateSelectedPoll(selectedPollViewModel);
    }

    /// <summary>
    ///     Fires the edit poll command logic.
    /// </summary>
    private void EditPollCommandExecute()
    {
      this.LogCommandExecute("Edit Poll");

      if (this.FolderPollViewModel.SelectedPollViewModel == null)
      {
        return;
      }

      // Edits go to a clone, so cancelling the dialog leaves the shown poll untouched.
      var viewModel = this.FolderPollViewModel.SelectedPollViewModel.Clone();

      foreach (var poll in this.FolderPollViewModel.PollModels)
      {
        viewModel.AddFolder(poll.SelectedFolder);
      }

      var pollWindow = new PollConfigurationWindow { DataContext = viewModel, Owner = Application.Current.MainWindow };
      this.Container.RegisterInstance(pollWindow);

      var dialogResult = pollWindow.ShowDialog();

      if (dialogResult.HasValue && dialogResult.Value)
      {
        // update poll entity
        this.FolderPollViewModel.UpdateSelectedPoll(viewModel);
      }
    }

    /// <summary>
    ///     Fires the remove selected poll command logic.
    /// </summary>
    private void RemoveSelectedPollCommandExecute()
    {
      this.LogCommandExecute("Remove Poll");

      // A null selection does nothing. After the single-poll branch, the count check below ends
      // the method for one or zero selected polls.
      if (this.FolderPollViewModel.SelectedPollViewModels == null)
      {
        return;
      }

      // remove a single poll
      if (this.FolderPollViewModel.SelectedPollViewModels.Count == 1)
      {
        if (MessageBoxHelper.ShowMessage(
                "Do you want to remove this folder poll?",
                "Remove this Poll?",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          this.FolderPollViewModel.RemoveSelectedPoll();

          this.FolderPollViewModel.SelectedPollViewModel = this.FolderPollViewModel.PollModels.FirstOrDefault();

          this.FolderPollViewModel.ConfigTableHasChanges = true;
        }
      }

      if (this.FolderPollViewModel.SelectedPollViewModels.Count <= 1)
      {
        return;
      }

      // remove multiple polls
      if (MessageBoxHelper.ShowMessage(
              "Are you sure that you would like to remove " + this.FolderPollViewModel.SelectedPollViewModels.Count
              + " folder polls?",
              "Remove Folder Polls",
              MessageBoxButton.YesNo,
              MessageBoxImage.Question) == MessageBoxResult.Yes)
      {
        this.FolderPollViewModel.RemoveSelectedPolls();

        this.FolderPollViewModel.SelectedPollViewModel = this.FolderPollViewModel.PollModels.FirstOrDefault();
        this.FolderPollViewModel.ConfigTableHasChanges = true;
      }
    }

    /// <summary>
    ///     Logs the execution of a poll command.
    /// </summary>
    /// <param name="commandName">The command name.</param>
    private void LogCommandExecute(string commandName)
    {
      // The null-conditional operators keep logging working without a selection; the name and
      // folder then print empty.
      Logger.Write.Debug(
          commandName + " command for Poll `" + this.FolderPollViewModel?.SelectedPollViewModel?.Name + "` ("
          + this.FolderPollViewModel?.SelectedPollViewModel?.Folder + ")");
    }

    /// <summary>
    ///     Fires the open log settings logic.
    /// </summary>
    private void OpenLogSettingsCommandExecute()
    {
      Logger.Write.Debug("Open Log Settings");
      var logSettingsDialog = new LogSettingsWindow
      {
        DataContext = this.Container.Resolve<LogViewModel>(), 
        Owner = Application.Current.MainWindow
      };
      var dialogResult = logSettingsDialog.ShowDialog();

      // A null result, for example a closed window, is treated like Cancel.
      if (dialogResult != true)
      {
        return;
      }

      // Settings are only copied into the table and flagged as changed; they are not written until
      // the configuration is applied.
      this.FolderPollViewModel.IsLogEnabled = logSettingsDialog.ViewModel.IsLogEnabled;
      this.FolderPollViewModel.IsCustomLogEnabled = logSettingsDialog.ViewModel.IsCustomLogEnabled;
      this.FolderPollViewModel.IsDefaultLogEnabled = logSettingsDialog.ViewModel.IsDefaultLogEnabled;
      this.FolderPollViewModel.LogFilePath = logSettingsDialog.ViewModel.LogFilePath;
      this.FolderPollViewModel.ConfigTableHasChanges = true;
    }

    /// <summary>
    ///     Fires the open Log File logic.
    /// </summary>
    private void OpenLogFileCommandExecute()
    {
      Logger.Write.Debug("Open Log File");
      var path = this.FolderPollViewModel.LogFilePath;
      // An empty log path falls back to the default log file path.
      if (string.IsNullOrEmpty(path))
      {
        path = this.FolderPollConfiguration.GetDefaultLogFilePath();
      }

      var isLogEnabled = this.FolderPollViewModel.IsLogEnabled;
      if (File.Exists(path))
      {
        // With logging disabled, an existing file opens only after the user presses OK.
        if (!isLogEnabled)
        {
          if (MessageBoxHelper.ShowMessage(
                  "The configuration does not currently have logging enabled, however, there is an existing log file.  Press OK to open the existing log file now.",
                  "Folder Poll",
                  MessageBoxButton.OKCancel,
                  MessageBoxImage.Question) == MessageBoxResult.OK)
          {
            isLogEnabled = true;
          }
        }

        if (isLogEnabled)
        {
          Process.Start(path);
        }
      }
      else
      {
        this.NotificationService.Show(
            isLogEnabled ? "The log file does not exist." : "The configuration does not currently have logging enabled.",
            "Lab Suite",
            NotificationType.Information,
            null);
      }
    }

    /// <summary>
    ///     Fires the reload polls from file command logic.
    /// </summary>
    private void ReloadPollsFromFileCommandExecute()
    {
      try
      {
        if (MessageBoxHelper.ShowMessage(
                "Are you sure that you want reload all Polls from configuration file?",
                "Reload Polls?",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          // With no configuration file a notification is shown instead. The controls are refreshed
          // in both cases.
          if (this.FolderPollConfiguration.Exists)
          {
            this.FolderPollConfiguration.Load();

            this.FolderPollViewModel.SelectedPollViewModel = this.FolderPollViewModel.PollModels.FirstOrDefault();
          }
          else
          {
            this.NotificationService.Show(
                "There are no polls for reload!", 
                "Lab Suite", 
                NotificationType.Information,
                null);
          }

          this.UpdateControlsState();
        }
      }
      catch (Exception ex)
      {
        Logger.Write.Error("ReloadPollsFromFile error.", ex);
        this.NotificationService.Show("Failed to load configuration.", "Lab Suite", NotificationType.Error, null);
      }
    }

    /// <summary>
    ///     Fires the Show Licensing Details command logic.
    /// </summary>
    private void ShowLicensingDetailsCommandExecute()
    {
      bool shutdown;
      // When the license dialog asks for shutdown, the service host is closed before the
      // application exits.
      this.LicensingManager.ShowCurrentLicenseDetails(Application.Current.MainWindow, out shutdown);
      if (shutdown)
      {
        var result = this.PollServiceManager.CloseHost();
        Application.Current.Shutdown();
      }
    }

    /// <summary>
    ///     Fires the Show Help command logic.
    /// </summary>
    private void ShowHelpCommandExecute()
    {
      Window parentWindow = Application.Current.MainWindow;
      // An empty topic string is passed for the help topic.
      HelpProvider.FolderPollHelper.ShowTopic(string.Empty, parentWindow);
    }

    /// <summary>
    ///     Checks the service state and displays to the UI.
    /// </summary>
    private bool CheckServiceState()
    {
      var currentState = this.PollServiceManager.GetCurrentServiceStatus();

      // Only the Running / not-Running split is compared. A cached Stopped with an actual
      // NonInstalled counts as in sync, returns true and leaves the cache as it is. A cached
      // Running with an actual Stopped updates the cache and returns false, so the caller can ask
      // the user to retry.
      if ((currentState == FolderPoll.Core.ServiceStatus.Running)
          == (this.PollingServiceStatus == FolderPoll.Core.ServiceStatus.Running))
      {
        return true;
      }

      if (currentState != this.PollingServiceStatus)
      {
        Logger.Write.InfoFormat("Service status was not in sync, new status: {0}.", currentState);
        this.PollingServiceStatus = currentState;
        return false;
      }

      return true;
    }

    /// <summary>
    ///     Deletes the polls file.
    /// </summary>
    private void DeleteFolderPoll()
    {
      // The service is stopped before the file is deleted.
      if (this.PollingServiceStatus == FolderPoll.Core.ServiceStatus.Running)
      {
        this.StartStopPollingService(false);
        this.PollServiceManager.StopService();
        this.UpdateControlsState();
      }

      this.FolderPollConfiguration.Delete();
      this.FolderPollViewModel.ConfigTableHasChanges = false;
      this.FolderPollViewModel.XmlEditorHasChanges = false;

      this.UpdateControlsState();
    }

    /// <summary>
    ///     Starts and Stops polling service.
    /// </summary>
    /// <param name="startService">if set to <c>true</c> [start service].</param>
    private void StartStopPollingService(bool startService)
    {
      // Touches only UI state. The wait cursor stays until UpdateControlsState clears it.
      this.IsStartServiceButtonEnabled = false;

      Mouse.OverrideCursor = Cursors.Wait;

      this.ServiceStatus = WaitingIcon;
      if (startService)
      {
        this.StartButtonText = "Starting...";
        this.SummaryText = "Starting service...";
      }
      else
      {
        this.StartButtonText = "Stopping...";
        this.SummaryText = "Stopping service...";
      }

      WaitUiThread();
    }

    /// <summary>
    ///     Checks service running state and updates controls.
    /// </summary>
    private void UpdateControlsState()
    {
      // Any other status leaves the icon and texts unchanged, including a "Starting..." or
      // "Stopping..." text.
      switch (this.PollingServiceStatus)
      {
        case FolderPoll.Core.ServiceStatus.Running:
          this.ServiceStatus = "../Assets/Icons/RunnedIcon.png";
          this.StartButtonText = "Stop Service";
          this.StartButtonIcon = "../Assets/Icons/StopIcon.png";
          this.SummaryText = "The Folder Poll service is running.";
          break;
        case FolderPoll.Core.ServiceStatus.NonInstalled:
        case FolderPoll.Core.ServiceStatus.Stopped:
          this.ServiceStatus = "../Assets/Icons/StoppedIcon.png";
          this.StartButtonText = "Start Service";
          this.StartButtonIcon = "../Assets/Icons/StartIcon.png";
          // With no polls the summary is "The service is ready to configure.", otherwise it is the
          // not-running text.
          this.SummaryText = !this.FolderPollViewModel.PollModels.Any() ? "The service is ready to configure." : "The Folder Poll service is not running.";
          break;
      }

      this.FolderPollViewModel.ApplyServiceStatus(this.PollingServiceStatus);

      // The button is hidden only when there are no polls and no unsaved table changes. Otherwise
      // it is enabled again, which undoes the disabling done by StartStopPollingService.
      if (!this.FolderPollViewModel.PollModels.Any() && !this.FolderPollViewModel.ConfigTableHasChanges)
      {
        this.IsStartServiceButtonVisible = false;
      }
      else
      {
        this.IsStartServiceButtonEnabled = true;
        this.IsStartServiceButtonVisible = true;
      }

      // Clears the wait cursor set by StartStopPollingService or TryApplyConfiguration.
      Mouse.OverrideCursor = null;
    }

    #endregion
  }
}
