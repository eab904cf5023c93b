/*
 * Extends the spectral report view model for this report kind. It opens a cluster-report wizard
 * whose context holds this report and its linkable companions. It keeps GraphTypes filtered to the
 * types the loaded report supports. When the user's chosen type drops out of that list, an
 * automatic fallback overrides the choice until it becomes available again. It also reads from app
 * state whether this report's settings panel is open, leaves only one series visible by default,
 * and dispatches creation of a three-band report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.ClusterReportsCreatorWizard;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Report;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using IXTADOR.Shared;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.General.Factories;
using System.Collections.ObjectModel;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class SciSpectralReportViewModel
        : SpectralReportViewModel, IBoreholeItem, IBoreholeDepthItem
    {
        public ICommand ShowClusterReportDialogCommand
        {
            get
            {
                return new MvxCommand(ShowClusterReportDialogCommandHandler);
            }
        }

        public bool CanShowClusterReportDialogCommand
        {
            get
            {
                // Availability follows the clustering setting read once in the constructor.
                return ClusteringEnabled == true;
            }
        }

        /// <summary>
        /// The context is kept across openings, so wizard state survives reopening; BoreholeId is
        /// set only when it is first created.
        /// </summary>
        private ClusterReportCreatorWizardContext ClusterReportWizardContext { get; set; }

        private void ShowClusterReportDialogCommandHandler()
        {
            var bundle = new MvxBundle(new Dictionary<string, string> { { "projectId", projectId }, { "boreholeId", boreholeId } });
            
            var viewModel = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ClusterReportCreatorWizardDialogViewModel>(bundle), null) as ClusterReportCreatorWizardDialogViewModel;

            var thisDisplayModel = new DepthReportDisplayModel(this);

            // The companions are the linkable reports that have a depth report loaded, with this
            // report added last.
            var linkable = new ObservableCollection<DepthReportDisplayModel>(LinkableDepthReports.Where(x => x.DepthReport != null));

            linkable.Add(thisDisplayModel);

            var depthReportCompanions = linkable;
            
            DepthReportDisplayModel linkedDepthReport = null;

            // The linked report is looked up by view model inside the companion list, so the
            // wizard gets the same instance it will see in LinkableDepthReports; it stays null if
            // there is no match.
            if (SelectedLinkableDepthReport != null)
            {
                linkedDepthReport = depthReportCompanions.FirstOrDefault(x => x.ViewModel == SelectedLinkableDepthReport.ViewModel);
            }

            ClusterReportWizardContext = ClusterReportWizardContext ?? new ClusterReportCreatorWizardContext() { BoreholeId = boreholeId };
            ClusterReportWizardContext.LinkableDepthReports = depthReportCompanions;
            ClusterReportWizardContext.DepthReport = thisDisplayModel;
            ClusterReportWizardContext.LinkedDepthReport = linkedDepthReport;
            
            // The context must be fully assigned before InitFromParent so the wizard starts from
            // the current companions and link.
            viewModel.InitFromParent(ClusterReportWizardContext);

            ShowDialog(viewModel);
        }

        public SciSpectralReportViewModel(
            IMvxFileStore fileStore,
            IDepthReportRetriever reportRetriever, ICsvReportRetriever csvReportRetriever, IStore<AppState> store,
            IReportExporter reportExporter, IMvxViewModelLoader viewModelLoader,
            IMineralColorResolverFactory mineralColorResolverFactory)
            : base(fileStore, reportRetriever, csvReportRetriever,
            store, reportExporter, viewModelLoader,
            mineralColorResolverFactory)
        {
            // Settings and navigation ids are read once here, so later navigation does not change
            // projectId or boreholeId for this instance.
            ShowTooltip = true;
            ClusteringEnabled = store.State.SettingsState.ClusteringEnabled;
            projectId = store.State.NavigationState.ProjectId;
            boreholeId = store.State.NavigationState.BoreholeId;
            _viewModelLoader = Mvx.Resolve<IMvxViewModelLoader>();
        }

        private readonly string projectId;
        private readonly string boreholeId;

        private readonly IMvxViewModelLoader _viewModelLoader;

        public override void RemoveChild(IPausable child)
        {
            // The link selection is cleared before the base removes the child.
            SelectedLinkableDepthReport = null;
            base.RemoveChild(child);
        }

        private ReportGraphTypeModel _automaticSelectedGraphType;
        private ObservableCollection<ReportGraphTypeModel> _graphTypes;

        /// <summary>
        /// Reading the list re-evaluates availability, which can also change the automatic
        /// selection as a side effect.
        /// </summary>
        public override ObservableCollection<ReportGraphTypeModel> GraphTypes
        {
            get
            {
                UpdateAvailableGraphTypes();
                return _graphTypes;
            }
        }

        protected override void UpdateAvailableGraphTypes()
        {
            // This captures the user's own choice from the base, not the automatic override.
            ReportGraphTypeModel initialGraphType = base.SelectedGraphType;

            try
            {
                // A type is kept only if every one of its requirements is met by the current
                // DepthReport; a type with no requirements always passes.
                var updatedAvailableGraphTypes = GraphTypeMap.SpectralReportGraphTypes
                    .Where(x => x.Requirements.All(r => r.IsMet(DepthReport))).ToObservableCollection();

                // The list is replaced and announced only when its contents differ, which avoids
                // redundant change notifications.
                if (!updatedAvailableGraphTypes.AreEqual(_graphTypes))
                {
                    _graphTypes = updatedAvailableGraphTypes;
                    RaisePropertyChanged(() => GraphTypes);
                }
            }
            catch
            {
                // ignore
            }
            finally
            {
                // This runs even when the filtering threw, using the last good list. If
                // _graphTypes is null, the comparison gives null rather than false, so the else
                // branch runs.
                if (_graphTypes?.Contains(initialGraphType) == false)
                {
                    // Preference goes to the type matching the display model's current type, then
                    // the first available type, and null when the list is empty.
                    ReportGraphTypeModel newSelectedGraphType = null;

                    if (DisplayModel != null)
                    {
                        newSelectedGraphType = _graphTypes.FirstOrDefault(x => x.Type == DisplayModel.DisplayType);
                    }

                    if (newSelectedGraphType == null)
                    {
                        newSelectedGraphType = _graphTypes.FirstOrDefault();
                    }

                    SetAutomaticSelectedGraphType(newSelectedGraphType);
                }
                else if (_automaticSelectedGraphType != null)
                {
                    // The user's choice is available again, so the override is dropped and the
                    // getter returns the base selection.
                    SetAutomaticSelectedGraphType(null);
                }
            }
        }

        private void SetAutomaticSelectedGraphType(ReportGraphTypeModel autoAssigned)
        {
            // Changes are ignored before initialization and when the override is unchanged, so no
            // message or refresh is repeated.
            if (!IsInitialized)
                return;

            if (_automaticSelectedGraphType == autoAssigned)
                return;

            _automaticSelectedGraphType = autoAssigned;

            // SelectedGraphType now resolves to the new override, or to the base choice when the
            // override is cleared.
            Dispatch(new ChangeGraphTypeForReportMessage(InstanceId, SelectedGraphType.Type));

            UpdateDisplayModel();
            RefreshGraphDisplay();
        }

        public override ReportGraphTypeModel SelectedGraphType
        {
            // For example, with available types [A, B] and a user choice of C, the fallback A is
            // returned. If the user then sets A, the equality check returns early and A stays an
            // override.
            get { return _automaticSelectedGraphType ?? base.SelectedGraphType; }
            set
            {
                if (value == null)
                    return;

                if (SelectedGraphType == value)
                    return;

                // An explicit choice by the user always clears the automatic override.
                _automaticSelectedGraphType = null;

                base.SelectedGraphType = value;

                UpdateDisplayModel();
                RefreshGraphDisplay();
            }
        }

        private void UpdateDisplayModel()
        {
            if (DepthReport != null && SelectedGraphType != null)
            {
                // The display model's type is kept in step with the effective selection once a
                // report is loaded.
                DisplayModel.DisplayType = SelectedGraphType.Type;
            }
        }

        bool _isReportSettingsOpen;

        protected override void Update(AppState state)
        {
            base.Update(state);

            var boreholeId = this.boreholeId;
            var projectId = this.projectId;

            if (projectId != null && boreholeId != null)
            {
                var boreholeState = AppStateSelectors.GetBorehole(state, projectId, boreholeId);

                // The open-settings entry is compared to this instance by reference; a missing
                // borehole state leaves the flag false.
                _isReportSettingsOpen = boreholeState?.Reports.ShowReportSettings.Object == this;
            }

            // These notifications are raised on every state update, whether or not the values
            // changed.
            RaisePropertyChanged(() => IsReportSettingsOpen);
            RaisePropertyChanged(() => CanShowClusterReportDialogCommand);
            RaisePropertyChanged(() => CanShowStatistics);
            RaisePropertyChanged(() => ShowStatistics);
            RaisePropertyChanged(() => ShowVerticalLines);

        }

        /// <summary>
        /// This is left empty on purpose, so the base behaviour for graph colour overrides does not
        /// apply here.
        /// </summary>
        public override void UpdateCanOverrideGraphColours()
        {

        }

        protected override void UpdateSeriesDefaultVisibility(DefaultDepthReport depthReport)
        {
            // Only the first visible series stays visible. For example, visibility [false, true,
            // true] becomes [false, true, false], and if no series is visible, all stay hidden.
            var chosenSeries = depthReport.Series.FirstOrDefault(x => x.Visible);

            foreach (var series in depthReport.Series)
            {
                series.Visible = false;
            }

            if (chosenSeries != null)
            {
                chosenSeries.Visible = true;
            }
        }

        public override bool IsReportSettingsOpen
        {
            get { return _isReportSettingsOpen; }
        }

        protected override void RefreshGraphDisplay()
        {
            // The command and fill availability are announced before the base redraws the graph.
            RaisePropertyChanged(() => CanShowClusterReportDialogCommand);
            RaisePropertyChanged(() => CanFillReport);

            base.RefreshGraphDisplay();
        }

        public override ICommand ShowCreateRGBReportDialogCommand
        {
            get
            {
                return new MvxCommand(ShowCreateRGBReportDialogCommandHandler);
            }
        }

        private void ShowCreateRGBReportDialogCommandHandler()
        {
            var reportViewModelFactory = Mvx.Resolve<IReportViewModelFactory>();

            // The factory is resolved on each invocation and passed, together with this view
            // model, inside the action for whatever handles it.
            Dispatch(new CreateNewThreeBandReportAction(projectId, boreholeId, reportViewModelFactory, this));
        }
        /// <summary>
        /// The explicit interface member forwards to the class's own Width.
        /// </summary>
        int IBoreholeItem.Width
        {
            get
            {
                return Width;
            }
            set
            {
                Width = value;
            }
        }
    }
}
