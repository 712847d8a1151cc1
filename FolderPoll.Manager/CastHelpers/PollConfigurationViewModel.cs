/*
 * Presents a folder-poll configuration as an editable list of poll view models, resolving its log
 * writer, notification, service, configuration and licensing dependencies from a Unity container.
 * The list is rebuilt from the configuration whenever it raises ConfigurationChanged. The add,
 * replace and remove methods change the configuration and the list together so both stay in step.
 * Single and multiple selection are tracked separately: the single selection drives the
 * enable/disable label and help tip, and both feed the edit and delete button states. Encryption
 * and logging settings write through to configuration state, and toggling encryption stops and
 * restarts a running service around the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using FolderPoll.Core;
using FolderPoll.Core.Utilities;
using Unity;
using NormeRex.Desktop.Notifications;
using NormeRex.Desktop.Licensing.Common;
using FolderPoll.Manager.Data;
using System.Collections.ObjectModel;

using System.Collections;
namespace CastHelpers
{
  internal partial class PollConfigurationViewModel : GalaSoft.MvvmLight.ViewModelBase
  {
    private readonly Unity.IUnityContainer _container;
    private readonly FolderPoll.Core.ILogWriter _logWriter;
    private readonly NormeRex.Desktop.Notifications.INotificationService _notificationService;
    private readonly ApplicationService _pollServiceManager;
    private readonly FolderPoll.Manager.Data.FolderPollConfiguration _folderPollConfiguration;
    private readonly ILicensingManager _licensingManager;
    /// <summary>
    /// Label text for the selected poll: an enabled poll shows DisableText and any other poll shows
    /// EnableText, so the label names the action rather than the current state.
    /// </summary>
    private const string EnableText = "Enable";
    private const string DisableText = "Disable";
    private const string ResumeHelpTip = "Resume selected poll";
    private const string PauseHelpTip = "Pause selected poll";
    /// <summary>
    /// Help page ids paired with the tips above; the SelectedPollViewModel setter switches the tip
    /// and the page id together.
    /// </summary>
    private const int ResumeHelpPageId = 1035;
    private const int PauseHelpPageId = 1034;
    private PollEditViewModel _selectedPollViewModel;
    private bool _isEnableStatusVisibility;
    private bool _configTableHasChanges;
    private bool _xmlEditorHasChanges;
    private bool _isEncryptConfigurationEnabled;
    private bool _isDefaultLogEnabled;
    private bool _isCustomLogEnabled;
    private GalaSoft.MvvmLight.Command.RelayCommand<System.Collections.IList> _selectionChangedCommand;
    /// <summary>
    /// The defaults match the not-enabled case, so the label and tip agree before any poll is
    /// selected.
    /// </summary>
    private string _isEnableStatus = EnableText;
    private string _pollStateHelpTipContent = ResumeHelpTip;
    private int _pollStateHelpTipPageId = ResumeHelpPageId;
    /// <summary>
    /// Starts empty rather than null, so IsEditPollButtonEnabled can check its count from the
    /// start; SelectionChanged replaces the instance instead of clearing it.
    /// </summary>
    private System.Collections.ObjectModel.ObservableCollection<PollEditViewModel> _selectedPollViewModels = new ObservableCollection<PollEditViewModel>();

    /// <summary>
    /// Exposed as IEnumerable through PollModels; AddPoll, UpdateSelectedPoll and the remove
    /// methods change it alongside the configuration.
    /// </summary>
    private readonly System.Collections.ObjectModel.ObservableCollection<PollEditViewModel> _pollModels = new System.Collections.ObjectModel.ObservableCollection<PollEditViewModel>();

    public PollConfigurationViewModel(Unity.IUnityContainer container)
    {
      // Every dependency is resolved before LoadConfiguration runs, because loading compares paths
      // through LogWriter; the change event is subscribed after the first load.
      _container = container;
      _logWriter = _container.Resolve<ILogWriter>();
      _notificationService = _container.Resolve<INotificationService>();
      _pollServiceManager = _container.Resolve<ApplicationService>();
      _folderPollConfiguration = _container.Resolve<FolderPollConfiguration>();
      _licensingManager = _container.Resolve<ILicensingManager>();
      // Encryption is offered only when the licence reports the enhanced security feature.
      this._isEncryptConfigurationEnabled = LicensingManager.HasEnhancedSecurityFeature;
      this.SelectionChangedCommand = new GalaSoft.MvvmLight.Command.RelayCommand<IList>(SelectionChanged);
      LoadConfiguration(FolderPollConfiguration);
      FolderPollConfiguration.ConfigurationChanged += OnConfigurationChanged;
    }

    public ILogWriter LogWriter { get { return _logWriter; } }
    public INotificationService NotificationService { get { return _notificationService; } }
    public ApplicationService PollServiceManager { get { return _pollServiceManager; } }
    public FolderPollConfiguration FolderPollConfiguration { get { return _folderPollConfiguration; } }
    public ILicensingManager LicensingManager { get { return _licensingManager; } }

    // Polls
    // -------------------------------------------------------------------------

    public PollEditViewModel SelectedPollViewModel
    {
      get { return _selectedPollViewModel; }
      set
      {
        // Clearing the old item's IsSelected before the swap means this property flags at most one
        // poll at a time.
        if (_selectedPollViewModel != null)
          _selectedPollViewModel.IsSelected = false;
        _selectedPollViewModel = value;
        if (_selectedPollViewModel != null)
          _selectedPollViewModel.IsSelected = true;

        // Update Enable Status.
        if (_selectedPollViewModel != null)
        {
          IsEnableStatusVisibility = true;
          // A poll whose IsEnable is true offers Disable with the pause tip and page 1034;
          // anything else offers Enable with the resume tip and page 1035.
          if (_selectedPollViewModel.Poll.IsEnable == true)
          {
            IsEnableStatus = DisableText;
            PollStateHelpTipContent = PauseHelpTip;
            PollStateHelpTipPageId = PauseHelpPageId;
          }
          else
          {
            IsEnableStatus = EnableText;
            PollStateHelpTipContent = ResumeHelpTip;
            PollStateHelpTipPageId = ResumeHelpPageId;
          }
        }
        else
        {
          // With nothing selected, the label is hidden but keeps its last text and tip.
          this.IsEnableStatusVisibility = false;
        }

        RaisePropertyChanged(() => SelectedPollViewModel);
        // The button states are computed properties, so they are announced again whenever their
        // inputs change.
        RaisePropertyChanged(() => IsEditPollButtonEnabled);
        RaisePropertyChanged(() => IsDeletePollButtonEnabled);
      }
    }

    public string IsEnableStatus
    {
      get { return _isEnableStatus; }
      set
      {
        _isEnableStatus = value;
        RaisePropertyChanged(() => IsEnableStatus);
      }
    }

    public bool IsEnableStatusVisibility
    {
      get { return _isEnableStatusVisibility; }
      set
      {
        _isEnableStatusVisibility = value;
        RaisePropertyChanged(() => IsEnableStatusVisibility);
      }
    }

    public string PollStateHelpTipContent
    {
      get { return _pollStateHelpTipContent; }
      set
      {
        _pollStateHelpTipContent = value;
        RaisePropertyChanged(() => PollStateHelpTipContent);
      }
    }

    public int PollStateHelpTipPageId
    {
      get { return _pollStateHelpTipPageId; }
      set
      {
        _pollStateHelpTipPageId = value;
        RaisePropertyChanged(() => PollStateHelpTipPageId);
      }
    }

    public System.Collections.ObjectModel.ObservableCollection<PollEditViewModel> SelectedPollViewModels
    {
      get { return _selectedPollViewModels; }
      set
      {
        _selectedPollViewModels = value;
        RaisePropertyChanged(() => SelectedPollViewModels);
        RaisePropertyChanged(() => IsEditPollButtonEnabled);
        RaisePropertyChanged(() => IsDeletePollButtonEnabled);
      }
    }

    public bool ConfigTableHasChanges
    {
      get { return _configTableHasChanges; }
      set
      {
        _configTableHasChanges = value;
        RaisePropertyChanged(() => ConfigTableHasChanges);
      }
    }

    public bool XmlEditorHasChanges
    {
      get { return _xmlEditorHasChanges; }
      set
      {
        // Unlike the other setters, this one notifies only on a real change, so repeated writes of
        // the same value do not retrigger bindings.
        if (_xmlEditorHasChanges != value)
        {
          _xmlEditorHasChanges = value;
          RaisePropertyChanged(() => XmlEditorHasChanges);
        }
      }
    }

    // Configuration
    // -------------------------------------------------------------------------

    public bool IsEncryptConfigurationEnabled { get { return _isEncryptConfigurationEnabled; } set
      {
        _isEncryptConfigurationEnabled = value;
        RaisePropertyChanged(() => IsEncryptConfigurationEnabled);
      }
    }

    public bool IsEncryptConfigurationRequired
    {
      get
      {
        // Backed by a static flag rather than a field, so the value is shared with any other code
        // reading NormeRexFolderPollVariables.
        return FolderPoll.Core.Utilities.NormeRexFolderPollVariables.EncryptConfiguration;
      }
      set
      {
        // The flag is set before saving so SubmitChanges sees the new value. A running service is
        // stopped first and restarted with the configuration path afterward. A restart that does
        // not report Running only shows an error, and the saved value stays in place.
        FolderPoll.Core.Utilities.NormeRexFolderPollVariables.EncryptConfiguration = value;
        bool isServiceRunning = false;
        try
        {
          isServiceRunning = ((PollServiceManager.GetCurrentServiceStatus()) ==  ServiceStatus.Running);
          if (isServiceRunning == true)
          {
            PollServiceManager.StopService();
          }
          FolderPollConfiguration.SubmitChanges();
          RaisePropertyChanged(() => IsEncryptConfigurationRequired);
          if (isServiceRunning == true)
          { 
            if ((PollServiceManager.StartService(FolderPollConfiguration.Path)) != ServiceStatus.Running)
              NotificationService.Show("Failed to restart the service after configuration update.",
                                       "Folder Poll",
                                       NotificationType.Error);
          }
        }
        catch (Exception)
        {
          // An exception during the stop, save or restart reverts the flag to its previous value,
          // rebinds it, and starts the service again if it had been running, then notifies the
          // user.
          FolderPoll.Core.Utilities.NormeRexFolderPollVariables.EncryptConfiguration = !value;
          RaisePropertyChanged(() => IsEncryptConfigurationRequired);
          if (isServiceRunning)
            PollServiceManager.StartService(FolderPollConfiguration.Path);
          NotificationService.Show("Failed to apply the updated configuration. Please review the changes or contact your administrator.",
                                   "Folder Poll",
                                   NotificationType.Error);
        }
      }
    }

    public bool IsDefaultLogEnabled
    {
      get { return _isDefaultLogEnabled; }
      set
      {
        _isDefaultLogEnabled = value;
        // Choosing the default log writes the writer's default path and clears the custom option;
        // unchecking it empties the path and switches to custom, so one of the two flags is true
        // after this setter.
        if (_isDefaultLogEnabled == true)
        {
          LogFilePath = LogWriter.DefaultLogFilePath;
          IsCustomLogEnabled = false;
        }
        else
        {
          LogFilePath = String.Empty;
          IsCustomLogEnabled = true;
        }
        RaisePropertyChanged(() => IsDefaultLogEnabled);
      }
    }

    public bool IsCustomLogEnabled
    {
      get { return _isCustomLogEnabled; }
      set
      {
        _isCustomLogEnabled = value;
        RaisePropertyChanged(() => IsCustomLogEnabled);
      }
    }

    public IEnumerable<PollEditViewModel> PollModels { get { return _pollModels; } }
    public string LogFilePath
    {
      get { return FolderPollConfiguration.LogFilePath; }
      set
      {
        // A null path is ignored, but listeners are still notified, so the view refreshes to the
        // stored path.
        if (value != null)
          FolderPollConfiguration.LogFilePath = value;
        RaisePropertyChanged(() => LogFilePath);
      }
    }

    public bool IsLogEnabled
    {
      get
      {
        // In the designer a fixed true is returned, so the configuration is not read.
        if (IsInDesignMode == false)
          return FolderPollConfiguration.IsLogEnabled;
        else
          return true;
      }
      set
      {
        FolderPollConfiguration.IsLogEnabled = value;
        RaisePropertyChanged(() => IsLogEnabled);
      }
    }

    // Command Bindings Properties
    // -------------------------------------------------------------------------

    public bool IsEditPollButtonEnabled
    {
      get
      {
        // Example: with a single selection and two items in SelectedPollViewModels the result is
        // false; with one item, or with that collection set to null, it is true.
        if (SelectedPollViewModel == null)
          return false;
        if (SelectedPollViewModels != null)
          return SelectedPollViewModels.Count == 1;
        return true;
      }
    }

    /// <summary>
    /// Gets whether the selected poll or polls can be removed.
    /// </summary>
    public bool IsDeletePollButtonEnabled
    {
      // True with a single selection or with any multi-selection, so either remove method may have
      // work to do.
      get { return SelectedPollViewModel != null || (SelectedPollViewModels != null && SelectedPollViewModels.Count > 0); }
    }

    public void UpdateDisplayNames()
    {
      // Names are shown for every poll only if at least one poll has a non-empty name; with an
      // empty list the flag is false and the loop does nothing.
      bool hasNonEmptyNames = PollModels.Any(pollModel => !string.IsNullOrEmpty(pollModel.Name));
      foreach (var pollViewModel in PollModels)
      {
        pollViewModel.IsDisplayName = hasNonEmptyNames;
        RaisePropertyChanged(() => pollViewModel.IsDisplayName);
      }
    }

    public GalaSoft.MvvmLight.Command.RelayCommand<System.Collections.IList> SelectionChangedCommand
    {
      get { return _selectionChangedCommand; }
      private set { _selectionChangedCommand = value; }
    }

    // -------------------------------------------------------------------------

    private void OnConfigurationChanged(FolderPollConfiguration configuration, System.EventArgs e)
    {
      // Each change event rebuilds the whole list, which discards the existing poll view models
      // and their selection flags.
      LoadConfiguration(configuration);
    }

    private void LoadConfiguration(FolderPollConfiguration configuration)
    {
      // The list is cleared and refilled rather than merged, so it shows the configuration's polls
      // in the configuration's order.
      this._pollModels.Clear();
      foreach (FolderPollPoll poll in configuration.Polls)
      {
        this._pollModels.Add(new PollEditViewModel(_container, poll));
      }
      // The flag is raised here but not lowered, so an empty configuration leaves its previous
      // value.
      if (this._pollModels.Count != 0)
        ConfigTableHasChanges = true;
      // The flags follow the loaded path; the IsDefaultLogEnabled setter would clear a custom one.
      _isDefaultLogEnabled = (configuration.LogFilePath == LogWriter.DefaultLogFilePath);
      // The custom flag goes through its setter, which only stores and notifies;
      // IsDefaultLogEnabled is announced by hand because its field was set directly.
      IsCustomLogEnabled = !_isDefaultLogEnabled;
      RaisePropertyChanged(() => IsDefaultLogEnabled);
      RaisePropertyChanged(() => IsLogEnabled);
      UpdateDisplayNames();
    }

    private void SelectionChanged(System.Collections.IList selectedItems)
    {
      // Items from the previous selection are unflagged before a fresh collection replaces the old
      // one, so a poll left out of the new selection does not stay marked.
      foreach (PollEditViewModel previouslySelected in _selectedPollViewModels)
        previouslySelected.IsSelected = false;

      _selectedPollViewModels = new System.Collections.ObjectModel.ObservableCollection<PollEditViewModel>();

      // A null list leaves the new empty collection in place and returns before any notification
      // is raised.
      if (selectedItems == null)
        return;

      foreach (var item in selectedItems)
      {
        // Each item must be a PollEditViewModel; otherwise the cast throws InvalidCastException.
        PollEditViewModel selectedPoll = (PollEditViewModel)item;
        selectedPoll.IsSelected = true;
        _selectedPollViewModels.Add(selectedPoll);
      }

      RaisePropertyChanged(() => SelectedPollViewModels);
      RaisePropertyChanged(() => IsEditPollButtonEnabled);
    }

    public void RemoveSelectedPoll()
    {
      // Acts on the single selection only. The poll leaves both the configuration and the list,
      // and display names are recomputed because the removed poll may have been the only named
      // one.
      if (SelectedPollViewModel == null)
        return;
      FolderPollConfiguration.RemovePoll(SelectedPollViewModel.Poll);
      _pollModels.Remove(SelectedPollViewModel);
      UpdateDisplayNames();
    }

    public void RemoveSelectedPolls()
    {
      if (SelectedPollViewModels == null)
        return;
      // Each selected poll is removed from both the configuration and the list; the selection
      // collection itself is not cleared.
      foreach (var pollModel in SelectedPollViewModels)
      {
        FolderPollConfiguration.RemovePoll(pollModel.Poll);
        _pollModels.Remove(pollModel);
      }
      UpdateDisplayNames();
    }

    public void AddPoll(PollEditViewModel newPoll)
    {
      if (newPoll == null)
        return;
      // The configuration receives newPoll's poll, but the list gets a fresh view model built
      // around that same poll. That view model is set to OptionKind.Second and made the single
      // selection, which updates the enable label for it.
      FolderPollConfiguration.AddPoll(newPoll.Poll);
      PollEditViewModel poll = new PollEditViewModel(_container, newPoll.Poll);
      poll.Status = OptionKind.Second;
      _pollModels.Add(poll);
      SelectedPollViewModel = poll;
      UpdateDisplayNames();
    }

    public PollEditViewModel CreatePollViewModel()
    {
      // The returned view model is not placed in the list here; passing it to AddPoll adds its
      // poll to the configuration and the list.
      FolderPoll.Core.FolderPollPoll poll = FolderPollConfiguration.CreatePoll();
      return new PollEditViewModel(_container, poll);
    }

    public void UpdateSelectedPoll(PollEditViewModel poll)
    {
      if (poll == null)
        return;
      // An unset status becomes OptionKind.Third before the swap.
      if (poll.Status == default(OptionKind))
        poll.Status = OptionKind.Third;

      // The previous version is matched by Id. SingleOrDefault throws InvalidOperationException if
      // two list entries share the Id, and a missing entry leads to the ArgumentException below.
      PollEditViewModel previousPoll = _pollModels.SingleOrDefault(pollModel => pollModel.Id == poll.Id);
      if (previousPoll == null)
        throw new ArgumentException("Failed to update the selected poll, its previous version was not found.", nameof(poll));

      // The configuration swaps poll objects and the list swaps view models at the same index, so
      // the order is kept.
      FolderPollConfiguration.ReplacePoll(previousPoll.Poll, poll.Poll);
      int index = _pollModels.IndexOf(previousPoll);
      _pollModels[index] = poll;

      RaisePropertyChanged(() => poll.OperationsWithDetails);
      UpdateDisplayNames();
    }

    public void ApplyServiceStatus(FolderPoll.Core.ServiceStatus status)
    {
      // Running sets each poll not at OptionKind.Fourth to First, and Paused or Stopped sets them
      // to Second. Any other status changes nothing, and polls at Fourth keep their status in
      // every case.
      switch (status)
      {
        case ServiceStatus.Running:
          foreach (var pollModel in PollModels)
            if (pollModel.Status != OptionKind.Fourth)
              pollModel.Status = OptionKind.First;
          break;
        case ServiceStatus.Paused:
        case ServiceStatus.Stopped:
          foreach (var pollModel in PollModels)
            if (pollModel.Status != OptionKind.Fourth)
              pollModel.Status = OptionKind.Second;
          break;
      }
    }
  }
}
