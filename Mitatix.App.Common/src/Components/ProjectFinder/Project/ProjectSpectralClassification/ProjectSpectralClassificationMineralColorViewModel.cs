/*
 * Drives a page that lists a project's mineral groups with their colours, reading everything from
 * an AppState store and writing back only through dispatched actions. Each Update calls
 * Initialize, which runs only once and starts the loaders when the navigation state holds a
 * project id. Update then copies the loader, undo, redo, reset and lock flags, and rebuilds
 * AllMinerals when the editable groups' timestamp changes. A rebuild collects the distinct
 * classification identifiers, which feed a chain: Sensors, then SelectedSensor, then
 * ClassificationGroups, then SelectedClassificationGroup, then FilterCriteria. FilterCriteria
 * decides whether Minerals shows AllMinerals or FilteredMinerals. Sort headers, undo, redo, reset
 * and reload only dispatch actions or start loaders, and their results come back through Update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Dialogs;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;

// ReSharper disable once CheckNamespace
namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification
{
    /// <summary>
    /// Serves as a page of type IProjectSpectralClassificationPage, with Icon and Name as the
    /// page's fixed label; the overridden Update receives each AppState from the store-backed base
    /// class.
    /// </summary>
    public class ProjectSpectralClassificationMineralColorViewModel: MvxComponent<AppState>, IProjectSpectralClassificationPage
    {
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IStore<AppState> _store;
        private string _projectId;
        private ProjectState _projectState;
        private LoaderViewModel<bool> _usedMineralGroupsLoader;
        private LoaderViewModel<bool> _productLoader;
        private LoaderViewModel _mineralGroupsEditorLoader;
        private SortHeaderModel _lockedHeader;
        private SortHeaderModel _conflictHeader;
        private SortHeaderModel _colorHeader;
        private SortHeaderModel _nameHeader;
        private SortHeaderModel _numberOfUsesHeader;
        private SortHeaderModel _descriptionHeader;
        private SortHeaderModel _productCountHeader;
        private bool _canUndo;
        private bool _canRedo;
        private bool _canReset;
        private bool _canEdit;
        /// <summary>
        /// Every mineral in AllMinerals except the selected one, rebuilt whenever SelectedMineral
        /// changes.
        /// </summary>
        private IEnumerable<EditableUsedMineralGroupModel> _compareColors;
        /// <summary>
        /// Colour blended from the minerals named in the hyphen-separated parts of the selected
        /// mineral's title; null when fewer than two parts or no part matches.
        /// </summary>
        private IHaveColour _recommendedBaseColor;
        private EditableUsedMineralGroupModel _selectedMineral;

        public ProjectMineralPageTab Tab { get; }

        /// <summary>
        /// The list bound to the view. FilterCriteria is non-null only when both a sensor and a
        /// classification group are selected, so any partial selection shows AllMinerals.
        /// </summary>
        public MvxObservableCollection<EditableUsedMineralGroupModel> Minerals => 
            FilterCriteria == null ? AllMinerals : FilteredMinerals;
        public MvxObservableCollection<EditableUsedMineralGroupModel> FilteredMinerals { get; } = new MvxObservableCollection<EditableUsedMineralGroupModel>();
        public MvxObservableCollection<EditableUsedMineralGroupModel> AllMinerals { get; } = new MvxObservableCollection<EditableUsedMineralGroupModel>();

        /// <summary>
        /// The command handlers read ProjectId when they run, and each command getter builds a new
        /// MvxCommand, so re-raising them makes bindings fetch fresh commands after the id changes.
        /// </summary>
        public string ProjectId
        {
            get => _projectId;
            private set
            {
                if (string.Equals(_projectId, value)) return;
                _projectId = value;

                RaisePropertyChanged(() => AutoAssignColoursCommand);
                RaisePropertyChanged(() => ExportCsvCommand);
                RaisePropertyChanged(() => UndoCommand);
                RaisePropertyChanged(() => RedoCommand);
                RaisePropertyChanged(() => ResetCommand);
                RaisePropertyChanged(() => ProjectId);
            }
        }

        /// <summary>
        /// Counts whichever list Minerals currently points to, so with a filter active it reflects
        /// the filtered count rather than the full one.
        /// </summary>
        public bool HasMinerals => Minerals.Count > 0;

        public ProjectState ProjectState
        {
            get => _projectState;
            private set
            {
                if (Equals(_projectState, value)) return;
                _projectState = value;
                RaisePropertyChanged(() => ProjectState);
            }
        }

        /// <summary>
        /// Starts empty so ToDisplayModel always gets a sequence before the project state first
        /// arrives through UpdateFileTypeAliases.
        /// </summary>
        private IEnumerable<FileTypeAlias> _fileTypeAliases = Enumerable.Empty<FileTypeAlias>();
        /// <summary>
        /// Holds the distinct sensor and classification-group identifiers used by any mineral,
        /// sorted by SensorId; Sensors and ClassificationGroups are both derived from it.
        /// </summary>
        private List<ClassificationIdentifier> _classificationIdentifiers = new List<ClassificationIdentifier>();
        public ObservableCollection<SensorDisplayModel> Sensors { get; } = new ObservableCollection<SensorDisplayModel>();
        public ObservableCollection<ClassificationGroupDisplayModel> ClassificationGroups { get; } = new ObservableCollection<ClassificationGroupDisplayModel>();

        /// <summary>
        /// Wraps the mineral-group fetch; besides IsLoading, its HasInfo gates
        /// CanReloadProjectMinerals, hence the extra notifications.
        /// </summary>
        public LoaderViewModel<bool> UsedMineralGroupsLoader
        {
            get => _usedMineralGroupsLoader;
            private set
            {
                if (Equals(_usedMineralGroupsLoader, value)) return;
                _usedMineralGroupsLoader = value;

                // We need to refresh the menu subscription when loader loading state changes so the menu can be disabled during loading.
                RaisePropertyChanged(() => IsLoading);
                RaisePropertyChanged(() => CanReloadProjectMinerals);
                RaisePropertyChanged(() => ReloadProjectMineralsCommand);
                RaisePropertyChanged(() => UsedMineralGroupsLoader);
            }
        }

        public LoaderViewModel<bool> ProductLoader
        {
            get => _productLoader;
            private set
            {
                if (Equals(_productLoader, value)) return;
                _productLoader = value;

                // We need to refresh the menu subscription when loader loading state changes so the menu can be disabled during loading.
                RaisePropertyChanged(() => IsLoading);
                RaisePropertyChanged(() => ReloadProjectMineralsCommand);
                RaisePropertyChanged(() => ConfirmReloadCommand);
                RaisePropertyChanged(() => ProductLoader);
            }
        }

        public LoaderViewModel MineralGroupsEditorLoader
        {
            get => _mineralGroupsEditorLoader;
            private set
            {
                if (Equals(_mineralGroupsEditorLoader, value)) return;
                _mineralGroupsEditorLoader = value;

                // We need to refresh the menu subscription when loader loading state changes so the menu can be disabled during loading.
                RaisePropertyChanged(() => IsLoading);
                RaisePropertyChanged(() => MineralGroupsEditorLoader);
            }
        }

        /// <summary>
        /// True when any of the three loaders has HasInfo set; UpdateLoadingIndicators raises it
        /// after every sync from the store.
        /// </summary>
        public bool IsLoading => UsedMineralGroupsLoader.HasInfo || ProductLoader.HasInfo || MineralGroupsEditorLoader.HasInfo;
        public SortHeaderModel LockedHeader
        {
            get => _lockedHeader;
            private set
            {
                if (Equals(_lockedHeader, value)) return;
                _lockedHeader = value;

                RaisePropertyChanged(() => LockedHeader);
            }
        }

        public SortHeaderModel ConflictHeader
        {
            get => _conflictHeader;
            private set
            {
                if (Equals(_conflictHeader, value)) return;
                _conflictHeader = value;

                RaisePropertyChanged(() => ConflictHeader);
            }
        }

        public SortHeaderModel ColorHeader
        {
            get => _colorHeader;
            private set
            {
                if (Equals(_colorHeader, value)) return;
                _colorHeader = value;

                RaisePropertyChanged(() => ColorHeader);
            }
        }

        public SortHeaderModel NameHeader
        {
            get => _nameHeader;
            private set
            {
                if (Equals(_nameHeader, value)) return;
                _nameHeader = value;

                RaisePropertyChanged(() => NameHeader);
            }
        }

        public SortHeaderModel NumberOfUsesHeader
        {
            get => _numberOfUsesHeader;
            private set
            {
                if (Equals(_numberOfUsesHeader, value)) return;
                _numberOfUsesHeader = value;

                RaisePropertyChanged(() => NumberOfUsesHeader);
            }
        }

        public SortHeaderModel DescriptionHeader
        {
            get => _descriptionHeader;
            private set
            {
                if (Equals(_descriptionHeader, value)) return;
                _descriptionHeader = value;

                RaisePropertyChanged(() => DescriptionHeader);
            }
        }

        public SortHeaderModel ProductCountHeader
        {
            get => _productCountHeader;
            private set
            {
                if (Equals(_productCountHeader, value)) return;
                _productCountHeader = value;

                RaisePropertyChanged(() => ProductCountHeader);
            }
        }

        public string Icon { get; } = "Palette";
        public string Name { get; } = "Mineral Colour";
        /// <summary>
        /// Each access builds a new command; the handlers use whatever ProjectId holds at execution
        /// time.
        /// </summary>
        public ICommand AutoAssignColoursCommand => new MvxCommand(AutoAssignColoursHandler);
        public ICommand ExportCsvCommand => new MvxCommand(ExportCsvHandler);
        public ICommand UndoCommand => new MvxCommand(UndoHandler);
        public ICommand RedoCommand => new MvxCommand(RedoHandler);
        public ICommand ResetCommand => new MvxCommand(ResetHandler);
        /// <summary>
        /// Mirrors EditableUsedMineralGroups.CanUndo from the store, copied on every Update.
        /// </summary>
        public bool CanUndo
        {
            get => _canUndo;
            set
            {
                if (_canUndo == value) return;
                _canUndo = value;

                RaisePropertyChanged(() => CanUndo);
            }
        }

        public bool CanRedo
        {
            get => _canRedo;
            set
            {
                if (_canRedo == value) return;
                _canRedo = value;

                RaisePropertyChanged(() => CanRedo);
            }
        }

        /// <summary>
        /// Mirrors PendingEdits.HasPendingEdits; it also raises CanReloadProjectMinerals because
        /// that value depends on it.
        /// </summary>
        public bool CanReset
        {
            get => _canReset;
            set
            {
                if (_canReset == value) return;
                _canReset = value;

                RaisePropertyChanged(() => CanReloadProjectMinerals);
                RaisePropertyChanged(() => CanReset);
            }
        }

        /// <summary>
        /// Set by HandleMineralLockUpdated to true only when the mineral lock object exists and
        /// reports IsMine.
        /// </summary>
        public bool CanEdit
        {
            get => _canEdit;
            set
            {
                if (_canEdit == value) return;
                _canEdit = value;

                RaisePropertyChanged(() => CanEdit);
            }
        }

        /// <summary>
        /// Reload is offered only while the group loader has no info and there are no pending local
        /// edits; for example, after one unsaved colour change CanReset is true and this is false.
        /// </summary>
        public bool CanReloadProjectMinerals => !UsedMineralGroupsLoader.HasInfo && !CanReset;
        public IEnumerable<EditableUsedMineralGroupModel> CompareColors
        {
            get => _compareColors;
            private set
            {
                if (Equals(_compareColors, value)) return;
                _compareColors = value;
                RaisePropertyChanged(() => CompareColors);
            }
        }

        public IHaveColour RecommendedBaseColor
        {
            get => _recommendedBaseColor;
            private set
            {
                if (Equals(_recommendedBaseColor, value)) return;
                _recommendedBaseColor = value;
                RaisePropertyChanged(() => RecommendedBaseColor);
            }
        }

        /// <summary>
        /// The loaders are created here but not started; Initialize starts them once a project id
        /// is known. Each sort header gets its own ordering handler.
        /// </summary>
        public ProjectSpectralClassificationMineralColorViewModel(
            IMvxViewModelLoader viewModelLoader,
            IStore<AppState> store)
            : base(store)
        {
            _viewModelLoader = viewModelLoader;
            _store = store;

            // The loader's delegate takes the force flag that Start passes along, so Start(true)
            // in the reload handlers requests a forced fetch.
            UsedMineralGroupsLoader = new LoaderViewModel<bool>(LoadProjectUsedMineralGroups) { LoadingMessage = "Loading Minerals..." };
            // Has no load delegate; its IsLoading simply follows EditableUsedMineralGroups.IsBusy
            // in UpdateLoadingIndicators.
            MineralGroupsEditorLoader = new LoaderViewModel { LoadingMessage = "Updating Minerals..." };
            ProductLoader = new LoaderViewModel<bool>(LoadSpectralClassificationProducts) { LoadingMessage = "Loading Products..." };
            LockedHeader = new SortHeaderModel(HandleOrderByLocked);
            ConflictHeader = new SortHeaderModel(HandleOrderByConflict);
            ColorHeader = new SortHeaderModel(HandleOrderByColor);
            NameHeader = new SortHeaderModel(HandleOrderByName);
            NumberOfUsesHeader = new SortHeaderModel(HandleOrderByNumberOfUses);
            DescriptionHeader = new SortHeaderModel(HandleOrderByDescription);
            ProductCountHeader = new SortHeaderModel(HandleOrderByProductCount);
        }

        /// <summary>
        /// Changing the selection recomputes both CompareColors and RecommendedBaseColor; a null
        /// selection leaves every mineral in CompareColors and clears the recommendation.
        /// </summary>
        public EditableUsedMineralGroupModel SelectedMineral
        {
            get => _selectedMineral;
            set
            {
                if (Equals(_selectedMineral, value)) return;
                _selectedMineral = value;
                RaisePropertyChanged(() => SelectedMineral);

                SetCompareColors(_selectedMineral);
                SetRecommendedBaseColor(_selectedMineral);
            }
        }

        /// <summary>
        /// A title with no hyphen splits into one part and yields no recommendation. Each part is
        /// looked up first among the listed minerals' colours, then in the store's full mineral
        /// list, and parts that are not found are skipped. For example, "A-B" with only A found
        /// yields A's colour unblended, because the loop below has nothing to blend.
        /// </summary>
        private void SetRecommendedBaseColor(EditableUsedMineralGroupModel selectedMineral)
        {
            if (selectedMineral == null)
            {
                RecommendedBaseColor = null;
                return;
            }

            var baseColors = selectedMineral.Title.Split('-');
            if (baseColors.Length < 2)
            {
                RecommendedBaseColor = null;
                return;
            }

            var baseHaveColours = new List<IHaveColour>();
            foreach (var baseColour in baseColors)
            {
                IHaveColour baseHaveColour = null;
                // The ?. yields null when no listed mineral has this exact title (a case-sensitive
                // string ==), which lets the fallback lookup run.
                baseHaveColour = AllMinerals.FirstOrDefault(x => x.Title == baseColour)?.Colour; // From Assigned Minerals
                // The store's mineral entries are themselves IHaveColour, so a match is used
                // directly as the colour source.
                if(baseHaveColour == null) baseHaveColour = _store.State.MineralState.Minerals.FirstOrDefault(x => x.Title == baseColour); // From Unassigned Minerals
                if(baseHaveColour != null) baseHaveColours.Add(baseHaveColour);
            }

            if (baseHaveColours.Count == 0)
            {
                RecommendedBaseColor = null;
                return;
            }

            var recommendedBaseColor = baseHaveColours[0];
            // The weight is 1/n for every step, where n is the number of colours found. With A, B
            // and C found, A is blended with B at 1/3, then that result with C at 1/3; with two
            // found there is a single blend at 0.5.
            for (var i = 1; i < baseHaveColours.Count; i++)
            {
                recommendedBaseColor = recommendedBaseColor.OverlayBlend(baseHaveColours[i], 1.0 / baseHaveColours.Count);
            }

            RecommendedBaseColor = recommendedBaseColor;
        }

        /// <summary>
        /// Bound by the view; the reload handlers close it.
        /// </summary>
        bool _isMenuPopupOpen;
        public bool IsMenuPopupOpen
        {
            get => _isMenuPopupOpen;
            set
            {
                if (_isMenuPopupOpen == value) return;

                _isMenuPopupOpen = value;

                RaisePropertyChanged(() => IsMenuPopupOpen);
                RaisePropertyChanged(() => IsMenuPopupOpen);
            }
        }

        /// <summary>
        /// Loads the export dialog view model through the MvvmCross loader, passing projectId as a
        /// bundle parameter. The as cast yields null if the loaded type differs, and that value
        /// goes to ShowDialog unchanged.
        /// </summary>
        private void ExportCsvHandler()
        {
            var exportCsvDialogViewModel = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ExportClassificationAsCsvDialogViewModel>(new MvxBundle(new Dictionary<string, string>
            {
                { "projectId", ProjectId }
            }), null), null) as ExportClassificationAsCsvDialogViewModel;

            ShowDialog(exportCsvDialogViewModel);
        }

        /// <summary>
        /// Same pattern as the export dialog: the view model is loaded with the current projectId
        /// and handed to ShowDialog.
        /// </summary>
        private void AutoAssignColoursHandler()
        {
            var autoAssignColoursViewModel =_viewModelLoader.LoadViewModel(new MvxViewModelRequest<AutoAssignColoursViewModel>(new MvxBundle(new Dictionary<string, string>
            {
                { "projectId", ProjectId }
            }), null), null) as AutoAssignColoursViewModel;

            ShowDialog(autoAssignColoursViewModel);
        }

        /// <summary>
        /// Undo and redo are only requested here; the new CanUndo and CanRedo values arrive from
        /// the store through Update.
        /// </summary>
        private void UndoHandler()
        {
            Dispatch(new UndoUsedMineralGroupsChangeMessage(ProjectId));
        }

        private void RedoHandler()
        {
            Dispatch(new RedoUsedMineralGroupsChangeMessage(ProjectId));
        }

        /// <summary>
        /// Discards local edits for the project; once the store reports no pending edits, Update
        /// turns CanReset off, which re-enables reload.
        /// </summary>
        private void ResetHandler()
        {
            Dispatch(ActionCreator.DiscardLocalProjectSpectralClassification(ProjectId));
        }

        /// <summary>
        /// Skips the selected mineral by == and keeps the rest in AllMinerals order; with a null
        /// selection every mineral is kept.
        /// </summary>
        private void SetCompareColors(EditableUsedMineralGroupModel selectedMineral)
        {
            var compareColors = new List<EditableUsedMineralGroupModel>();
            foreach (var mineral in AllMinerals)
            {
                if(mineral == selectedMineral) continue;
                compareColors.Add(mineral);
            }
            CompareColors = compareColors;
        }

        /// <summary>
        /// Called after a mineral has been edited. It dispatches two actions for ProjectId in a
        /// fixed order: first refresh pending edits, which drives CanReset, then apply colour
        /// conflicts.
        /// </summary>
        public void ModelUpdated(EditableUsedMineralGroupModel selectedMineral)
        {
            Dispatch(ActionCreator.GetProjectSpectralClassificationPendingEdits(ProjectId));
            Dispatch(ActionCreator.ApplyColourConflicts(ProjectId));
        }

        /// <summary>
        /// Loader delegate that forwards the force flag into the fetch action; the busy flag and
        /// any error come back through UpdateLoadingIndicators.
        /// </summary>
        private void LoadProjectUsedMineralGroups(bool force)
        {
            Dispatch(ActionCreator.FetchProjectMineralGroups(ProjectId, force));
        }

        /// <summary>
        /// Loader delegate for product status, with the same force passthrough as the mineral-group
        /// fetch.
        /// </summary>
        private void LoadSpectralClassificationProducts(bool force)
        {
            Dispatch(ActionCreator.FetchProjectSpectralClassificationProductStatus(ProjectId, force));
        }

        /// <summary>
        /// Every sort handler clears the other six headers so that only one column shows a sort
        /// direction, then dispatches the ordering. The reordered list returns through Update and
        /// PopulateMinerals.
        /// </summary>
        private void HandleOrderByLocked(bool ascending)
        {
            ConflictHeader.Clear();
            ColorHeader.Clear();
            NameHeader.Clear();
            NumberOfUsesHeader.Clear();
            DescriptionHeader.Clear();
            ProductCountHeader.Clear();

            Dispatch(ActionCreator.OrderByLockedMineral(ProjectId, ascending));
        }

        private void HandleOrderByConflict(bool ascending)
        {
            LockedHeader.Clear();
            ColorHeader.Clear();
            NameHeader.Clear();
            NumberOfUsesHeader.Clear();
            DescriptionHeader.Clear();
            ProductCountHeader.Clear();

            Dispatch(ActionCreator.OrderByConflictMineral(ProjectId, ascending));
        }

        private void HandleOrderByColor(bool ascending)
        {
            LockedHeader.Clear();
            ConflictHeader.Clear();
            NameHeader.Clear();
            NumberOfUsesHeader.Clear();
            DescriptionHeader.Clear();
            ProductCountHeader.Clear();

            Dispatch(ActionCreator.OrderByMineralColor(ProjectId, ascending));
        }

        private void HandleOrderByName(bool ascending)
        {
            LockedHeader.Clear();
            ConflictHeader.Clear();
            ColorHeader.Clear();
            NumberOfUsesHeader.Clear();
            DescriptionHeader.Clear();
            ProductCountHeader.Clear();

            // Sorts by Title alphabetically; the description handler uses the same action with
            // Description.
            Dispatch(ActionCreator.OrderByAlphabetically(ProjectId, ascending, x => x.Title));
        }

        private void HandleOrderByNumberOfUses(bool ascending)
        {
            LockedHeader.Clear();
            ConflictHeader.Clear();
            ColorHeader.Clear();
            NameHeader.Clear();
            DescriptionHeader.Clear();
            ProductCountHeader.Clear();

            // A mineral whose UsedByModels is null counts as zero uses, so it sorts with unused
            // minerals instead of failing.
            Dispatch(ActionCreator.OrderByNumerically(ProjectId, ascending, x => x.UsedByModels?.Count ?? 0));
        }

        private void HandleOrderByProductCount(bool ascending)
        {
            LockedHeader.Clear();
            ConflictHeader.Clear();
            ColorHeader.Clear();
            NameHeader.Clear();
            NumberOfUsesHeader.Clear();
            DescriptionHeader.Clear();

            Dispatch(ActionCreator.OrderByNumerically(ProjectId, ascending, x => x.ProductTotalCount));
        }

        private void HandleOrderByDescription(bool ascending)
        {
            LockedHeader.Clear();
            ConflictHeader.Clear();
            ColorHeader.Clear();
            NameHeader.Clear();
            NumberOfUsesHeader.Clear();
            ProductCountHeader.Clear();

            Dispatch(ActionCreator.OrderByAlphabetically(ProjectId, ascending, x => x.Description));
        }

        /// <summary>
        /// Guards Initialize, which Update calls on every store change, so the loaders start only
        /// once.
        /// </summary>
        private bool _initialized;
        
        /// <summary>
        /// Takes the project id from the navigation state; when it is null, no loader starts and
        /// ProjectState stays null.
        /// </summary>
        public void Initialize(AppState state)
        {
            if (_initialized) return;
            _initialized = true;

            ProjectId = state.NavigationState.ProjectId;
            if (ProjectId != null)
            {
                ProjectState = AppStateSelectors.GetProject(state, ProjectId);
                UsedMineralGroupsLoader.Start();
                ProductLoader.Start();
            }
        }

        /// <summary>
        /// The steps run in order: initialize, sync loader and edit flags, refresh aliases, then
        /// rebuild minerals and the lock state. Aliases come before PopulateMinerals so that the
        /// classification group display models it builds use the current aliases.
        /// </summary>
        protected override void Update(AppState appState)
        {
            Initialize(appState);

            var projectState = AppStateSelectors.GetProject(appState, ProjectId);
            var spectralClassificationState = projectState.SpectralClassification;

            UpdateLoadingIndicators(spectralClassificationState);
            CanRedo = spectralClassificationState.EditableUsedMineralGroups.CanRedo;
            CanUndo = spectralClassificationState.EditableUsedMineralGroups.CanUndo;
            // Keeps the previous CanReset value so that a flip can be detected after the
            // assignment.
            var current = CanReset;
            CanReset = spectralClassificationState.PendingEdits.Object.HasPendingEdits;
            if (current != CanReset) RaisePropertyChanged(() => CanReloadProjectMinerals);

            UpdateFileTypeAliases(projectState);

            // DidChange compares the timestamp with the value last seen under this key, so updates
            // that leave the editable groups untouched do not rebuild the lists or reset the
            // filter chain.
            if (DidChange(spectralClassificationState.EditableUsedMineralGroups.LastUpdated, $"{nameof(projectState)}.UsedMineralGroups.LastUpdated")) PopulateMinerals(spectralClassificationState);

            if (DidChange(spectralClassificationState.MineralLock.LastUpdated, nameof(spectralClassificationState.MineralLock))) HandleMineralLockUpdated(spectralClassificationState);
        }

        /// <summary>
        /// Only the two fetch loaders receive an error message; the editor loader tracks the busy
        /// state alone.
        /// </summary>
        private void UpdateLoadingIndicators(ProjectSpectralClassificationState state)
        {
            UsedMineralGroupsLoader.IsLoading = state.ProjectMineralGroups.IsBusy;
            UsedMineralGroupsLoader.ErrorMessage = state.ProjectMineralGroups.Exception?.Message;

            ProductLoader.IsLoading = state.ProductStatus.IsBusy;
            ProductLoader.ErrorMessage = state.ProductStatus.Exception?.Message;

            MineralGroupsEditorLoader.IsLoading = state.EditableUsedMineralGroups.IsBusy;

            RaisePropertyChanged(() => IsLoading);
        }

        /// <summary>
        /// A missing lock object makes CanEdit false.
        /// </summary>
        private void HandleMineralLockUpdated(ProjectSpectralClassificationState state)
        {
            CanEdit = state.MineralLock.Object?.IsMine ?? false;
            RaisePropertyChanged(() => CanEdit);
        }

        /// <summary>
        /// Rebuilds AllMinerals in store order and gathers the identifiers of every mineral. For
        /// example, two minerals both used by sensor S with group G contribute one identifier. The
        /// sorted result then passes through UpdateSensorFilter, which cascades down to the group
        /// list and the filter.
        /// </summary>
        private void PopulateMinerals(ProjectSpectralClassificationState state)
        {
            AllMinerals.Clear();
            var allClassificationIdentifiers = new List<ClassificationIdentifier>();
            foreach (var mineral in state.EditableUsedMineralGroups.Object)
            {
                AllMinerals.Add(mineral);
                allClassificationIdentifiers.AddRange(mineral.UsedBy);
                // Deduplicates after each mineral, keeping one identifier per
                // GetClassificationSensorHashCode value, so the list never grows past the number
                // of distinct sensor and group pairs seen so far.
                allClassificationIdentifiers = allClassificationIdentifiers.DistinctBy(x => x.GetClassificationSensorHashCode()).ToList();
            }

            RaisePropertyChanged(() => HasMinerals);
            RaisePropertyChanged(() => Minerals);

            // Assigns through the private property so that the change is notified before the
            // sensor list is derived from it.
            classificationIdentifiers = allClassificationIdentifiers.OrderBy(x => x.SensorId).ToList();
            UpdateSensorFilter();
        }

        #region Re-Load Project Mineral Groups

        /// <summary>
        /// The menu reload forces both the product fetch and the group fetch, while the confirm
        /// path below forces only products.
        /// </summary>
        public ICommand ReloadProjectMineralsCommand => new MvxCommand(ReloadProjectMineralsHandler);

        public ICommand ConfirmReloadCommand => new MvxCommand(ConfirmReloadHandler);

        public ICommand CancelReloadCommand => new MvxCommand(CancelReloadHandler);

        private bool _isReloadPopupOpen;

        public bool IsReloadPopupOpen
        {
            get => _isReloadPopupOpen;
            set
            {
                if (_isReloadPopupOpen == value) return;

                _isReloadPopupOpen = value;

                RaisePropertyChanged(() => IsReloadPopupOpen);
                RaisePropertyChanged(() => IsReloadPopupOpen);
            }
        }

        /// <summary>
        /// Closes the menu first, then starts the products before the mineral groups, each with
        /// force set.
        /// </summary>
        private void ReloadProjectMineralsHandler()
        {
            IsMenuPopupOpen = false;

            ProductLoader.Start(true);
            UsedMineralGroupsLoader.Start(true);
        }

        /// <summary>
        /// Confirming closes both popups and restarts only the ProductLoader, with force set.
        /// </summary>
        private void ConfirmReloadHandler()
        {
            IsReloadPopupOpen = false;
            IsMenuPopupOpen = false;

            ProductLoader.Start(true);
        }

        private void CancelReloadHandler()
        {
            IsReloadPopupOpen = false;
            IsMenuPopupOpen = false;
        }

        #endregion

        #region FilterCriteria

        public ICommand ClearFiltersCommand => new MvxCommand(ClearFiltersCommandHandler);

        /// <summary>
        /// Clearing only the group is enough, because UpdateFilterCriteria needs both selections;
        /// FilterCriteria becomes null and Minerals falls back to AllMinerals while the sensor
        /// stays selected.
        /// </summary>
        private void ClearFiltersCommandHandler()
        {
            SelectedClassificationGroup = null;
        }

        /// <summary>
        /// Compares by the wrapped group and sensor values, not by the display objects, so criteria
        /// built from different display models with the same values are equal. The FilterCriteria
        /// setter and UpdateFilterCriteria rely on this to skip work when nothing really changed.
        /// </summary>
        public class ProjectMineralFilterCriteria

        {
            public ClassificationGroupDisplayModel ClassificationGroup { get; set; }
            public SensorDisplayModel Sensor { get; set; }

            public override bool Equals(object obj)
            {
                if (!(obj is ProjectMineralFilterCriteria other)) return false;

                // Equal only when both groups are null, or both are non-null with equal wrapped
                // groups; one null side makes the criteria unequal.
                var classificationGroupsAreNotNullAndAreEqual = ClassificationGroup != null && other.ClassificationGroup != null && ClassificationGroup.ClassificationGroup.Equals(other.ClassificationGroup.ClassificationGroup);
                var classificationGroupsAreBothNullAndAreSameRef = ClassificationGroup == null && other.ClassificationGroup == null;
                var classificationGroupsAreEqual = classificationGroupsAreNotNullAndAreEqual || classificationGroupsAreBothNullAndAreSameRef;

                // If we didn't even have equal classification groupings, return false.
                if (!classificationGroupsAreEqual) return false;
                
                var sensorsAreNotNullAndAreEqual = Sensor != null && other.Sensor != null && Sensor.Sensor.Equals(other.Sensor.Sensor);
                var sensorsAreBothNullAndAreSameRef = Sensor == null && other.Sensor == null;
                var sensorsAreEqual = sensorsAreNotNullAndAreEqual || sensorsAreBothNullAndAreSameRef;

                return sensorsAreEqual;
            }

            public override int GetHashCode()
            {
                // XORs the wrapped values' hashes and uses 0 for a null side, which keeps the hash
                // consistent with Equals.
                return (ClassificationGroup?.ClassificationGroup.GetHashCode() ?? 0) ^ (Sensor?.Sensor.GetHashCode() ?? 0);
            }
        }

        #endregion

        #region File Type Aliases

        /// <summary>
        /// Aliases are refreshed only when the project's LastUpdated changes.
        /// </summary>
        private void UpdateFileTypeAliases(ProjectState projectState)
        {
            if (DidChange(projectState.LastUpdated, nameof(projectState))) _fileTypeAliases = projectState.FileTypeAliases;
        }

        #endregion

        #region Filtering

        /// <summary>
        /// Builds the sorted distinct sensor ids. When they match the current Sensors by value,
        /// only the filter is reapplied to the rebuilt AllMinerals. Otherwise the list is replaced,
        /// the previous sensor is kept if still present, and the first one is chosen if not.
        /// </summary>
        private void UpdateSensorFilter()
        {
            var tempSensorsList = new ObservableCollection<SensorDisplayModel>();
            foreach (var sensor in _classificationIdentifiers.Select(x => x.SensorId).Distinct().Select(x => x).OrderBy(x => x)) tempSensorsList.Add(new SensorDisplayModel(sensor));

            if (Sensors.AreEqual(tempSensorsList, x => x.Sensor))
            {
                ApplyFilter();
                return;
            }

            var previousSelectedSensor = SelectedSensor;

            Sensors.Clear();
            foreach (var sensor in tempSensorsList) Sensors.Add(sensor);

            // For example, with S2 selected before and the new list [S1, S3], S1 becomes selected;
            // with an empty list the selection becomes null. The assignment triggers
            // UpdateClassificationGroupsFilter.
            SelectedSensor = Sensors.FirstOrDefault(x => x.Sensor == (previousSelectedSensor?.Sensor)) ?? Sensors.FirstOrDefault();

            RaisePropertyChanged(() => Sensors);
            RaisePropertyChanged(() => SelectedSensor);
        }

        /// <summary>
        /// A new sensor rebuilds the classification group list, which in turn may change
        /// SelectedClassificationGroup and FilterCriteria.
        /// </summary>
        public SensorDisplayModel SelectedSensor
        {
            get => _selectedSensor;
            set
            {
                if (Equals(_selectedSensor, value)) return;
                _selectedSensor = value;

                RaisePropertyChanged(() => SelectedSensor);
                RaisePropertyChanged(() => SelectedSensor);

                UpdateClassificationGroupsFilter();

                RaisePropertyChanged(() => IsFilterApplied);
            }
        }

        /// <summary>
        /// Lists the groups used with the selected sensor, distinct and ordered by DISPLAYRANK, and
        /// converts them with the current file type aliases. A null sensor gives an empty list.
        /// Unlike the sensor list, there is no fallback to the first entry.
        /// </summary>
        private void UpdateClassificationGroupsFilter()
        {
            var tempClassificationGroupsList = new ObservableCollection<ClassificationGroupDisplayModel>();
            if (SelectedSensor != null)
                foreach (var classificationGroup in _classificationIdentifiers.Where(x => x.SensorId == (SelectedSensor.Sensor)).Select(x => x.ClassificationGroup).Distinct().OrderBy(x => x.DISPLAYRANK))
                    tempClassificationGroupsList.Add(classificationGroup.ToDisplayModel(_fileTypeAliases));

            // An unchanged group list only needs FilteredMinerals refreshed against the rebuilt
            // AllMinerals.
            if (ClassificationGroups.AreEqual(tempClassificationGroupsList, x => x.ClassificationGroup))
            {
                ApplyFilter();
                return;
            }

            var previousSelectedClassificationGroup = SelectedClassificationGroup;

            ClassificationGroups.Clear();
            foreach (var x in tempClassificationGroupsList) ClassificationGroups.Add(x);

            // The previous group is kept only if it is still offered; otherwise the selection
            // becomes null, which clears FilterCriteria through the setter.
            SelectedClassificationGroup = ClassificationGroups.FirstOrDefault(x => x.ClassificationGroup.Equals(previousSelectedClassificationGroup?.ClassificationGroup));

            RaisePropertyChanged(() => ClassificationGroups);
            RaisePropertyChanged(() => SelectedClassificationGroup);
        }

        /// <summary>
        /// Every change recomputes FilterCriteria through UpdateFilterCriteria.
        /// </summary>
        public ClassificationGroupDisplayModel SelectedClassificationGroup
        {
            get => _selectedClassificationGroup;
            set
            {
                if (Equals(_selectedClassificationGroup, value)) return;
                _selectedClassificationGroup = value;
                
                RaisePropertyChanged(() => SelectedClassificationGroup);
                RaisePropertyChanged(() => IsFilterApplied);

                UpdateFilterCriteria();
            }
        }

        public bool IsFilterApplied => FilterCriteria != null;

        private ProjectMineralFilterCriteria _filterCriteria;

        /// <summary>
        /// Because Equals is value-based, a new criteria object with the same sensor and group is
        /// not stored and raises nothing. On a real change, every mineral in AllMinerals receives
        /// the criteria together with ProjectState.
        /// </summary>
        public ProjectMineralFilterCriteria FilterCriteria
        {
            get => _filterCriteria;
            set
            {
                if (Equals(_filterCriteria, value)) return;
                _filterCriteria = value;
                
                RaisePropertyChanged(() => Minerals);
                RaisePropertyChanged(() => HasMinerals);
                RaisePropertyChanged(() => IsFilterApplied);
                RaisePropertyChanged(() => FilterCriteria);

                foreach (var mineral in AllMinerals)
                {
                    mineral.SetFilterCriteria(_filterCriteria, ProjectState);
                }
            }
        }

        /// <summary>
        /// HandleFilterCriteriaChanged runs only when the criteria change value, including a change
        /// to or from null. When the setter rejected an equal object, FilterCriteria is still the
        /// previous instance and the comparison skips the refilter.
        /// </summary>
        private void UpdateFilterCriteria()
        {
            var previousFilterCriteria = FilterCriteria;

            FilterCriteria = SelectedSensor != null && SelectedClassificationGroup != null
                ? new ProjectMineralFilterCriteria
                {
                    Sensor = SelectedSensor,
                    ClassificationGroup = SelectedClassificationGroup
                }
                : null;

            if (FilterCriteria != null)
            {
                if (previousFilterCriteria == null || !FilterCriteria.Equals(previousFilterCriteria)) HandleFilterCriteriaChanged();
            }
            else if (previousFilterCriteria != null)
            {
                HandleFilterCriteriaChanged();
            }
        }

        /// <summary>
        /// Keeps a mineral when any of its UsedBy identifiers matches both the sensor id and the
        /// group. With null criteria FilteredMinerals is left empty, which is harmless because
        /// Minerals then shows AllMinerals.
        /// </summary>
        private void ApplyFilter()
        {
            FilteredMinerals.Clear();
            if (FilterCriteria != null)
                foreach (var mineral in AllMinerals)
                    if (mineral.UsedBy.Any(x => x.SensorId == (FilterCriteria.Sensor.Sensor) && x.ClassificationGroup.Equals(FilterCriteria.ClassificationGroup.ClassificationGroup)))
                        FilteredMinerals.Add(mineral);

            RaisePropertyChanged(() => Minerals);
        }

        private void HandleFilterCriteriaChanged()
        {
            ApplyFilter();

            RaisePropertyChanged(() => IsFilterApplied);
            RaisePropertyChanged(() => HasMinerals);
        }

        private bool _isFilterPopupOpen;
        /// <summary>
        /// A notifying wrapper over _classificationIdentifiers; PopulateMinerals assigns through
        /// it.
        /// </summary>
        private List<ClassificationIdentifier> classificationIdentifiers
        {
            get => _classificationIdentifiers;
            set
            {
                if (Equals(_classificationIdentifiers, value)) return;
                _classificationIdentifiers = value;
                RaisePropertyChanged(() => classificationIdentifiers);
            }
        }

        private SensorDisplayModel _selectedSensor;

        /// <summary>
        /// Backing field for SelectedClassificationGroup; writing it directly skips
        /// UpdateFilterCriteria and its notifications.
        /// </summary>
        public ClassificationGroupDisplayModel _selectedClassificationGroup;

        /// <summary>
        /// Bound by the view to show the filter popup; nothing else in this class reads it.
        /// </summary>
        public bool IsFilterPopupOpen
        {
            get => _isFilterPopupOpen;
            set
            {
                if (_isFilterPopupOpen == value) return;

                _isFilterPopupOpen = value;

                RaisePropertyChanged(() => IsFilterPopupOpen);
                RaisePropertyChanged(() => IsFilterPopupOpen);
            }
        }

        #endregion
    }
}
