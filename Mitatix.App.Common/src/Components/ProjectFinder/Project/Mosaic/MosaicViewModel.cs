/*
 * Shows a borehole's boxes as a scrolling mosaic of tray images, with optional full-borehole
 * mosaic images and a container of workspace reports alongside. Update(AppState) runs on each
 * store change and works in a fixed order: it may hand off to an editing screen or route to a
 * single tray, it closes the view when no borehole is selected, and it resets everything when the
 * borehole changes. It then refreshes feature flags, download status, loader messages, box display
 * models, mosaics, permissions and workspace reports. Box display models are built on a background
 * task and applied on the main thread, and each newer rebuild cancels the older one. Hover and
 * selected-depth messages arrive through messenger subscriptions that are made in OnResume and
 * dropped in OnPause, and they drive the current depth text, box hovering and the depth indicator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.Masking.MaskingLayers;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Factories;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Workspace;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Components.Telemetry.Messages;
using Mitatix.App.Common.MvxMessages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Caching;
using Mitatix.App.Common.Services.Image;
using Mitatix.App.Common.ViewModels;
using Mitatix.App.Common.ViewModels.Actions;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic
{
    /// <summary>
    /// Acts as the navigation bar's delegate, which UpdatePermissions installs, so the bar asks
    /// this view before it closes the borehole, a box or the project.
    /// </summary>
    public class MosaicViewModel : MvxComponent<AppState>, INavigationBarDelegate
    {
        private readonly IReportViewModelFactory _reportViewModelFactory;
        private readonly IImagePathProvider _pathProvider;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IMvxMessenger _messenger;
        private readonly ISegmentReadModel _segmentReadModel;
        /// <summary>
        /// A non-null token means the matching subscription is live; each message handler returns
        /// early while its token is null.
        /// </summary>
        private MvxSubscriptionToken _boxDepthChangedToken;
        private MvxSubscriptionToken _hoverChangedToken;
        private MvxSubscriptionToken _selectedDepthToken;
        /// <summary>
        /// The box under the last reported hover depth, kept so it can receive HoverOut when the
        /// hover moves to another box.
        /// </summary>
        private BoxDisplayModel _hoverBox;
        /// <summary>
        /// Copied from the borehole state on every UpdateFeatureStates call.
        /// </summary>
        private double? _boxStart;
        private double? _boxEnd;
        /// <summary>
        /// UpdateVisibleDepth sets both ends to the same depth, so the midpoint that OnResume
        /// computes is that depth.
        /// </summary>
        private double _visibleDepthStart;
        private double _visibleDepthEnd;
        /// <summary>
        /// Box count at the last rebuild. A different count triggers a rebuild when sensors exist,
        /// and HandleBoreholeChange resets it to 0 so the next borehole is always rebuilt.
        /// </summary>
        private int _previousBoxCount;
        /// <summary>
        /// Height-to-width ratio of the box images. It also decides whether the full-borehole
        /// mosaic is shown without an override (it must be above 10).
        /// </summary>
        private double _heightRatio;
        private bool _isManageingWorkspaces;
        private BoxDisplayModel _selectedItem;
        /// <summary>
        /// Counts the boxes whose IsVisible has been set on add; once it passes 700, further boxes
        /// are added without being made visible.
        /// </summary>
        private int _boxesMadeVisible;
        /// <summary>
        /// Set once this view has routed to a tray for the navigation BoxId, and cleared in
        /// OnResume. While it is set, HandleBoxNavigation does not route again and SelectedItem
        /// does not dispatch SelectBox.
        /// </summary>
        private bool _didRoute;
        /// <summary>
        /// Belongs to the most recent box rebuild; cancelling it stops both the background pass and
        /// the main-thread application of that rebuild.
        /// </summary>
        private CancellationTokenSource _uiUpdateCancellationTokenSource;
        private double _width;
        /// <summary>
        /// Quality tier last pushed to every box, so boxes are only touched when the tier changes.
        /// </summary>
        private DisplayQuality _displayQuality;
        /// <summary>
        /// The workspace instance last loaded into the items container. It is compared by
        /// reference, so a new instance from the store triggers a reload even when its content is
        /// equal.
        /// </summary>
        private WorkspaceDTO _previousSelectedWorkspace;
        /// <summary>
        /// True from LoadBoreholeDetails until the load action's completion callback runs; while
        /// true, workspace reports are not rebuilt.
        /// </summary>
        private bool _didStartLoad;

        #region NavigationBarContainer

        public class BoxNavigation
        {
            public string ProjectName { get; set; }
            public string BoreholeName { get; set; }
            public string BoreholeId { get; set; }
        }

        public string ProjectName { get; internal set; }
        public string BoreholeName { get; internal set; }
        /// <summary>
        /// Set only in HandleBoreholeChange from the navigation state, and used by every command
        /// and dispatched action.
        /// </summary>
        private string BoreholeId { get; set; }
        private string ProjectId { get; set; }
        /// <summary>
        /// Set when full-borehole mosaics are enabled but held back because the height ratio is 10
        /// or less and the user has not forced them.
        /// </summary>
        public bool MosaicRequiresOverride { get; set; } = false;
        public bool ForceDisplayMosaic { get; set; } = false;
        /// <summary>
        /// False while an override is pending, so the view hides the mosaic column until
        /// ForceDisplayBoreholeMosaicCommand runs.
        /// </summary>
        public bool ShowFullBorehole => !MosaicRequiresOverride && MosaicImagesEnabled;

        public NavigationBarViewModel NavigationBarContainer { get; private set; }
        public WorkspaceMenuViewModel WorkspaceMenu { get; private set; }
        /// <summary>
        /// Children get this component as their dispatcher, so their actions reach the same store.
        /// </summary>
        public IDispatcher MessageDispatcher => this;
        public double CurrentZoomStartDepth { get; private set; } = 0;
        public double CurrentZoomEndDepth { get; private set; } = 1;

        /// <summary>
        /// Each command getter builds a new MvxCommand on every access, and the lambdas read
        /// ProjectId and BoreholeId when they run.
        /// </summary>
        public ICommand DownloadBorehole => new MvxCommand(() => { Dispatch(ActionsCreator.DownloadBorehole(ProjectId, BoreholeId, this)); });

        public ICommand EditBoreholeCommand => new MvxCommand(() => { ShowEditView(); });

        /// <summary>
        /// Toggles annotation. Turning it on leaves workspace management and dispatches the
        /// two-argument ShowSpectralClassificationMessage, the same form that turns classification
        /// off in StartSpectralClassificationCommand, so the two modes do not run together.
        /// </summary>
        public ICommand StartAnnotatingCommand => new MvxCommand(() =>
        {
            if (IsAnnotating)
            {
                Dispatch(new AnnotationFeatureStatusChange(false));
            }
            else
            {
                IsManagingWorkspaces = false;
                Dispatch(new ShowSpectralClassificationMessage(ProjectId, BoreholeId));
                Dispatch(new AnnotationFeatureStatusChange(true));
            }
        });

        /// <summary>
        /// Entering workspace management dispatches the same classification-off message and turns
        /// annotation off; leaving it dispatches nothing.
        /// </summary>
        public ICommand ToggleManagingWorkspacesCommand => new MvxCommand(() =>
        {
            IsManagingWorkspaces = !IsManagingWorkspaces;
            if (IsManagingWorkspaces)
            {
                Dispatch(new ShowSpectralClassificationMessage(ProjectId, BoreholeId));
                Dispatch(new AnnotationFeatureStatusChange(false));
            }
        });
        
        /// <summary>
        /// When classification is on, the two-argument message turns it off. When it is off, the
        /// flagged message turns it on, and workspace management and annotation are switched off.
        /// </summary>
        public ICommand StartSpectralClassificationCommand => new MvxCommand(() => { 
            if (IsSpectralClassifying)
            {
                Dispatch(new ShowSpectralClassificationMessage(ProjectId, BoreholeId));
            }
            else
            {
                IsManagingWorkspaces = false;
                Dispatch(new ShowSpectralClassificationMessage(ProjectId, BoreholeId, true));
                Dispatch(new AnnotationFeatureStatusChange(false));
            }
        });

        public ICommand CancelBoreholeDownload => new MvxCommand(() => { Dispatch(ActionsCreator.CancelBoreholeDownload(BoreholeId)); });

        /// <summary>
        /// These editing commands only dispatch a selection. The resulting
        /// NavigationState.CurrentlyEditing value then makes HandleEditingStates open the editor on
        /// the next Update.
        /// </summary>
        public ICommand DepthEditingStarted => new MvxCommand(() => { Dispatch(Components.ActionsCreator.SelectPointDepthEditing(ProjectId, BoreholeId, BoreholeName)); });

        public ICommand BoxMaskEditingStarted => new MvxCommand(() => { Dispatch(Components.ActionsCreator.SelectBoxMaskEditing(ProjectId, BoreholeId)); });

        public ICommand CoreMaskEditingStarted => new MvxCommand(() => { Dispatch(Components.ActionsCreator.SelectCoreMaskEditing(ProjectId, BoreholeId)); });

        public ICommand SegmentDepthEditingStarted => new MvxCommand(() => { Dispatch(Components.ActionsCreator.SelectSegmentDepthEditing(ProjectId, BoreholeId)); });

        /// <summary>
        /// Presents the borehole editor as a dialog through an MvxDialogHint, and does nothing if
        /// the loader does not return an EditBoreholeViewModel.
        /// </summary>
        private void ShowEditView()
        {
            var detailsView = _viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(EditBoreholeViewModel)), null) as EditBoreholeViewModel;

            if (detailsView == null)
            {
                return;
            }

            var hint = new MvxDialogHint(detailsView);

            ChangePresentation(hint);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Assigning the same box again does nothing. A new non-null box dispatches SelectBox with
        /// its id, unless this view has already routed to a tray, in which case the box is only
        /// stored.
        /// </summary>
        public BoxDisplayModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem == value)
                    return;

                _selectedItem = value;
                if (!_didRoute && value != null)
                {
                    Dispatch(Components.ActionsCreator.SelectBox(value._id));
                }
            }
        }

        public BoreholeItemsContainerViewModel BoreholeItemsContainer { get; private set; }

        public LoaderViewModel Loader { get; }

        public SidePanelViewModel SidePanel { get; private set; }

        public bool HasResults => Boxes.Count > 0;

        public bool CanEditDepthPoint { get; set; }
        public bool DepthPointEditingDone { get; set; }
        public bool CanEditCoreMask { get; set; }
        public bool CanEditBoxMask { get; set; }
        public bool CanEditSegments { get; set; }
        public bool CanAnnotate { get; set; }
        public bool CanSpectralClassify { get; set; }
        public bool CanManageWorkspaces { get; set; }

        /// <summary>
        /// Mirrors the flag into WorkspaceMenu.ShowEditControls, so WorkspaceMenu must already have
        /// been loaded in Start before this is set.
        /// </summary>
        public bool IsManagingWorkspaces
        {
            get { return _isManageingWorkspaces; }
            set
            {
                _isManageingWorkspaces = value;
                WorkspaceMenu.ShowEditControls = _isManageingWorkspaces;
                RaisePropertyChanged(() => IsManagingWorkspaces);
            }
        }

        /// <summary>
        /// These two flags are refreshed from the store in UpdateFeatureStates, and the commands
        /// read them to decide which way to toggle.
        /// </summary>
        public bool IsAnnotating { get; set; }
        public bool IsSpectralClassifying { get; set; }

        /// <summary>
        /// True as soon as any single editing permission is granted.
        /// </summary>
        public bool AreEditItemsAvailable => CanEditDepthPoint || CanEditCoreMask || CanEditBoxMask || CanEditSegments || CanAnnotate || CanSpectralClassify || CanManageWorkspaces;

        public double StartDepth { get; set; }
        public double EndDepth { get; set; }

        public string DownloadStatus { get; set; }
        public bool IsDownloading { get; set; }

        /// <summary>
        /// The null-conditional covers the window after OnClose, when BoreholeItemsContainer has
        /// been set to null.
        /// </summary>
        public bool HasAction => CanDownload || IsDownloading || (BoreholeItemsContainer?.HasItems ?? false);

        public bool CanEdit { get; set; }

        /// <summary>
        /// Changed only on the main thread: it is cleared on a borehole change, and the rebuild's
        /// main-thread action adds and removes boxes.
        /// </summary>
        public ObservableCollection<BoxDisplayModel> Boxes { get; set; } = new ObservableCollection<BoxDisplayModel>();

        /// <summary>
        /// Starts true and is recomputed by UpdateDownloadingState from the borehole status.
        /// </summary>
        public bool CanDownload { get; set; } = true;

        /// <summary>
        /// Number of side-by-side image columns, recomputed on each rebuild; Width divides by it
        /// unless images are overlaid.
        /// </summary>
        public int DisplayGroupsCount { get; set; } = 1;

        #endregion

        #region ctor

        /// <summary>
        /// The loader's retry action calls LoadBoreholeDetails. The items container is created here
        /// but is only added as a child when a borehole is first selected.
        /// </summary>
        public MosaicViewModel(IStore<AppState> store, IMvxViewModelLoader viewModelLoader, ISegmentReadModel segmentReadModel, IMvxMessenger messenger, IReportViewModelFactory reportViewModelFactory, IImagePathProvider pathProvider) : base(store)
        {
            // The loader's retry action is LoadBoreholeDetails, which marks a load as pending
            // until the store's completion callback clears it.
            Loader = new LoaderViewModel(LoadBoreholeDetails)
            {
                LoadingMessage = "Loading Boxes...",
                NoResultsMessage = "This borehole does not contain any boxes."
            };
            _viewModelLoader = viewModelLoader;
            _messenger = messenger;
            BoreholeItemsContainer = new BoreholeItemsContainerViewModel(store, viewModelLoader, messenger);
            _reportViewModelFactory = reportViewModelFactory;
            _pathProvider = pathProvider;
            _segmentReadModel = segmentReadModel;
        }
        #endregion

        #region Commands

        public CheckActionViewModel ToggleDepthPoints { get; private set; }

        /// <summary>
        /// The per-column image width is the view width minus 50, divided by the column count,
        /// minus 8 for padding and border. For example, 1050 with 3 side-by-side groups gives 1000
        /// / 3 − 8 ≈ 325.3, which is Medium quality. When overlaid, the same width gives 992, which
        /// is High.
        /// </summary>
        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;

                var horizontalLayers = OverlayImages ? 1 : DisplayGroupsCount;
                ImageWidth = (_width - 50) / horizontalLayers - (6 + 2); // subtract padding as well as border

                // Every box is re-qualified only when the width crosses a tier boundary, not on
                // every resize.
                var quality = ImageQualityForWidth(ImageWidth);
                if (quality != _displayQuality)
                {
                    _displayQuality = quality;
                    foreach (var box in Boxes)
                    {
                        box.SetQuality(_displayQuality);
                    }
                }

                // Reapplies the stored ratio so DisplayHeight follows the new image width.
                UpdateDisplayHeight(_heightRatio);
            }
        }

        private double ImageWidth { get; set; }

        /// <summary>
        /// Up to 200 is Low, up to 600 is Medium, and anything wider is High; for example, 200 is
        /// Low and 201 is Medium.
        /// </summary>
        private DisplayQuality ImageQualityForWidth(double width)
        {
            if (width <= 200)
                return DisplayQuality.Low;
            if (width <= 600)
                return DisplayQuality.Medium;
            return DisplayQuality.High;
        }

        #endregion

        #region boreholeImage

        private bool _isPopupOpen;

        public bool IsPopupOpen
        {
            get { return _isPopupOpen; }
            set
            {
                if (value == _isPopupOpen)
                    return;

                _isPopupOpen = value;
                RaisePropertyChanged(() => IsPopupOpen);
            }
        }

        /// <summary>
        /// Stores the ratio even when no width is known yet, so a later Width assignment picks it
        /// up. The height is ImageWidth times the ratio; for example, 325.3 × 2 ≈ 650.7. Boxes and
        /// bindings are only updated when that value changes.
        /// </summary>
        private void UpdateDisplayHeight(double heightRatio)
        {
            _heightRatio = heightRatio;
            if (Width <= 0)
            {
                return;
            }
            var height = ImageWidth * _heightRatio;
            if (height != DisplayHeight)
            {
                DisplayHeight = height;
                foreach (var box in Boxes)
                {
                    box.UpdateHeightForWidth(ImageWidth);
                }
                RaisePropertyChanged(() => DisplayHeight);
            }
        }

        public double DisplayHeight { get; private set; }

        /// <summary>
        /// Invoked one second after a rebuild has been applied on the main thread, unless a newer
        /// rebuild has cancelled it.
        /// </summary>
        public Action BoxDataChanged { get; set; }

        private bool _showDepthPoints;

        /// <summary>
        /// Set from ExploreState on every Update and pushed to existing boxes only on change. New
        /// boxes read the backing field when their image view models are created.
        /// </summary>
        private bool ShowDepthPoints
        {
            get { return _showDepthPoints; }
            set
            {
                if (_showDepthPoints == value)
                    return;

                _showDepthPoints = value;

                foreach (var box in Boxes)
                {
                    box.ShowDepthPoints(_showDepthPoints);
                }
            }
        }

        #endregion

        #region ViewModel Life cycle

        /// <summary>
        /// Loads the navigation bar and the workspace menu as children. Later Update paths use
        /// WorkspaceMenu without a null check, so Start has to run first.
        /// </summary>
        public override void Start()
        {
            base.Start();
            Dispatch(TelemetryActionCreator.StartScene("Borehole View"));

            NavigationBarContainer = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<NavigationBarViewModel>(), null) as NavigationBarViewModel;
            WorkspaceMenu = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<WorkspaceMenuViewModel>(), null) as WorkspaceMenuViewModel;

            if (NavigationBarContainer != null)
            {
                AddChild(NavigationBarContainer);
            }

            if (WorkspaceMenu != null)
            {
                AddChild(WorkspaceMenu);
            }
        }

        /// <summary>
        /// Detaches and clears the items container and the navigation bar, then ends the telemetry
        /// scene with the project and borehole names that were shown.
        /// </summary>
        public override void OnClose()
        {
            if (BoreholeItemsContainer != null)
            {
                BoreholeItemsContainer.Reset();
                RemoveChild(BoreholeItemsContainer);
                BoreholeItemsContainer = null;
            }

            if (NavigationBarContainer != null)
            {
                RemoveChild(NavigationBarContainer);
                NavigationBarContainer = null;
            }

            Dispatch(TelemetryActionCreator.StopScene("Borehole View", new Dictionary<string, IComparable>
            {
                { "Project", ProjectName },
                { "Borehole", BoreholeName }
            }));

            base.OnClose();
        }

        /// <summary>
        /// The order is deliberate. The depth-point toggle and flag always apply. An active editor
        /// or a pending box route ends the pass early. A missing borehole closes the view. The
        /// borehole change has to run before the per-borehole updates, because they read the
        /// BoreholeId it sets.
        /// </summary>
        protected override void Update(AppState state)
        {
            InitializeToggleDepthPoints(state);
            ShowDepthPoints = state.ExploreState.ShowDepthPoints;

            if (HandleEditingStates(state))
            {
                return;
            }

            if (HandleBoxNavigation(state))
            {
                return;
            }

            if (state.NavigationState.BoreholeId == null)
            {
                Close(this);
                return;
            }

            HandleBoreholeChange(state);

            // The project is looked up from the navigation state, but the borehole is looked up
            // from the BoreholeId field, which HandleBoreholeChange has just synced.
            var projectInfo = AppStateSelectors.GetProject(state, state.NavigationState.ProjectId);
            var boreholeState = AppStateSelectors.GetBoreholeState(state, BoreholeId);

            if (boreholeState != null)
            {
                UpdateFeatureStates(state, boreholeState);
                UpdateDownloadingState(state, boreholeState);
                UpdateLoaderState(boreholeState);
                UpdateBoxDisplayModels(state, projectInfo, boreholeState);
                UpdateMosaicImages(state, boreholeState);
                UpdatePermissions(state, projectInfo, boreholeState);
                UpdateWorkspace(projectInfo, boreholeState);
            }

            // Raised for everything because most of the flags set above are auto-properties that
            // do not notify on their own.
            this.RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Box-mask and core-mask editing share one selector screen. Returning true stops the rest
        /// of Update while an editor is active.
        /// </summary>
        private bool HandleEditingStates(AppState state)
        {
            switch (state.NavigationState.CurrentlyEditing)
            {
                case NavigationState.EditingState.DepthPointEditing:
                    ShowViewModel<DepthEditingViewModel>();
                    return true;
                case NavigationState.EditingState.BoxMaskEditing:
                case NavigationState.EditingState.CoreMaskEditing:
                    ShowViewModel<TrayMaskEditingSelectorViewModel>();
                    return true;
                case NavigationState.EditingState.DepthSegmentEditing:
                    ShowViewModel<SegmentDepthEditingViewModel>();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Routes to the tray view once per visit. Selection is cleared through the field so that
        /// no SelectBox is dispatched. The editing flags come from the navigation bar and fall back
        /// to false when no bar is loaded.
        /// </summary>
        private bool HandleBoxNavigation(AppState state)
        {
            if (state.NavigationState.BoxId != null && !_didRoute)
            {
                _didRoute = true;

                _selectedItem = null;
                RaisePropertyChanged(() => SelectedItem);

                var project = AppStateSelectors.GetProject(state, state.NavigationState.ProjectId);
                var borehole = AppStateSelectors.GetBorehole(state, state.NavigationState.BoreholeId);
                var box = AppStateSelectors.GetBox(state, state.NavigationState.BoxId);
                var nav = new TrayViewModel.Navigation
                {
                    ProjectName = project.Name,
                    BoreholeName = borehole.Name,
                    BoxName = box.Name,
                    BoxId = box._id,
                    BoreholeId = borehole._id,
                    ProjectId = project._id,
                    EditingProjectType = NavigationBarContainer?.EditingProjectType,
                    IsEditingProject = NavigationBarContainer?.IsEditingProject ?? false
                };

                ShowViewModel<TrayViewModel>(nav);

                return true;
            }
            return false;
        }

        /// <summary>
        /// On a new borehole, this drops the side panel and every box image and grouped image
        /// child, and empties Boxes. It zeroes the box count so the next UpdateBoxDisplayModels
        /// rebuilds, and re-adds a reset items container. It re-initialises the workspace menu for
        /// the project, starts a details load, and clears the mosaic override and the workspace
        /// reference so reports reload.
        /// </summary>
        private void HandleBoreholeChange(AppState state)
        {
            if (state.NavigationState.BoreholeId != BoreholeId)
            {
                if (SidePanel != null)
                {
                    RemoveChild(SidePanel);
                    SidePanel = null;
                }

                foreach (var box in Boxes)
                {
                    RemoveChild(box.Image);
                    foreach (var groupedImage in box.GroupedImages)
                    {
                        RemoveChild(groupedImage);
                    }
                }
                Boxes.Clear();
                _previousBoxCount = 0;

                RemoveChild(BoreholeItemsContainer);

                BoreholeItemsContainer.Reset();

                AddChild(BoreholeItemsContainer);

                BoreholeId = state.NavigationState.BoreholeId;
                ProjectId = state.NavigationState.ProjectId;

                WorkspaceMenu.Init(ProjectId);
                WorkspaceMenu.ShowEditControls = _isManageingWorkspaces;

                var boreholeState = AppStateSelectors.GetBorehole(state, BoreholeId);
                BoreholeName = boreholeState.Name;

                var projectState = AppStateSelectors.GetProject(state, state.NavigationState.ProjectId);
                ProjectName = projectState.Name;

                LoadBoreholeDetails();
                ForceDisplayMosaic = false;
                MosaicRequiresOverride = false;

                _previousSelectedWorkspace = null;
            }
        }

        /// <summary>
        /// Mirrors the annotation and classification flags from the store, and records the
        /// borehole's depth range.
        /// </summary>
        private void UpdateFeatureStates(AppState state, BoreholeState boreholeState)
        {
            if (state.AnnotationState.ShowAnnotation != IsAnnotating)
            {
                IsAnnotating = state.AnnotationState.ShowAnnotation;
            }

            if (boreholeState.SpectralClassification.ShowClassification != IsSpectralClassifying)
            {
                IsSpectralClassifying = boreholeState.SpectralClassification.ShowClassification;
            }

            if (IsManagingWorkspaces)
            {
                //we may receive a signal to start annotating or spectral classification while we are managing workspaces
                if (state.AnnotationState.CurrentlyAnnotating != null || IsSpectralClassifying)
                {
                    IsManagingWorkspaces = false;
                }
            }

            _boxStart = boreholeState.StartDepth;
            _boxEnd = boreholeState.EndDepth;
        }

        /// <summary>
        /// The percentage uses the 0% format, so 1 completed job out of 4 reads "Downloading 25%".
        /// A total of 0 shows "Downloading metadata" instead of dividing by zero.
        /// </summary>
        private void UpdateDownloadingState(AppState state, BoreholeState boreholeState)
        {
            if (boreholeState.Status == BoreholeStatus.Downloading)
            {
                var downloadState = new BoreholeDownloadState();
                // When the key is missing, TryGetValue sets downloadState to null and nothing
                // changes. When the dictionary is null, the call is skipped and the freshly
                // constructed state is used.
                state.DownloadState.BoreholeDownloads?.TryGetValue(BoreholeId, out downloadState);

                if (downloadState != null)
                {
                    IsDownloading = downloadState.Step != BoreholeDownloadState.DownloadStep.Done;
                    DownloadStatus = downloadState.TotalDownloadCount > 0
                        ? $"Downloading {((double)downloadState.CompletedJobCount / downloadState.TotalDownloadCount):0%}"
                        : "Downloading metadata";
                    CanDownload = false;
                }
            }
            else if (boreholeState.Status == BoreholeStatus.Downloaded)
            {
                IsDownloading = false;
                CanDownload = false;
                DownloadStatus = "Downloaded";
            }
            else
            {
                IsDownloading = false;
                DownloadStatus = null;
                CanDownload = true;
            }
        }

        /// <summary>
        /// Product data that has been fetched but has no sensors gives a fixed, non-retryable
        /// message. Other missing data takes the borehole's error when it has one. Missing metadata
        /// only fills the message if none is set yet.
        /// </summary>
        private void UpdateLoaderState(BoreholeState boreholeState)
        {
            Loader.IsLoading = boreholeState.IsFetching;

            if (boreholeState.ImageProducts.LastUpdated != null &&
                boreholeState.ImageProducts.Sensors?.Any() != true)
            {
                Loader.CanRetry = false;
                Loader.ErrorMessage = "The data is not available yet.";
            }
            else if (!boreholeState.HasData
                     || !boreholeState.MetaData.Downloaded()
                     || !boreholeState.ImageProducts.Downloaded())
            {
                Loader.ErrorMessage = boreholeState.ErrorMessage ?? Loader.ErrorMessage;
            }

            if (!boreholeState.MetaData.Downloaded())
            {
                Loader.ErrorMessage = Loader.ErrorMessage ?? boreholeState.MetaData.ErrorMessage;
                this.RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Nothing happens until the borehole has data. A rebuild runs when the box count changed
        /// and sensors exist, when boxes exist and the layers changed, or when DidChange reports
        /// new metadata or workspace timestamps, each asked under its own key.
        /// </summary>
        private void UpdateBoxDisplayModels(AppState state, ProjectState projectInfo, BoreholeState boreholeState)
        {
            if (!boreholeState.HasData)
            {
                return;
            }

            var newBoxCount = boreholeState.Boxes?.Keys.Count ?? 0;
            var boxChanged = DidChange(boreholeState.MetaData.LastUpdated, "MetaData");
            // A height-ratio change is applied immediately, even when no rebuild follows.
            if (_heightRatio != boreholeState.HeightRatio)
            {
                UpdateDisplayHeight(boreholeState.HeightRatio);
            }

            var layerState = state.GetDefaultLayerConfig();
            var layersChanged = DidChange(layerState.LayersChangedDate, "layersChanged");
            var workspaceChanged = DidChange(projectInfo?.WorkspacesChanged, "workspaceChanged");

            if ((_previousBoxCount != newBoxCount && (boreholeState.ImageProducts.Sensors?.Any() == true) ||
                 (newBoxCount > 0 && layersChanged)) || boxChanged || workspaceChanged)
            {
                // Side-by-side layer configs switch overlay off, which makes Width divide by the
                // column count.
                OverlayImages = !layerState.SideBySide;

                // There is one display group per distinct visible layer group, with -2 (workspace
                // boundary) and -3 (spectral classification) prepended when active. For example,
                // layers in groups 1, 1 and 2 with both extras give [-3, -2, 1, 2] and a count of
                // 4. Titles keep one entry per visible layer, in layer order.
                var displayGroups = layerState.VisibleLayers.Select(x => x.DisplayGroup).Distinct().ToList();
                var titles = layerState.VisibleLayers.OrderBy(x => x.Order).Select(x => x.FullTitle).ToList();

                if (projectInfo?.SelectedWorkspace?.BoundaryLayerConfig != null)
                {
                    displayGroups.Insert(0, -2);
                    titles.Insert(0, projectInfo.SelectedWorkspace.BoundaryLayerConfig.Title);
                }

                if (boreholeState.SpectralClassification.ShowClassification)
                {
                    displayGroups.Insert(0, -3);
                    titles.Insert(0, "Spectral Classification");
                }

                DisplayGroupsCount = displayGroups.Count;

                // Reassigning the width recomputes ImageWidth, quality and height for the new
                // column count and overlay mode.
                Width = _width;
                _previousBoxCount = newBoxCount;

                // Cancels any rebuild still running, so only the latest state's result is applied.
                _uiUpdateCancellationTokenSource?.Cancel();
                _uiUpdateCancellationTokenSource = new CancellationTokenSource();
                var cancellationToken = _uiUpdateCancellationTokenSource.Token;

                // The background pass decides what to add, remove and update. Removals are matched
                // by box id and existing boxes by box name. Child registration is deferred to the
                // main thread.
                Task.Run(() =>
                {
                    var boxes = boreholeState.Boxes.Values.ToList();
                    var boxesToAdd = new List<BoxDisplayModel>();
                    var boxesToRemove = Boxes.Where(x => !boxes.Select(y => y._id).Contains(x._id)).ToList();
                    var boxUpdates = new List<Tuple<BoxDisplayModel, Action>>();

                    // Each new box receives the previous box's BoxEnd, so its start relates to the
                    // box before it in the store's order.
                    double? previousStart = null;
                    foreach (var box in boxes)
                    {
                        var boxDisplayModel = Boxes.FirstOrDefault(x => x.BoxName == box.Name);

                        if (boxDisplayModel == null)
                        {
                            var imageViewModel = _viewModelLoader.LoadViewModel(
                                new MvxViewModelRequest<TrayOverlayImageViewModel>(new MvxBundle(new Dictionary<string, string>
                                {
                                    { "projectId", ProjectId },
                                    { "boreholeId", BoreholeId },
                                    { "boxId", box._id },
                                    { "showThumbnails", "true" }
                                })), null) as TrayOverlayImageViewModel;

                            imageViewModel.ShowDepthPointsSelected = _showDepthPoints;
                            boxDisplayModel = new BoxDisplayModel(box, imageViewModel, previousStart)
                            {
                                OverlayImages = OverlayImages,
                                AspectRatio = box.AspectRatio
                            };
                            boxDisplayModel.UpdateHeightForWidth(ImageWidth);
                            boxDisplayModel.SetQuality(_displayQuality);

                            // Routes the box's own selection through SelectedItem, so it follows
                            // the same SelectBox and routing rules.
                            boxDisplayModel.Selected = () => { SelectedItem = boxDisplayModel; };
                            boxesToAdd.Add(boxDisplayModel);

                            // A new box gets one side-by-side image view model per display group,
                            // and they are all registered as children when the box is added on the
                            // main thread.
                            foreach (var displayGroup in displayGroups)
                            {
                                var imageViewModelGroup =
                                    _viewModelLoader.LoadViewModel(
                                        new MvxViewModelRequest<TraySideBySideImageViewModel>(new MvxBundle(
                                            new Dictionary<string, string>
                                            {
                                                { "projectId", ProjectId },
                                                { "boreholeId", BoreholeId },
                                                { "boxId", box._id }
                                            })), null) as TraySideBySideImageViewModel;

                                imageViewModelGroup.ShowDepthPointsSelected = _showDepthPoints;

                                imageViewModelGroup.DisplayGrouping = displayGroup;
                                boxDisplayModel.AddGroupedImage(imageViewModelGroup);
                            }
                        }
                        else
                        {
                            boxDisplayModel.AspectRatio = box.AspectRatio;

                            // Set up images
                            var currentDisplayGroups = boxDisplayModel.CurrentDisplayGroups();
                            // For an existing box, groups no longer shown are collected for
                            // removal and missing groups are created here; the swap itself is
                            // deferred.
                            var imageViewModelsToRemove = boxDisplayModel.GroupsNotIn(displayGroups);

                            var imageViewModelsToAdd = new List<TraySideBySideImageViewModel>();
                            foreach (var displayGroup in displayGroups.Where(x => !currentDisplayGroups.Contains(x)))
                            {
                                var imageViewModelGroup =
                                    _viewModelLoader.LoadViewModel(
                                        new MvxViewModelRequest<TraySideBySideImageViewModel>(new MvxBundle(
                                            new Dictionary<string, string>
                                            {
                                                { "projectId", ProjectId },
                                                { "boreholeId", BoreholeId },
                                                { "boxId", box._id }
                                            })), null) as TraySideBySideImageViewModel;

                                imageViewModelGroup.DisplayGrouping = displayGroup;
                                imageViewModelGroup.ShowDepthPointsSelected = _showDepthPoints;

                                imageViewModelsToAdd.Add(imageViewModelGroup);
                            }

                            // The local function captures this box's lists, so the children and
                            // grouped images are swapped on the main thread together with the rest
                            // of the rebuild.
                            void Action()
                            {
                                foreach (var imageViewModel in imageViewModelsToRemove)
                                {
                                    RemoveChild(imageViewModel);
                                    boxDisplayModel.RemoveGroupedImage(imageViewModel);
                                }

                                foreach (var imageViewModel in imageViewModelsToAdd)
                                {
                                    boxDisplayModel.AddGroupedImage(imageViewModel);
                                    AddChild(imageViewModel);
                                }
                            }

                            // Only boxes whose group set actually changed get a main-thread
                            // update.
                            if (imageViewModelsToAdd.Any() || imageViewModelsToRemove.Any())
                            {
                                boxUpdates.Add(new Tuple<BoxDisplayModel, Action>(boxDisplayModel, Action));
                            }
                        }

                        previousStart = box.BoxEnd;
                    }

                    // A rebuild that was cancelled during the background pass applies nothing.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    // The token is checked before each change, so a cancellation midway leaves the
                    // boxes partly updated and the newer rebuild works from that state.
                    Dispatcher.RequestMainThreadAction(async () =>
                    {
                        StackTitles = titles.ToList();
                        RaisePropertyChanged(() => StackTitles);

                        foreach (var box in boxesToRemove)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            Boxes.Remove(box);
                            RemoveChild(box.Image);
                        }

                        foreach (var box in boxesToAdd)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            // The counter is checked before incrementing, so the boxes that take
                            // the counter from 0 to 701 are made visible.
                            if (_boxesMadeVisible <= 700)
                            {
                                _boxesMadeVisible++;
                                box.IsVisible = true;
                            }

                            Boxes.Add(box);
                            box.UpdateHeightForWidth(ImageWidth);
                            AddChild(box.Image);

                            foreach (var image in box.GroupedImages)
                            {
                                AddChild(image);
                            }
                        }

                        foreach (var update in boxUpdates)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            update.Item2();
                        }

                        // The one-second wait lets the added boxes lay out before listeners are
                        // told the data changed. A cancellation during the wait suppresses the
                        // notification.
                        await Task.Delay(1000);

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        BoxDataChanged?.Invoke();
                    }, true);
                });


                // The side panel is created on the first rebuild for a borehole;
                // HandleBoreholeChange removes it again.
                if (SidePanel == null)
                {
                    SidePanel = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<SidePanelViewModel>(), null) as SidePanelViewModel;
                    AddChild(SidePanel);
                }
            }
        }

        /// <summary>
        /// When image products or layers change, this recomputes the loading and failed flags,
        /// rebuilds status lines and mosaic paths in layer order, and decides whether mosaics are
        /// shown. The segment depth flags are recomputed on every call.
        /// </summary>
        private void UpdateMosaicImages(AppState state, BoreholeState boreholeState)
        {
            if (DidChange(boreholeState.ImageProducts.LastUpdated, "ImageProducts") ||
                DidChange(state.GetDefaultLayerConfig().LayersChangedDate, "Layers"))
            {
                LoadingMosaic = boreholeState.ImageProducts.MosaicImages.Values.Any(x => x.IsFetching);

                MosaicDidFail = !LoadingMosaic && boreholeState.ImageProducts.MosaicImages.Values.Any(x => x.ErrorMessage != null && !x.Downloaded());

                // When mosaics are shown, BoreholeMosaics refers to the same collection as
                // _internalBoreholeMosaics, so clearing and refilling it here changes what is
                // displayed.
                BoreholeMosaicsStatus.Clear();
                _internalBoreholeMosaics.Clear();
                foreach (var layer in state.GetDefaultLayerConfig().VisibleLayers.OrderBy(x => x.Order))
                {
                    MosaicImage mosaic = null;
                    string title = layer.FullTitle;
                    if (boreholeState.ImageProducts.HasMosaicImageFor(layer.Product.UniqueId))
                    {
                        var image = boreholeState.ImageProducts.MosaicImageFor(layer.Product.UniqueId);
                        // Only an image with a modified date gets a path; otherwise its entry, if
                        // any, produces "Fetching …" or "… is not available".
                        if (image.ModifiedDate != null)
                        {
                            var path = _pathProvider.MosaicPath(BoreholeId, layer.Product, image.ModifiedDate.Value);
                            _internalBoreholeMosaics.Add(new FullMosaicImage { Path = path, ProductName = title });
                        }
                        else if (boreholeState.ImageProducts.MosaicImages.TryGetValue(layer.Product.UniqueId, out mosaic))
                        {
                            BoreholeMosaicsStatus.Add(mosaic.IsFetching
                                ? $"Fetching {title}"
                                : $"{title} is not available");
                        }
                    }
                    else if (boreholeState.ImageProducts.MosaicImages.TryGetValue(layer.Product.UniqueId, out mosaic))
                    {
                        BoreholeMosaicsStatus.Add(mosaic.IsFetching ? $"Fetching {title}" : $"{title} is not available");
                    }
                }

                MosaicImagesEnabled = state.GetDefaultLayerConfig().ShowFullBorehole;
                if (MosaicImagesEnabled)
                {
                    // With mosaics enabled, a height ratio above 10 or a forced display shows
                    // them. Otherwise an empty list is shown and an override is required; for
                    // example, a ratio of 12 shows them and 4 waits for
                    // ForceDisplayBoreholeMosaicCommand.
                    if (_heightRatio > 10 || (ForceDisplayMosaic == true))
                    {
                        BoreholeMosaics = _internalBoreholeMosaics;
                        MosaicRequiresOverride = false;
                    }
                    else
                    {
                        BoreholeMosaics = new ObservableCollection<FullMosaicImage>();
                        MosaicRequiresOverride = true;
                    }
                }
                else if (BoreholeMosaics.Any())
                {
                    MosaicRequiresOverride = false;
                    ForceDisplayMosaic = false;
                    BoreholeMosaics = new ObservableCollection<FullMosaicImage>();
                }
            }

            // Exactly one of the three depth flags is true: downloaded, still fetching, or failed.
            DepthDownloaded = boreholeState.Segments.Downloaded();
            DepthDownloading = !DepthDownloaded && boreholeState.Segments.IsFetching;
            DepthDownloadFailed = !DepthDownloaded && !DepthDownloading;
        }

        /// <summary>
        /// Nothing changes without a permission set, so the flags keep their previous values.
        /// Core-mask editing also needs core masks in the image products. Segment editing needs at
        /// least one box with segments.
        /// </summary>
        private void UpdatePermissions(AppState state, ProjectState projectInfo, BoreholeState boreholeState)
        {
            var permissionSet = projectInfo?.PermissionSet;
            if (permissionSet != null)
            {
                CanEditDepthPoint = permissionSet.CanEditDepthPoint;
                DepthPointEditingDone = boreholeState?.RequiresDepthEditing == false;
                CanEdit = permissionSet.CanEditDepthPoint;
                CanEditCoreMask = permissionSet.CanEditCoreMask && MaskingLayers.AreCoreMasksAvailable(boreholeState.ImageProducts);
                CanEditBoxMask = permissionSet.CanEditBoxMask;
                CanEditSegments = permissionSet.CanEditDepthSegment && (boreholeState?.Boxes?.Any(x => x.Value.SegmentsState?.Count() > 0) == true);
                CanAnnotate = permissionSet.CanAnnotate;
                CanSpectralClassify = permissionSet.CanEditSpectralClassification;
                CanManageWorkspaces = permissionSet.CanEditWorkspaces;

                WorkspaceMenu.HasWorkspaceEditRights = CanManageWorkspaces;

                if (NavigationBarContainer != null)
                {
                    NavigationBarContainer.Delegate = this;
                }
            }
        }

        /// <summary>
        /// Syncs the depth-focus option and disables export while the workspace is being edited.
        /// Reports are reloaded on a new workspace instance or a refresh request, but only when
        /// reports have been downloaded, nothing is fetching, and no details load is pending.
        /// </summary>
        private void UpdateWorkspace(ProjectState projectInfo, BoreholeState boreholeState)
        {
            var focusImageDepth = BoreholeItemsContainer.DepthIsFocused;
            if (focusImageDepth != (projectInfo.SelectedWorkspace?.Options?.FocusImageDepth == true))
            {
                BoreholeItemsContainer.DepthIsFocused = projectInfo.SelectedWorkspace?.Options?.FocusImageDepth == true;
            }
            BoreholeItemsContainer.AllowExport = !projectInfo.IsEditingWorkspace;

            // The non-short-circuit | means DidChange is always consulted for the refresh request,
            // even when the workspace instance also changed.
            if ((!ReferenceEquals(_previousSelectedWorkspace, projectInfo.SelectedWorkspace)
                | DidChange(boreholeState.UserReportRefreshRequested, "UserReportRefreshRequested"))
                && boreholeState.Reports.Downloaded() && !boreholeState.Reports.IsFetching && !_didStartLoad)
            {
                HandleWorkspaceChanged(projectInfo, boreholeState);
            }
        }

        /// <summary>
        /// Created once. Checking dispatches DisplayDepthPoints, and the resulting store state
        /// flows back through Update into ShowDepthPoints.
        /// </summary>
        private void InitializeToggleDepthPoints(AppState state)
        {
            if (ToggleDepthPoints == null)
            {
                ToggleDepthPoints = new CheckActionViewModel
                {
                    IsEnabled = true,
                    IsChecked = state.ExploreState.ShowDepthPoints,
                    Checked = x =>
                    {
                        Dispatch(new DisplayDepthPoints(x));
                    },
                    Name = "Show Depth Points",
                    Hint = "Display the depth points used to correct the depth of the core."
                };
                RaisePropertyChanged(() => ToggleDepthPoints);
            }
        }

        /// <summary>
        /// Rebuilds the items container from the selected workspace. SoftReset gets the store's
        /// instance while items are built from the CloneJson copy. Items are added in order: graph
        /// reports, then annotation core logs, then boundary data reports. Links are then set and
        /// every report is marked initialised.
        /// </summary>
        private void HandleWorkspaceChanged(ProjectState projectInfo, BoreholeState boreholeState)
        {
            _previousSelectedWorkspace = projectInfo.SelectedWorkspace;
            var selectedWorkspace = projectInfo.SelectedWorkspace.CloneJson();

            BoreholeItemsContainer.SoftReset(_previousSelectedWorkspace);

            var reports = selectedWorkspace?.Graphs ?? Enumerable.Empty<WorkspaceReport>();
            foreach (var workspaceReport in reports)
            {
                var item = GetReportModel(workspaceReport.FileTypeId.ToString(),
                    workspaceReport.Interval, workspaceReport.Sensor, boreholeState.Reports.Categories,
                    workspaceReport.SelectedSeries, workspaceReport.ReportType);

                if (item != null)
                {
                    item.InstanceId = workspaceReport.UniqueId;
                    item.Order = workspaceReport.Order;
                    BoreholeItemsContainer.AddItem(item);
                }
            }

            var wpLithologies = selectedWorkspace?.CoreLogs ?? Enumerable.Empty<WorkspaceCoreLog>();
            // A core log becomes an annotation-zones boundary report only when a definition with
            // the same name exists and this borehole has instances for that definition.
            foreach (var wpLitho in wpLithologies)
            {
                var projAnnotState = Store.State.AnnotationState.ProjectAnnotationStates[projectInfo._id];
                if (projAnnotState?.AnnotationGroupDefinitions != null)
                {
                    if (projAnnotState.BoreholeAnnotationStates.ContainsKey(BoreholeId))
                    {
                        var boreAnnotState = projAnnotState.BoreholeAnnotationStates[BoreholeId];
                        if (boreAnnotState?.AnnotationGroupInstanceStates != null)
                        {
                            var annotGroupDef = projAnnotState.AnnotationGroupDefinitions.FirstOrDefault(x => x.Name == wpLitho.CoreLogName);

                            if (annotGroupDef != null && boreAnnotState.AnnotationGroupInstanceStates.ContainsKey(annotGroupDef._id))
                            {
                                var boundaryViewConfig = new BoundaryViewConfig
                                {
                                    ProviderId = annotGroupDef._id,
                                    ProviderType = BoundaryDataProviders.AnnotationZones,
                                    Title = annotGroupDef.Name
                                };
                                var barecoreReport = _reportViewModelFactory.BoundaryDataReportViewModel(boundaryViewConfig, BoreholeId);
                                BoreholeItemsContainer.AddItem(barecoreReport);
                            }
                        }
                    }
                }
            }

            var boundaryDataReports = selectedWorkspace?.BoundaryDataReports ?? Enumerable.Empty<BoundaryViewConfig>();
            foreach (var boundaryViewConfig in boundaryDataReports)
            {
                var barecoreReport = _reportViewModelFactory.BoundaryDataReportViewModel(boundaryViewConfig, BoreholeId);
                BoreholeItemsContainer.AddItem(barecoreReport);
            }

            // Linking runs after all items exist, so a report can be linked to any other item in
            // the workspace.
            HandleLinkedWorkspaceReports(selectedWorkspace);
            HandleWorkspaceReportsInitialized(BoreholeItemsContainer.Items);
        }

        private void HandleLinkedWorkspaceReports(WorkspaceDTO selectedWorkspace)
        {
            foreach (var item in BoreholeItemsContainer.Items)
            {
                if (item is BaseReportViewModel)
                {
                    BoreholeItemsContainer.SetLinkedReports(item, selectedWorkspace);
                }
            }
        }

        /// <summary>
        /// Called after every item has been added, so each report finishes initialisation with the
        /// full container in place.
        /// </summary>
        private static void HandleWorkspaceReportsInitialized(IEnumerable<IBoreholeItem> boreholeItems)
        {
            foreach (var item in boreholeItems)
            {
                (item as BaseReportViewModel)?.InitializationDone();
            }
        }

        private static void HandleReportsInitialized(IBoreholeItem item)
        {
            (item as BaseReportViewModel)?.InitializationDone();
        }

        /// <summary>
        /// Segment reports are built directly; every other type is looked up in the downloaded
        /// report categories.
        /// </summary>
        private IBoreholeItem GetReportModel(string uniqueId, double? intervalValue, Sensor sensor, IEnumerable<ReportCategory> reportCategories, string selectedSeries, ReportType reportType)
        {
            return reportType == ReportType.SegmentReport
                ? GetReportModelForSegmentReport(uniqueId, intervalValue, sensor, reportCategories, selectedSeries)
                : GetReportModelInCategories(uniqueId, intervalValue, sensor, reportCategories, selectedSeries);
        }

        /// <summary>
        /// Builds a fixed segment report model for the current borehole, with interval 1 and sensor
        /// id 0.
        /// </summary>
        private IBoreholeItem GetReportModelForSegmentReport(string uniqueId, double? intervalValue, Sensor sensor, IEnumerable<ReportCategory> reportCategories, string selectedSeries)
        {
            var segmentReportModel = new BoreholeReportModel
            {
                ReportName = "Segment Report",
                ReportType = ReportType.SegmentReport,
                BoreholeId = BoreholeId,
                ProjectId = ProjectId,
                Interval = 1,
                File = new File
                {
                    SensorTitle = "Not Available",
                    SensorId = 0
                },
                AliasName = "Segment Report"
            };

            return _reportViewModelFactory.GetViewModelForReport(segmentReportModel, null, null, selectedSeries);
        }

        /// <summary>
        /// Returns the report for the first report type that has file groups matching the sensor
        /// and file type id. It prefers the requested interval and otherwise takes the smallest
        /// one; for example, with 0.5, 1 and 2 available, a request for 1 gets 1 and a request for
        /// 3 gets 0.5. Returns null when nothing matches.
        /// </summary>
        private IBoreholeItem GetReportModelInCategories(string uniqueId, double? intervalValue, Sensor sensor, IEnumerable<ReportCategory> reportCategories, string selectedSeries)
        {
            foreach (var category in reportCategories)
            {
                foreach (var reportType in category.Reports)
                {
                    var boreholeReportModels = new List<BoreholeReportModel>();
                    foreach (var interval in reportType.Intervals)
                    {
                        boreholeReportModels.AddRange(interval.ReportFileGroups.Where(x => x.File.SensorId == (int)sensor && x.File?.FileTypeId.ToString() == uniqueId));
                        // Stamps each file group with its interval value, which writes into the
                        // category objects passed in.
                        foreach (var reportFileGroup in interval.ReportFileGroups)
                        {
                            reportFileGroup.Interval = interval.Interval;
                        }
                    }

                    if (boreholeReportModels.Count > 0)
                    {
                        foreach (var reportsGroupedBySensor in boreholeReportModels.GroupBy(x => x.ReportSensorName))
                        {
                            var models = reportsGroupedBySensor;
                            var reportModel = reportsGroupedBySensor.FirstOrDefault(x => x.Interval == intervalValue) ?? reportsGroupedBySensor.OrderBy(x => x.Interval).FirstOrDefault();
                            var report = _reportViewModelFactory.GetViewModelForReport(reportModel, null, models, selectedSeries);
                            if (report is BaseReportViewModel)
                            {
                                report.OpenSeriesCallback = GetOpenSeriesCallback(reportModel, models);
                            }
                            return report;
                        }
                    }
                }
            }
            return null;
        }

        //We need the current reportModel instead of the linq closure one since we may have caused a state change through an earlier call
        private Action<string> GetOpenSeriesCallback(BoreholeReportModel reportModel, IEnumerable<BoreholeReportModel> boreholeReportModels)
        {
            return seriesToOpen =>
            {
                var item = _reportViewModelFactory.GetViewModelForReport(reportModel, null, boreholeReportModels,
                    seriesToOpen);
                HandleReportsInitialized(item);
                item.OpenSeriesCallback = GetOpenSeriesCallback(reportModel, boreholeReportModels);

                Dispatch(new AddReportToWorkspaceMessage(
                    ProjectId,
                    item.InstanceId,
                    reportModel.File.FileTypeId.ToString(),
                    (Sensor)reportModel.File.SensorId,
                    reportModel.IntervalTitle,
                    seriesToOpen,
                    WorkspaceReportSettingsFactory
                        .CreateWorkspaceReportSettings(item),
                    reportModel.ReportType));

                BoreholeItemsContainer.AddItem(item);
            };
        }

        private bool _overlayImages;

        /// <summary>
        /// Propagates the mode through OverlayProperty.UpdateAction and to every box. Only real
        /// changes do this, so setting it on each rebuild is cheap.
        /// </summary>
        public bool OverlayImages
        {
            get
            {
                return _overlayImages;
            }
            set
            {
                if (value == _overlayImages)
                {
                    return;
                }

                _overlayImages = value;
                RaisePropertyChanged(() => OverlayImages);
                OverlayProperty.UpdateAction?.Invoke(_overlayImages);

                foreach (var box in Boxes)
                {
                    box.OverlayImages = _overlayImages;
                }
            }
        }

        /// <summary>
        /// Ignored while unsubscribed; otherwise it announces the box at the selected depth.
        /// </summary>
        private void DeliveryAction(ReportSelectedDepth reportSelectedDepth)
        {
            if (_selectedDepthToken == null)
                return;

            UpdateVisibleDepth(reportSelectedDepth.Sender, reportSelectedDepth.SelectedDepth);
        }

        public IEnumerable<string> StackTitles { get; private set; }

        #endregion

        #region Current Depth Text

        /// <summary>
        /// "N/A" doubles as the no-depth marker that HasDepthIndicator checks.
        /// </summary>
        private string _currentDepth = "N/A";
        private double _currentDetpthDouble;

        public string CurrentDepth => _currentDepth;

        public bool DepthDownloaded { get; set; }
        public bool DepthDownloading { get; set; }
        public bool DepthDownloadFailed { get; set; }

        public ICommand DownloadSegmentsCommand => new MvxCommand(() =>
        {
            Dispatch(new FetchBoreholeDepthInfo(ProjectId, BoreholeId, _segmentReadModel));
        });

        /// <summary>
        /// -1 means no depth and shows "N/A"; any other value keeps up to two decimals, so 12.3456
        /// shows as "12.35".
        /// </summary>
        private void SetCurrentDepth(double depth)
        {
            _currentDetpthDouble = depth;
            _currentDepth = depth != -1 ? depth.ToString("0.##") : "N/A";
            RaisePropertyChanged(() => CurrentDepth);
        }

        /// <summary>
        /// Skips messages this view sent and messages that arrive while unsubscribed. It then
        /// updates the depth text, moves the hover from the old box to the box at that depth, and
        /// recomputes the indicator.
        /// </summary>
        private void HoverChanged(ReportHoverDepthChanged obj)
        {
            if (obj.Sender == this)
                return;

            if (_hoverChangedToken == null)
                return;

            SetCurrentDepth(obj.HoverDepth);

            var boxAtDepth = BoxAtDepth(obj.HoverDepth);
            if (_hoverBox != null && boxAtDepth != _hoverBox)
                _hoverBox.HoverOut();

            _hoverBox = boxAtDepth;
            _hoverBox?.HoverOverAtDepth(obj.HoverDepth);
            HighlightBox(_hoverBox);
        }

        /// <summary>
        /// Sends the mosaic's hover depth to the reports container and the depth text.
        /// </summary>
        public void SetMosaicHoverDepth(double avrDepth)
        {
            BoreholeItemsContainer.HoverDepth = avrDepth;
            SetCurrentDepth(avrDepth);
        }

        /// <summary>
        /// Passes all the depths under the pointer to the container, while the text shows the
        /// single depth.
        /// </summary>
        private void DeliveryAction(HoverOverBoxAtPoint obj)
        {
            if (_boxDepthChangedToken == null)
                return;

            BoreholeItemsContainer.HoverDepths = obj.Depths;
            SetCurrentDepth(obj.Depth);
        }

        /// <summary>
        /// The completion callback clears the pending flag, which lets UpdateWorkspace rebuild
        /// reports again.
        /// </summary>
        private void LoadBoreholeDetails()
        {
            _didStartLoad = true;

            Dispatch(ActionsCreator.LoadBoreholeDetails(ProjectId, BoreholeId, () => _didStartLoad = false));
        }
        #endregion

        /// <summary>
        /// Pausing drops the tokens, so handlers ignore messages until OnResume.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            Unsubscribe();
        }

        /// <summary>
        /// Resuming re-subscribes and allows box routing again. It then re-announces the box at the
        /// midpoint of the last visible depth.
        /// </summary>
        public override void OnResume()
        {
            Subscribe();

            _didRoute = false;
            base.OnResume();

            if (Boxes.Count <= 0)
                return;

            var topBox = BoxAtDepth(_visibleDepthStart + (_visibleDepthEnd - _visibleDepthStart) / 2);
            if (topBox != null)
                TopBoxChanged?.Invoke(this, topBox);
        }

        /// <summary>
        /// Only missing subscriptions are created, so repeated resumes do not stack handlers.
        /// </summary>
        private void Subscribe()
        {
            if (_hoverChangedToken == null)
            {
                _hoverChangedToken =
                    _messenger.Subscribe<ReportHoverDepthChanged>(HoverChanged);
            }

            if (_selectedDepthToken == null)
            {
                _selectedDepthToken =
                    _messenger.Subscribe<ReportSelectedDepth>(DeliveryAction);
            }

            if (_boxDepthChangedToken == null)
            {
                _boxDepthChangedToken =
                    _messenger.Subscribe<HoverOverBoxAtPoint>(DeliveryAction);
            }
        }

        private void Unsubscribe()
        {
            _hoverChangedToken = null;
            _selectedDepthToken = null;
            _boxDepthChangedToken = null;
        }

        /// <summary>
        /// Both ends are set to the same depth, and listeners get the box at that depth with the
        /// original sender.
        /// </summary>
        public void UpdateVisibleDepth(object sender, double knownDepth)
        {
            _visibleDepthStart = knownDepth;
            _visibleDepthEnd = knownDepth;
            var topBox = BoxAtDepth(knownDepth);
            if (topBox != null)
                TopBoxChanged?.Invoke(sender, topBox);
        }

        public EventHandler<BoxDisplayModel> TopBoxChanged { get; set; }

        /// <summary>
        /// The indicator is the highlighted box's share of the total box height. For example,
        /// heights 100, 200 and 100 with the middle box give 0.25 to 0.75. With no indicator, both
        /// values are NaN.
        /// </summary>
        private void HighlightBox(BoxDisplayModel boxToHighlight)
        {
            if (!HasDepthIndicator)
            {
                DepthIndicatorStartPercentage = double.NaN;
                DepthIndicatorEndPercentage = double.NaN;
                RaisePropertyChanged(() => HasDepthIndicator);
                return;
            }

            double scrollHeight = 0;
            double start = 0;
            double end = 0;

            foreach (var box in Boxes)
            {
                if (box == boxToHighlight)
                {
                    start = scrollHeight;
                    end = scrollHeight + box.Height;
                }

                scrollHeight += box.Height;
            }

            DepthIndicatorStartPercentage = start / scrollHeight;
            DepthIndicatorEndPercentage = end / scrollHeight;
            RaisePropertyChanged(() => DepthIndicatorStartPercentage);
            RaisePropertyChanged(() => DepthIndicatorEndPercentage);
            RaisePropertyChanged(() => HasDepthIndicator);
        }

        public double DepthIndicatorStartPercentage { get; set; }
        public double DepthIndicatorEndPercentage { get; set; }

        /// <summary>
        /// Needs both a hovered box and a real depth text.
        /// </summary>
        public bool HasDepthIndicator => _hoverBox != null && _currentDepth != "N/A";

        private double _highlightStartPercentage;

        public double HighlightStartPercentage
        {
            get { return _highlightStartPercentage; }
            set
            {
                _highlightStartPercentage = value;
                RaisePropertyChanged(() => HighlightStartPercentage);
            }
        }

        private double _highlightEndPercentage;

        public double HighlightEndPercentage
        {
            get { return _highlightEndPercentage; }
            set
            {
                _highlightEndPercentage = value;
                RaisePropertyChanged(() => HighlightEndPercentage);
            }
        }

        #region Mosaics

        public class FullMosaicImage
        {
            public string Path { get; set; }
            public string ProductName { get; set; }
        }

        public ObservableCollection<string> BoreholeMosaicsStatus { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<FullMosaicImage> BoreholeMosaics { get; set; } = new ObservableCollection<FullMosaicImage>();
        private ObservableCollection<FullMosaicImage> _internalBoreholeMosaics { get; set; } = new ObservableCollection<FullMosaicImage>();

        public bool LoadingMosaic { get; set; }

        public bool MosaicDidFail { get; set; }

        public ICommand RetryMosaicImagesCommand => new MvxCommand(() => { Dispatch(new DownloadFailedMosaicImages(ProjectId, BoreholeId)); });

        public bool MosaicImagesEnabled { get; private set; }

        /// <summary>
        /// Shows the mosaics that were held back. The forced state lasts until the borehole changes
        /// or mosaics are disabled.
        /// </summary>
        public ICommand ForceDisplayBoreholeMosaicCommand => new MvxCommand(() =>
        {
            MosaicRequiresOverride = false;
            ForceDisplayMosaic = true;
            BoreholeMosaics = _internalBoreholeMosaics;
            RaisePropertyChanged(() => MosaicRequiresOverride);
            RaisePropertyChanged(() => ForceDisplayMosaic);
            RaisePropertyChanged(() => BoreholeMosaics);
            RaisePropertyChanged(() => ShowFullBorehole);
        });
        #endregion

        /// <summary>
        /// Walks the boxes in order. When a box reports IsBefore, the box before it is returned
        /// (the first box when it is the first). A box reporting IsInBox is returned itself. A
        /// depth past every box gives the last box. An empty list gives null.
        /// </summary>
        private BoxDisplayModel BoxAtDepth(double depth)
        {
            if (!Boxes.Any())
                return null;

            var previousBox = Boxes[0];
            foreach (var box in Boxes)
            {
                if (box.IsBefore(depth))
                    return previousBox;
                if (box.IsInBox(depth))
                    return box;

                previousBox = box;
            }

            return Boxes[Boxes.Count - 1];
        }

        /// <summary>
        /// The workspace menu decides whether closing may go ahead, and calls willCloseAccepted
        /// itself if it does.
        /// </summary>
        public void WillCloseBorehole(Action willCloseAccepted)
        {
            WorkspaceMenu.WillCloseBorehole(willCloseAccepted);
        }

        /// <summary>
        /// Closing a box or the project is accepted immediately.
        /// </summary>
        public void WillCloseBox(Action willCloseAccepted)
        {
            willCloseAccepted.Invoke();
        }

        public void WillCloseProject(Action willCloseAccepted)
        {
            willCloseAccepted.Invoke();
        }
        public class ReportDisplayModel
        {
            public Sensor Sensor { get; set; }
            /// <summary>
            /// The sensor name is the enum's description text, obtained through GetDescription.
            /// </summary>
            public string SensorName => Sensor.GetDescription();
            public string ReportType { get; set; }
        }
    }
}
