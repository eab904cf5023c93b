namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows.Threading;

  using IXTADOR.Shared.Services.Locks;

  using Mitatix.App.Common.Components;
  using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
  using Mitatix.App.Common.Components.Telemetry.Messages;
  using Mitatix.App.Common.Redux;
  using Mitatix.App.Common.ViewModels;
  using MvvmCross.Core.ViewModels;
  
  /// <summary>
  /// Identifies the <see cref="ProjectSpectralClassificationBaseViewModel"/> associated with the
  /// component.
  /// </summary>
  public class ProjectSpectralClassificationBaseViewModel
    : MvxComponent<AppState>, IDisposable, IPausable
  {
    #region Fields

    /// <summary>
    /// The lock refresh interval.
    /// </summary>
    private TimeSpan LockRefreshInterval = TimeSpan.FromMinutes(5);

    /// <summary>
    /// The inactivity duration.
    /// </summary>
    private TimeSpan InactivityDuration = TimeSpan.FromMinutes(30);

    /// <summary>
    /// The view model loader.
    /// </summary>
    private readonly IMvxViewModelLoader _viewModelLoader;

    /// <summary>
    /// Identifies whether or not to show the unsaved changes message.
    /// </summary>
    private bool _showUnsavedChangesMessage = true;

    /// <summary>
    /// The store
    /// </summary>
    private readonly IStore<AppState> _store;

    /// <summary>
    /// The mineral color view.
    /// </summary>
    private ProjectSpectralClassificationMineralColorViewModel mineralColorView;

    /// <summary>
    /// The project name.
    /// </summary>
    private string projectName;

    /// <summary>
    /// The project identifier.
    /// </summary>
    private string projectId;

    /// <summary>
    /// The has unsaved edits.
    /// </summary>
    private bool hasUnsavedEdits;

    /// <summary>
    /// The has lock error.
    /// </summary>
    private bool hasLockError;

    /// <summary>
    /// The is saving.
    /// </summary>
    private bool isSaving;

    /// <summary>
    /// The saving text.
    /// </summary>
    private string savingText;

    /// <summary>
    /// The page items
    /// </summary>
    private MvxObservableCollection<IProjectSpectralClassificationPage> pageItems =
      new MvxObservableCollection<IProjectSpectralClassificationPage>();

    /// <summary>
    /// The lock data.
    /// </summary>
    private IProjectMineralLockData lockData;

    /// <summary>
    /// The current dialog.
    /// </summary>
    private ProjectSpectralClassificationState.ProjectMineralDialog currentDialog;

    /// <summary>
    /// The mineral color page.
    /// </summary>
    private ProjectSpectralClassificationMineralColorViewModel mineralColor;

    /// <summary>
    /// The spectral classification page.
    /// </summary>
    private ProjectMineralSpectralClassificationViewModel spectralClassification;

    /// <summary>
    /// The selected page item.
    /// </summary>
    private IProjectSpectralClassificationPage _selectedPageItem;

    /// <summary>
    /// Identifies whether or not the view model has been initialized.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// The lock object
    /// </summary>
    private object lockObject = new object();

    /// <summary>
    /// The lock refresh timer.
    /// </summary>
    private DispatcherTimer lockRefreshTimer = new DispatcherTimer();

    /// <summary>
    /// Identifies whether or not routing to a borehole has happened.
    /// </summary>
    private volatile bool _didRoute;

    /// <summary>
    /// The last user interaction
    /// </summary>
    private DateTime lastUserInteraction = DateTime.Now;

    /// <summary>
    /// The interaction counter to help determine interactions over a certain time period. If there
    /// are more than two, I think it is safe to say that a person is doing stuff.
    /// </summary>
    private int interactionCounter;

    #endregion Fields

    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProjectSpectralClassificationBaseViewModel"/>
    /// class.
    /// </summary>
    /// <param name="viewModelLoader">
    /// The view model loader.
    /// </param>
    /// <param name="store">
    /// The store.
    /// </param>
    public ProjectSpectralClassificationBaseViewModel(IMvxViewModelLoader viewModelLoader, IStore<AppState> store)
      : base(store)
    {
      _store = store;
      _viewModelLoader = viewModelLoader;
      // SaveHandler starts Saver, which runs SaveAction. The save itself is only a dispatched
      // action; progress comes back through HandleSavingChanged.
      Saver = new LoaderViewModel(SaveAction);
      Saver.LoadingMessage = "Saving...";

      // The interval is read once here. Changing LockRefreshInterval later does not affect the
      // running timer.
      this.lockRefreshTimer = new DispatcherTimer();
      this.lockRefreshTimer.Interval = this.LockRefreshInterval;
      this.lockRefreshTimer.Tick += this.RefreshLockEvent;
    }

    /// <summary>
    /// Finalizes an instance of the <see cref="ProjectSpectralClassificationBaseViewModel" /> class.
    /// </summary>
    ~ProjectSpectralClassificationBaseViewModel()
    {
      // The finalizer only stops the refresh timer. Dispose and OnClose do the same.
      this.StopLockRefresh();
    }

    #endregion Constructors and Destructors

    #region Interface Implementations

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      this.StopLockRefresh();
    }

    #endregion Interface Implementations

    #region Properties

    /// <summary>
    ///   Gets the <see cref="ProjectSpectralClassificationMineralColorViewModel" />.
    /// </summary>
    public ProjectSpectralClassificationMineralColorViewModel MineralColorView
    {
      get
      {
        return this.mineralColorView;
      }

      private set
      {
        if (Equals(this.mineralColorView, value))
        {
          return;
        }

        this.mineralColorView = value;
        this.RaisePropertyChanged(() => this.MineralColorView);
      }
    }

    /// <summary>
    /// Gets the name of the project.
    /// </summary>
    public string ProjectName
    {
      get
      {
        return this.projectName;
      }

      private set
      {
        if (string.Equals(this.projectName, value, StringComparison.Ordinal))
        {
          return;
        }

        this.projectName = value;
        this.RaisePropertyChanged(() => this.ProjectName);
      }
    }

    /// <summary>
    /// Gets the project identifier.
    /// </summary>
    public string ProjectId
    {
      get
      {
        return this.projectId;
      }

      private set
      {
        if (string.Equals(this.projectId, value, StringComparison.Ordinal))
        {
          return;
        }

        this.projectId = value;
        // Each command getter builds a new MvxCommand. Raising the change makes bindings fetch
        // fresh instances.
        this.RaisePropertyChanged(() => this.GoToProjectSelectionCommand);
        this.RaisePropertyChanged(() => this.GoToBoreholeSelectionCommand);
        this.RaisePropertyChanged(() => this.DisplayEditingRightsDialogCommand);
        this.RaisePropertyChanged(() => this.DownloadLockCommand);
        this.RaisePropertyChanged(() => this.ProjectId);
      }
    }

    /// <summary>
    /// Gets a value indicating whether or not the project can be locked.
    /// </summary>
    public bool CanLock
    {
      get
      {
        // This is true when there is no lock or the lock is not ours. CanUnlock is the exact
        // opposite, true only when a lock is present and is ours.
        return LockObject?.IsMine != true;
      }
    }

    /// <summary>
    /// Gets a value indicating whether or not the project can be unlocked.
    /// </summary>
    public bool CanUnlock => LockObject?.IsMine == true;

    /// <summary>
    /// Gets a value indicating whether or not the project can be saved.
    /// </summary>
    public bool CanSave
    {
      get
      {
        return LockObject?.IsMine == true;
      }
    }

    /// <summary>
    /// Gets a value indicating whether or not the project has unsaved edits.
    /// </summary>
    public bool HasUnsavedEdits
    {
      get
      {
        return this.hasUnsavedEdits;
      }

      private set
      {
        if (this.hasUnsavedEdits == value)
        {
          return;
        }

        this.hasUnsavedEdits = value;
        this.RaisePropertyChanged(() => this.GoToProjectSelectionCommand);
        this.RaisePropertyChanged(() => this.GoToBoreholeSelectionCommand);
        this.RaisePropertyChanged(() => this.HasUnsavedEdits);
      }
    }

    /// <summary>
    /// Gets a value indicating whether or not project has a lock error.
    /// </summary>
    public bool HasLockError
    {
      get
      {
        return this.hasLockError;
      }

      private set
      {
        if (this.hasLockError == value)
        {
          return;
        }

        this.hasLockError = value;
        this.RaisePropertyChanged(() => this.HasLockError);
      }
    }

    /// <summary>
    /// Gets a value indicating whether or not the project is saving.
    /// </summary>
    public bool IsSaving
    {
      get
      {
        return this.isSaving;
      }

      private set
      {
        if (this.isSaving == value)
        {
          return;
        }

        this.isSaving = value;
        this.RaisePropertyChanged(() => this.IsSaving);
      }
    }

    /// <summary>
    /// Gets the saving text.
    /// </summary>
    public string SavingText
    {
      get
      {
        return this.savingText;
      }

      private set
      {
        if (string.Equals(this.savingText, value, StringComparison.Ordinal))
        {
          return;
        }

        this.savingText = value;
        this.RaisePropertyChanged(() => this.SavingText);
      }
    }

    /// <summary>
    /// Gets the page items.
    /// </summary>
    public MvxObservableCollection<IProjectSpectralClassificationPage> PageItems
    {
      get
      {
        return this.pageItems;
      }

      private set
      {
        if (Equals(this.pageItems, value))
        {
          return;
        }

        this.pageItems = value;
        this.RaisePropertyChanged(() => this.ShowSpectralEditorPage);
        this.RaisePropertyChanged(() => this.ShowMineralColourPage);
        this.RaisePropertyChanged(() => this.PageItems);
      }
    }

    /// <summary>
    /// Gets the loader.
    /// </summary>
    public LoaderViewModel Saver { get; }

    /// <summary>
    /// Gets the lock.
    /// </summary>
    public IProjectMineralLockData LockObject
    {
      get
      {
        return this.lockData;
      }

      private set
      {
        if (Equals(this.lockData, value))
        {
          return;
        }

        this.lockData = value;
        this.RaisePropertyChanged(() => this.CanLock);
        this.RaisePropertyChanged(() => this.CanUnlock);
        this.RaisePropertyChanged(() => this.CanSave);
        this.RaisePropertyChanged(() => this.GoToProjectSelectionCommand);
        this.RaisePropertyChanged(() => this.GoToBoreholeSelectionCommand);
        this.RaisePropertyChanged(() => this.LockObject);
      }
    }

    /// <summary>
    /// Gets the current dialog.
    /// </summary>
    public ProjectSpectralClassificationState.ProjectMineralDialog CurrentDialog
    {
      get
      {
        return this.currentDialog;
      }

      private set
      {
        if (this.currentDialog == value)
        {
          return;
        }

        this.currentDialog = value;
        this.RaisePropertyChanged(() => this.CurrentDialog);
      }
    }

    /// <summary>
    /// Gets the go to project selection command.
    /// </summary>
    public IMvxCommand GoToProjectSelectionCommand
    {
      get
      {
        return new MvxCommand(this.GoToProjectSelection);
      }
    }

    /// <summary>
    /// Gets the go to borehole selection command.
    /// </summary>
    public IMvxCommand GoToBoreholeSelectionCommand
    {
      get
      {
        return new MvxCommand(this.GoToBoreholeSelection);
      }
    }

    /// <summary>
    /// Gets the display editing rights dialog command.
    /// </summary>
    public IMvxCommand DisplayEditingRightsDialogCommand
    {
      get
      {
        return new MvxCommand(this.DisplayEditingRightsDialogHandler);
      }
    }

    /// <summary>
    /// Gets the save command.
    /// </summary>
    public IMvxCommand SaveCommand
    {
      get
      {
        return new MvxCommand(this.SaveHandler);
      }
    }

    /// <summary>
    /// Gets the download lock command.
    /// </summary>
    public IMvxCommand DownloadLockCommand
    {
      get
      {
        return new MvxCommand(this.DownloadLockHandler);
      }
    }

    #endregion Properties

    #region Public Methods

    public override void OnClose()
    {
      // Clearing the selection detaches the current page child before closing.
      this.SelectedPageItem = null;

      this.StopLockRefresh();

      this.Dispatch(
        TelemetryActionCreator.StopScene(
          "Project Spectral Classification View",
          new Dictionary<string, IComparable>() { { "Project", this.ProjectName } }));

      base.OnClose();
    }

    public override void OnPause()
    {
      lock (this.lockObject)
      {
        // Pausing stops the timer but keeps it, so OnResume can start it again.
        this.lockRefreshTimer?.Stop();
      }

      base.OnPause();
    }

    public override void OnResume()
    {
      // Allow routing, again.
      this._didRoute = false;

      base.OnResume();
      this.StartLockRefresh();
    }

    /// <summary>
    /// Stops the lock refresh.
    /// </summary>
    private void StopLockRefresh()
    {
      lock (this.lockObject)
      {
        // The field is nulled under the lock, so the ?. calls in OnPause and StartLockRefresh
        // become no-ops afterwards. The refresh cannot restart after close or dispose.
        var tempTimer = this.lockRefreshTimer;
        this.lockRefreshTimer = null;
        if (tempTimer != null)
        {
          tempTimer.Stop();
          // Unsubscribing drops the timer's reference to this instance through the Tick handler.
          tempTimer.Tick -= this.RefreshLockEvent;
        }
      }
    }

    /// <summary>
    /// Starts the lock refresh.
    /// </summary>
    private void StartLockRefresh()
    {
      lock (this.lockObject)
      {
        this.lockRefreshTimer?.Start();
      }
    }

    /// <summary>
    /// Starts this instance.
    /// </summary>
    public override void Start()
    {
      base.Start();
      this.Dispatch(TelemetryActionCreator.StartScene("Project Spectral Classification View"));

      // Both pages are loaded before the Show setters below. Those setters add these exact
      // instances to PageItems.
      this.mineralColor = this._viewModelLoader.LoadViewModel(new MvxViewModelRequest<ProjectSpectralClassificationMineralColorViewModel>(null, null), null) as ProjectSpectralClassificationMineralColorViewModel;
      this.spectralClassification = this._viewModelLoader.LoadViewModel(new MvxViewModelRequest<ProjectMineralSpectralClassificationViewModel>(null, null), null) as ProjectMineralSpectralClassificationViewModel;

      AppState state = this._store.State;
      string projectId = state.NavigationState.ProjectId;
      var projectState = AppStateSelectors.GetProject(state, projectId);

      var projectPermissions = projectState.PermissionSet;
      // Mineral colour is added first, so when both are allowed it becomes the first page and the
      // default selection.
      this.ShowMineralColourPage = projectPermissions.CanEditProjectMinerals;
      this.ShowSpectralEditorPage = projectPermissions.CanEditSpectralClassification;
    }

    /// <summary>
    /// Gets or sets the selected page item.
    /// </summary>
    public IProjectSpectralClassificationPage SelectedPageItem
    {
      get
      {
        return this._selectedPageItem;
      }

      set
      {
        // Pages are compared by reference. The old page is removed as a child before the new one
        // is added, so only the selected page is attached.
        if (value == this._selectedPageItem)
        {
          return;
        }

        if (this._selectedPageItem != null)
        {
          this.RemoveChild(this._selectedPageItem);
        }

        this._selectedPageItem = value;
        this.RaisePropertyChanged(() => this.SelectedPageItem);

        if (this._selectedPageItem != null)
        {
          this.AddChild(this._selectedPageItem);
          // The tab is stored in state so that Initialize can reselect it later.
          this.Dispatch(new Messages.SelectedProjectMineralPageChanged(this.ProjectId, this._selectedPageItem.Tab));
        }

        this.RaisePropertyChanged(() => this.SelectedPageItem);
      }
    }

    /// <summary>
    /// The go to project selection.
    /// </summary>
    private void GoToProjectSelection()
    {
      // The prompt is shown only when we hold the lock, have pending edits and the user has not
      // turned the message off. In every other case navigation happens at once and unsaved edits
      // are dropped.
      if (this.CanSave && this.HasUnsavedEdits && this._showUnsavedChangesMessage)
      {
        this.Dispatch(
          new Messages.ShowProjectMineralDialog(
            this.ProjectId,
            ProjectSpectralClassificationState.ProjectMineralDialog
              .PendingEditsAndContinueToProjectSelection));
        return;
      }

      this.Dispatch(Components.ActionsCreator.UnselectProject());
    }

    /// <summary>
    /// The go to borehole selection.
    /// </summary>
    private void GoToBoreholeSelection()
    {
      if (this.CanSave && this.HasUnsavedEdits && this._showUnsavedChangesMessage)
      {
        this.Dispatch(
          new Messages.ShowProjectMineralDialog(
            this.ProjectId,
            ProjectSpectralClassificationState.ProjectMineralDialog
              .PendingEditsAndContinueToBoreholeSelection));
        return;
      }

      this.Dispatch(Components.ActionsCreator.UnselectEditing());
    }

    /// <summary>
    /// The show project editing rights dialog.
    /// </summary>
    private void DisplayEditingRightsDialogHandler()
    {
      this.Dispatch(new Messages.ShowProjectEditingRightsDialog(this.ProjectId));
    }

    /// <summary>
    /// The save.
    /// </summary>
    public void SaveHandler()
    {
      Saver.Start();
    }

    public void SaveAction()
    {
      this.Dispatch(Actions.ActionCreator.SaveChanges(this.ProjectId));
    }

    /// <summary>
    /// The download lock.
    /// </summary>
    private void DownloadLockHandler()
    {
      this.Dispatch(Actions.ActionCreator.FetchProjectMineralLock(this.ProjectId));
    }

    #endregion Public Methods

    #region Methods

    /// <summary>
    /// Initializes the specified application state.
    /// </summary>
    /// <param name="appState">
    /// The application state.
    /// </param>
    public void Initialize(AppState appState)
    {
      if (this._initialized)
      {
        return;
      }

      this._initialized = true;

      // Because of the _initialized guard, this comparison happens only on the first update.
      if (appState.NavigationState.ProjectId != this.ProjectId)
      {
        this.ProjectId = appState.NavigationState.ProjectId;

        // If we got a project navigation state, handle it
        if (this.ProjectId != null)
        {
          var project = AppStateSelectors.GetProject(appState, this.ProjectId);
          if (project != null)
          {
            this.ProjectName = project.Name;
            var state = project.SpectralClassification;

            this.DownloadLockHandler();
            // This restores the tab saved in state. When no page has that tab it falls back to the
            // first page, and to null when the user may edit neither page.
            this.SelectedPageItem = this.PageItems.FirstOrDefault(x => x.Tab == state.SelectedPageTab.Object)
                                    ?? this.PageItems.FirstOrDefault();
          }
        }
      }
    }

    /// <summary>
    /// Handles the dialog changed.
    /// </summary>
    /// <param name="state">
    /// The state.
    /// </param>
    private void HandleDialogChanged(ProjectSpectralClassificationState state)
    {
      // CurrentDialog is set before the switch, including for None. This lets RefreshLockEvent see
      // which dialog is active even when loading the view model fails below.
      this.CurrentDialog = state.Dialog.Object;

      switch (state.Dialog.Object)
      {
        case ProjectSpectralClassificationState.ProjectMineralDialog.None:
          break;
        case ProjectSpectralClassificationState.ProjectMineralDialog.ProjectLock:
          Dialogs.ProjectMineralEditingRightsViewModel editingRights = this._viewModelLoader.LoadViewModel(new MvxViewModelRequest<Dialogs.ProjectMineralEditingRightsViewModel>(new MvxBundle(new Dictionary<string, string>() { { "projectId", this.ProjectId } }), null), null) as Dialogs.ProjectMineralEditingRightsViewModel;

          this.ShowDialog(editingRights);
          break;
        case ProjectSpectralClassificationState.ProjectMineralDialog.GenerateProduct:
          Dialogs.ProjectMineralProductGenerationDialogViewModel generateProduct = this._viewModelLoader.LoadViewModel(new MvxViewModelRequest<Dialogs.ProjectMineralProductGenerationDialogViewModel>(new MvxBundle(new Dictionary<string, string>() { { "projectId", this.ProjectId } }), null), null) as Dialogs.ProjectMineralProductGenerationDialogViewModel;
          this.ShowDialog(generateProduct);
          break;
        case ProjectSpectralClassificationState.ProjectMineralDialog.PendingEditsAndContinueToProjectSelection:
        case ProjectSpectralClassificationState.ProjectMineralDialog.PendingEditsAndContinueToBoreholeSelection:
          var unsavedEditsDialog = this._viewModelLoader.LoadViewModel(new MvxViewModelRequest<Dialogs.ProjectUnsavedEditsDialogViewModel>(new MvxBundle(new Dictionary<string, string>() { { "projectId", this.ProjectId } }), null), null) as Dialogs.ProjectUnsavedEditsDialogViewModel;
          this.ShowDialog(unsavedEditsDialog);
          break;
        case ProjectSpectralClassificationState.ProjectMineralDialog.AdvancedBoreholeFilter:
          var advancedFilter = this._viewModelLoader.LoadViewModel(new MvxViewModelRequest<Dialogs.ProjectMineralAdvancedFilterDialogViewModel>(new MvxBundle(new Dictionary<string, string>() { { "projectId", this.ProjectId } }), null), null) as Dialogs.ProjectMineralAdvancedFilterDialogViewModel;
          this.ShowDialog(advancedFilter);
          break;
        case ProjectSpectralClassificationState.ProjectMineralDialog.InactivityDetected:
          var inactivityDialog = this._viewModelLoader.LoadViewModel(new MvxViewModelRequest<Dialogs.ProjectEditorInactiveDialogViewModel>(new MvxBundle(new Dictionary<string, string>() { { "projectId", this.ProjectId } }), null), null) as Dialogs.ProjectEditorInactiveDialogViewModel;
          this.ShowDialog(inactivityDialog);
          break;
        case ProjectSpectralClassificationState.ProjectMineralDialog.LockWasLost:
          var dialog = this._viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(OkayDialogViewModel), null, null), null) as OkayDialogViewModel;
          // If the dialog cannot be loaded, nothing is shown, but CurrentDialog already holds
          // LockWasLost.
          if (dialog == null)
          {
            return;
          }

          dialog.Message = "You have lost the lock and will no longer be able to edit; for more information go to the editing rights dialog";
          dialog.Title = "LOCK WAS LOST";
          // Accepting only dispatches a close. The dialog state change then comes back through
          // Update as Dialog with None.
          dialog.OnAccepted = () =>
          {
            this.Dispatch(new Messages.CloseProjectMineralDialog(this.ProjectId));
          };
          this.ShowDialog(dialog);
          break;
        case ProjectSpectralClassificationState.ProjectMineralDialog.MassMove:
          var massMove = this._viewModelLoader.LoadViewModel(new MvxViewModelRequest<Dialogs.MassMoveMineralsDialogViewModel>(new MvxBundle(new Dictionary<string, string>() { { "projectId", this.ProjectId } }), null), null) as Dialogs.MassMoveMineralsDialogViewModel;
          this.ShowDialog(massMove);
          break;
      }
    }

    /// <summary>
    /// Updates the data in the view model.
    /// </summary>
    /// <doc-tag>Flux-AppState-Component</doc-tag>
    /// <param name="appState">The app state.</param>
    protected override void Update(AppState appState)
    {
      this.Initialize(appState);

      // If we are on mosaic but not for this project, close us out
      if (appState.NavigationState.CurrentlyEditing != NavigationState.EditingState.ProjectSpectralClassification || appState.NavigationState.ProjectId != this.ProjectId)
      {
        this.Close(this);
        return;
      }

      // Every store update counts as one interaction. RefreshLockEvent treats more than two
      // updates in one timer interval as user activity. This is a rough measure: updates caused by
      // background work are counted too.
      this.interactionCounter++;

      var state = AppStateSelectors.GetProject(appState, this.ProjectId).SpectralClassification;
      this.HasUnsavedEdits = state.PendingEdits.Object.HasPendingEdits;
      this.HasLockError = state.MineralLock.Exception != null;
      this._showUnsavedChangesMessage = !state.DoNotShowProjectMineralUnsavedChanges.Object;

      // DidChange is keyed by name, so each slice is handled only when its LastUpdated changes,
      // not on every store update.
      if (state.MineralLock.Object != null && this.DidChange(state.MineralLock.LastUpdated, "MineralLock"))
      {
        this.UpdateLock(state);
      }

      if (this.DidChange(state.Dialog.LastUpdated, "Dialog"))
      {
        this.HandleDialogChanged(state);
      }

      if (this.DidChange(state.Saving.LastUpdated, "Saving"))
      {
        this.HandleSavingChanged(state);
      }

      // NavigateToBorehole guards against routing twice. Calling it on every update while
      // BoreholeId is set is therefore harmless.
      if (appState.NavigationState.BoreholeId != null)
      {
        this.NavigateToBorehole(appState);
      }

    }

    #region Page management

    /// <summary>
    /// Gets or sets whether to show the Spectral Editor Page
    /// </summary>
    public bool ShowSpectralEditorPage
    {
      get
      {
        // Page visibility is membership of PageItems by reference, so only the instances loaded in
        // Start count.
        return this.PageItems.Contains(this.spectralClassification);
      }

      set
      {
        if (this.ShowSpectralEditorPage == value)
        {
          return;
        }

        if (value)
        {
          // Show on PageItems
          if (!this.PageItems.Contains(this.spectralClassification))
          {
            this.PageItems.Add(this.spectralClassification);
          }
        }
        else
        {
          // Remove from PageItems
          if (this.PageItems.Contains(this.spectralClassification))
          {
            this.PageItems.Remove(this.spectralClassification);
          }
        }

        this.RaisePropertyChanged(() => this.ShowSpectralEditorPage);
      }
    }

    /// <summary>
    /// Gets or sets whether to show the Mineral Colour Page.
    /// </summary>
    public bool ShowMineralColourPage
    {
      get
      {
        return this.PageItems.Contains(this.mineralColor);
      }

      set
      {
        if (this.ShowMineralColourPage == value)
        {
          return;
        }

        if (value)
        {
          // Show on PageItems
          if (!this.PageItems.Contains(this.mineralColor))
          {
            this.PageItems.Add(this.mineralColor);
          }
        }
        else
        {
          // Remove from PageItems
          if (this.PageItems.Contains(this.mineralColor))
          {
            this.PageItems.Remove(this.mineralColor);
          }
        }

        this.RaisePropertyChanged(() => this.ShowMineralColourPage);
      }
    }

    #endregion Page management

    #region Lock refresh and Inactivity

    /// <summary>
    /// Refreshes the lock event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    public void RefreshLockEvent(object sender, EventArgs e)
    {
      // If we have had more than two interactions, it means there has been input of some sort,
      // update the last interaction
      if (this.interactionCounter > 2)
      {
        this.lastUserInteraction = DateTime.Now;
      }
      // The counter is cleared on every tick, so activity is measured per interval. With a 5
      // minute interval and 30 minutes of inactivity, about six quiet ticks in a row lead to the
      // inactivity dialog.
      this.interactionCounter = 0;

      // If we own the lock and the user has been inactive long enough, request inactivity dialog
      if (this.LockObject?.IsMine == true && this.lastUserInteraction + this.InactivityDuration <= DateTime.Now)
      {
        // This avoids dispatching the inactivity dialog again on every tick while it is open. It
        // also avoids covering a lock-lost dialog that is already showing.
        if (this.CurrentDialog != ProjectSpectralClassificationState.ProjectMineralDialog.InactivityDetected && this.CurrentDialog != ProjectSpectralClassificationState.ProjectMineralDialog.LockWasLost)
        {
          this.Dispatch(new Messages.ShowProjectMineralDialog(this.ProjectId, ProjectSpectralClassificationState.ProjectMineralDialog.InactivityDetected));
        }

        // While an inactive user holds the lock, no background refresh is dispatched. The lock is
        // therefore not renewed until activity resumes.
        return;
      }

      // Back to refreshing lock in background
      this.Dispatch(Actions.ActionCreator.RefreshProjectMineralLockInBackground(this.ProjectId));
    }

    /// <summary>
    /// Updates the lock.
    /// </summary>
    /// <param name="state">The state.</param>
    private void UpdateLock(ProjectSpectralClassificationState state)
    {
      // The previous lock is captured before the setter replaces it. This is how a change from
      // mine to not mine can be detected.
      var oldLock = this.LockObject;

      this.LockObject = state.MineralLock.Object;

      // If we wanted the lock
      if (state.MineralLockShouldBeMine.Object == true)
      {
        // ...and we don't have it
        if (this.LockObject.IsMine != true)
        {
          // ...and we HAD the lock
          if (oldLock != null && oldLock.IsMine == true)
          {
            this.ShowLockWasLost();
          }
        }
      }

      // The setter skips notification when Equals reports the same lock. These raises make
      // bindings re-read the IsMine-based flags anyway.
      if (this.LockObject != null)
      {
        this.RaisePropertyChanged(() => this.CanSave);
        this.RaisePropertyChanged(() => this.CanLock);
        this.RaisePropertyChanged(() => this.CanUnlock);
      }
    }

    /// <summary>
    /// Shows the lock was lost.
    /// </summary>
    private void ShowLockWasLost()
    {
      this.Dispatch(new Messages.ShowProjectMineralDialog(this.ProjectId, ProjectSpectralClassificationState.ProjectMineralDialog.LockWasLost));
    }
    #endregion Lock refresh and Inactivity

    #region Save

    private void HandleSavingChanged(ProjectSpectralClassificationState state)
    {
      this.IsSaving = state.Saving.IsBusy;
      if (this.IsSaving)
      {
        // Mineral groups take priority over spectral classification. If neither reports saving,
        // the generic text is used.
        if (state.ProjectMineralGroups.IsSaving())
        {
          this.Saver.LoadingMessage = "Saving Project Mineral Groups";
        }
        else if (state.SavingSpectralClassification.IsSaving())
        {
          this.Saver.LoadingMessage = "Saving Project Mineral Spectral Classification";
        }
        else
        {
          this.Saver.LoadingMessage = "Saving...";
        }
      }

      // The loader overlay follows the store's Saving busy flag, not Saver's own start.
      this.Saver.IsLoading = this.IsSaving;

      if (state.Saving.Exception != null)
      {
        this.Saver.ErrorMessage = state.Saving.Exception.Message;
      }

      // Might as well check these.
      if (state.ProjectMineralGroups.Exception != null)
      {
        this.Saver.ErrorMessage = state.ProjectMineralGroups.Exception.Message;
      }

      if (state.SavingSpectralClassification.Exception != null)
      {
        this.Saver.ErrorMessage = state.SavingSpectralClassification.Exception.Message;
      }
    }

    #endregion Save

    #region Navigation

    /// <summary>
    /// Tries to route to borehole if we got a route.
    /// </summary>
    /// <param name="state">
    /// The state.
    /// </param>
    private void NavigateToBorehole(AppState state)
    {
      if (state.NavigationState.BoreholeId == null || this._didRoute)
      {
        return;
      }

      // The flag is set before the lookup so that repeated updates cannot route twice. It is
      // cleared again when the borehole is not found, so a later update with the loaded borehole
      // can retry. OnResume also clears it.
      this._didRoute = true;

      var borehole = AppStateSelectors.GetBorehole(state, state.NavigationState.ProjectId, state.NavigationState.BoreholeId);
      if (borehole == null)
      {
        this._didRoute = false;
        return;
      }

      MosaicViewModel.BoxNavigation navParams = new MosaicViewModel.BoxNavigation()
      {
        ProjectName = this.ProjectName,
        BoreholeName = borehole.Name,
        BoreholeId = borehole._id
      };

      this.ShowViewModel<MosaicViewModel>(navParams);
    }

    #endregion Navigation

    #endregion Methods
  }
}
