/*
 * Mineral depth-report view model that adds a cluster-report wizard, an RGB report action, and
 * graph-type choices limited to types whose requirements the current DepthReport meets. Reading
 * GraphTypes recomputes that list. When the user's choice drops out of the list, an automatic
 * choice overrides it until the user picks again or the choice becomes valid again, and each
 * change dispatches a message and updates DisplayModel. Update refreshes whether this report's
 * settings panel is open and re-raises several flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.ClusterReportsCreatorWizard;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Models;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.General.Factories;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Report;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class SciMineralReportViewModel
        : MineralReportViewModel, IBoreholeItem, IBoreholeDepthItem
    {
        private IMvxViewModelLoader _viewModelLoader;

        /// <summary>
        /// Read once from navigation state in the constructor and never changed afterwards.
        /// </summary>
        private readonly string projectId;
        private readonly string boreholeId;

        public ICommand ShowClusterReportDialogCommand => new MvxCommand(ShowClusterReportDialogCommandHandler);

        /// <summary>
        /// ClusteringEnabled comes from the base class, so this flag is re-raised in Update and
        /// RefreshGraphDisplay.
        /// </summary>
        public bool CanShowClusterReportDialogCommand => ClusteringEnabled;

        /// <summary>
        /// Kept across openings, so wizard state carries over between dialogs; each opening
        /// replaces only its three report fields.
        /// </summary>
        public ClusterReportCreatorWizardContext ClusterReportWizardContext { get; set; }

        private void ShowClusterReportDialogCommandHandler()
        {
            var bundle = new MvxBundle(new Dictionary<string, string> {{"projectId", projectId}, {"boreholeId", boreholeId} });
            var viewModel = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ClusterReportCreatorWizardDialogViewModel>(bundle, null), null) as ClusterReportCreatorWizardDialogViewModel;

            var thisReport = new DepthReportDisplayModel(this);
            // Linkable reports without a DepthReport are dropped, and this report is appended
            // last. For example, two linkables where one lacks a report give [that other linkable,
            // this].
            var depthReports = new ObservableCollection<DepthReportDisplayModel>(LinkableDepthReports.Where(x => x.DepthReport != null)) {thisReport};
            DepthReportDisplayModel selected = null;

            if (SelectedLinkableDepthReport != null)
            {
                // The selection is matched by its ViewModel reference among the filtered items. If
                // the selected report was filtered out, nothing is preselected.
                selected = depthReports.FirstOrDefault(x => x.ViewModel == SelectedLinkableDepthReport.ViewModel);
            }

            if (ClusterReportWizardContext == null)
            {
                ClusterReportWizardContext = new ClusterReportCreatorWizardContext {BoreholeId = boreholeId};
            }

            ClusterReportWizardContext.LinkableDepthReports = depthReports;
            ClusterReportWizardContext.DepthReport = thisReport;
            ClusterReportWizardContext.LinkedDepthReport = selected;

            viewModel.InitFromParent(ClusterReportWizardContext);

            ShowDialog(viewModel);
        }

        public SciMineralReportViewModel(
            IMvxFileStore fileStore,
            IDepthReportRetriever reportRetriever,
            ICsvReportRetriever csvReportRetriever,
            IStore<AppState> store,
            IReportExporter reportExporter,
            IMvxViewModelLoader viewModelLoader,
            IMineralColorResolverFactory mineralColorResolverFactory)
            : base(fileStore, reportRetriever, csvReportRetriever, store, reportExporter, viewModelLoader, mineralColorResolverFactory)
        {
            ShowTooltip = true;
            projectId = store.State.NavigationState.ProjectId;
            boreholeId = store.State.NavigationState.BoreholeId;

            _viewModelLoader = viewModelLoader;
        }

        private ReportGraphTypeModel _automaticSelectedGraphType;
        private ObservableCollection<ReportGraphTypeModel> _graphTypes;

        public override ObservableCollection<ReportGraphTypeModel> GraphTypes
        {
            get
            {
                // Reading this property can raise notifications, dispatch a message and redraw the
                // graph as a side effect.
                UpdateAvailableGraphTypes();
                return _graphTypes;
            }
        }

        protected override void UpdateAvailableGraphTypes()
        {
            // Taken from the base class, not from the overriding getter, so the user's own choice
            // is what gets checked against the new list.
            var prev = base.SelectedGraphType;

            try
            {
                // A type with no requirements is always kept, because All over an empty set is
                // true.
                var types = GraphTypeMap.MineralReportGraphTypes
                    .Where(x =>
                        x.Requirements.All(r => r.IsMet(DepthReport))
                    ).ToObservableCollection();

                // Replacing only on a real difference means the notification's re-read of
                // GraphTypes finds an equal list and does not notify again.
                if (!types.AreEqual(_graphTypes))
                {
                    _graphTypes = types;
                    RaisePropertyChanged(() => GraphTypes);
                }
            }
            catch
            {
                // If the AppState doesn't contain a borehole or project (like at login screen)
                // at this time no Report is added into AppState
                // and MineralReportViewModel.DepthReport is null
            }
            finally
            {
                // This runs even after the catch. A null list compares as not false, so the else
                // branch runs. When the user's choice is missing, a type matching DisplayModel's
                // display type is preferred, then the first type. An empty list proposes null.
                if (_graphTypes?.Contains(prev) == false)
                {
                    ReportGraphTypeModel newProposalGraphType = null;

                    if (DisplayModel != null)
                    {
                        newProposalGraphType = _graphTypes.FirstOrDefault(x => x.Type == DisplayModel.DisplayType);
                    }

                    if (newProposalGraphType == null && _graphTypes.Any())
                    {
                        newProposalGraphType = _graphTypes.FirstOrDefault();
                    }

                    SetAutomaticSelectedGraphType(newProposalGraphType);
                }
                else if (_automaticSelectedGraphType != null)
                {
                    // The user's choice is available again, so the automatic override is dropped.
                    SetAutomaticSelectedGraphType(null);
                }
            }
        }

        private void SetAutomaticSelectedGraphType(ReportGraphTypeModel autoAssigned)
        {
            // Nothing is recorded before initialization, so the same proposal is retried on a
            // later read.
            if (!IsInitialized)
            {
                return;
            }

            if (_automaticSelectedGraphType == autoAssigned)
            {
                return;
            }

            _automaticSelectedGraphType = autoAssigned;

            // After the override is cleared the getter falls back to the base choice, and if that
            // is also null nothing is dispatched.
            if (SelectedGraphType == null)
            {
                return;
            }

            Dispatch(new ChangeGraphTypeForReportMessage(InstanceId, SelectedGraphType.Type));
            UpdateDisplayModel();
            RefreshGraphDisplay();
        }

        public override ReportGraphTypeModel SelectedGraphType
        {
            // An automatic choice takes precedence over the user's stored one.
            get { return _automaticSelectedGraphType ?? base.SelectedGraphType; }
            set
            {
                // Example: automatic A overrides an unavailable user choice B, and picking C
                // clears A and stores C. Picking A, already the effective type, changes nothing.
                if (value == null) return;
                if (SelectedGraphType == value) return;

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
                // The copied type is the one UpdateAvailableGraphTypes proposes first when the
                // user's choice drops out.
                DisplayModel.DisplayType = SelectedGraphType.Type;
            }
        }

        protected override void UpdateSeriesDefaultVisibility(DefaultDepthReport depthReport)
        {
            foreach (var s in depthReport.Series)
            {
                s.Visible = true; //all mineral series visible by default
            }
        }


        protected override void Update(AppState state)
        {
            base.Update(state);

            // The flag is true only when this very instance is the borehole's settings object.
            // Without a borehole id the flag keeps its last value.
            if (boreholeId != null)
            {
                var borehole = AppStateSelectors.GetBorehole(state, projectId, boreholeId);
                _isReportSettingsOpen = borehole.Reports.ShowReportSettings.Object == this;
            }

            RaisePropertyChanged(() => IsReportSettingsOpen);
            RaisePropertyChanged(() => CanShowClusterReportDialogCommand);
            RaisePropertyChanged(() => CanShowStatistics);
            RaisePropertyChanged(() => ShowStatistics);
            RaisePropertyChanged(() => ShowVerticalLines);
        }

        protected override void RefreshGraphDisplay()
        {
            // These depend on the graph state, so they are re-raised before the base redraw.
            RaisePropertyChanged(() => CanShowClusterReportDialogCommand);
            RaisePropertyChanged(() => CanFillReport);

            base.RefreshGraphDisplay();
        }

        private bool _isReportSettingsOpen;

        public override bool IsReportSettingsOpen => _isReportSettingsOpen;

        public override ICommand ShowCreateRGBReportDialogCommand => new MvxCommand(ShowCreateRGBReportDialogCommandHandler);

        private void ShowCreateRGBReportDialogCommandHandler()
        {
            // The factory is resolved from the Mvx container on each use, and the action carries
            // the ids, that factory and this report.
            var reportViewModelFactory = Mvx.Resolve<IReportViewModelFactory>();
            Dispatch(new CreateNewThreeBandReportAction(projectId, boreholeId, reportViewModelFactory, this));
        }
    }
}
