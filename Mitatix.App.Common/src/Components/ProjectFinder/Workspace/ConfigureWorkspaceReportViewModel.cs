/*
 * Edits the title and description of one report in the project's selected workspace, and for
 * spectral reports it also lists the report's series for editing. The constructor reads the
 * project id and selected workspace once from the store. CustomInit must then be called with the
 * report: it copies the report's values into the bound properties and builds the series list.
 * DoneCommand compares the edited values with that report, dispatches a message for each field
 * that differs, and closes the view. Update closes the view whenever the project id or workspace
 * was missing at construction.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Workspace
{
    using System;
    using Mitatix.App.Common.Components.ProjectFinder.Project;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
    using Mitatix.App.Common.Redux;
    using MvvmCross.Core.ViewModels;
    using IXTADOR.Shared.Services.Report;
    using IXTADOR.Shared.Services.Workspace;
    using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
    using System.Collections.ObjectModel;
    using System.Windows.Input;

    public class ConfigureWorkspaceReportViewModel : MvxComponent<AppState>
    {
        private string _projectId;
        private string _title;
        private string _reportDescription;
        private bool _enableSeriesConfig;
        private bool _enableTitleConfig;
        private WorkspaceDTO _workspace;
        private BaseReportViewModel _report;

        public ObservableCollection<EditableSeries> Series { get; } = new ObservableCollection<EditableSeries>();

        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;

                _title = value;
                RaisePropertyChanged(() => DoneCommand);
                RaisePropertyChanged(() => Title);
            }
        }

        public string ReportDescription
        {
            get { return _reportDescription; }
            set
            {
                if (string.Equals(_reportDescription, value, StringComparison.Ordinal))
                    return;

                _reportDescription = value;
                RaisePropertyChanged(() => DoneCommand);
                RaisePropertyChanged(() => ReportDescription);
            }
        }

        public bool EnableSeriesConfig
        {
            get { return _enableSeriesConfig; }
            set
            {
                if (_enableSeriesConfig == value)
                    return;

                _enableSeriesConfig = value;
                RaisePropertyChanged(() => EnableSeriesConfig);
            }
        }

        public bool EnableTitleConfig
        {
            get { return _enableTitleConfig; }
            set
            {
                if (_enableTitleConfig == value)
                    return;

                _enableTitleConfig = value;
                RaisePropertyChanged(() => EnableTitleConfig);
            }
        }

        public ConfigureWorkspaceReportViewModel(IStore<AppState> store) : base(store)
        {
            // A null project id leaves _workspace null too, which makes CustomInit do nothing and
            // makes every Update close the view.
            _projectId = store.State.NavigationState.ProjectId;

            if (_projectId != null)
            {
                var projectState = AppStateSelectors.GetProject(store.State, _projectId);

                // The workspace is read only here, so later changes to the selected workspace in
                // the store do not reach this instance.
                if (projectState?.SelectedWorkspace != null)
                    _workspace = projectState.SelectedWorkspace;
            }
        }

        public void CustomInit(BaseReportViewModel report)
        {
            // Without a project or workspace nothing is copied, no series are built and the flags
            // keep their defaults.
            if (_projectId == null || _workspace == null)
                return;

            _report = report;

            Title = report.Title;
            ReportDescription = report.ReportDescription;

            // Spectral reports enable both series and title editing, and mineral reports enable
            // only the title. Any other report type leaves both flags as they were, which is false
            // on a fresh instance.
            if (report is SpectralReportViewModel)
            {
                EnableSeriesConfig = true;
                EnableTitleConfig = true;
            }
            else if (report is MineralReportViewModel)
            {
                EnableSeriesConfig = false;
                EnableTitleConfig = true;
            }

            if (EnableSeriesConfig)
            {

                foreach (var series in _report.DepthReport.Series)
                {
                    // The lower-cased name is passed as the first EditableSeries argument, while
                    // the workspace lookup on the next line uses the name as given.
                    var workspaceSeries = series.Name.ToLowerInvariant();
                    // The lookup is keyed by series name, sensor title and report name, and its
                    // result goes to EditableSeries unchanged, null included.
                    var configurableSeries = _workspace.GetSeriesOrNull(series.Name, report.SensorTitle, report.ReportName);
                    var seriesRange = series.CalculateAbsoluteRange();
                    // Each series gets this component's Dispatch delegate and the project and
                    // report identifiers it needs to build its own messages.
                    var editThisSeries = new EditableSeries(workspaceSeries, report.InstanceId, report.ReportName, Dispatch, _projectId, report.SensorTitle, series.Name, seriesRange, configurableSeries);

                    Series.Add(editThisSeries);
                }
            }
        }

        protected override void Update(AppState state)
        {
            if (_projectId == null || _workspace == null)
                Close(this);
        }

        public ICommand DoneCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // The != test on strings compares ordinally, so a change of case alone still
                    // dispatches a rename.
                    if (_report.Title != Title)
                        Dispatch(new ChangeReportNameForWorkspaceMessage(_report.InstanceId, Title));

                    if (_report.ReportDescription != ReportDescription)
                        Dispatch(new ChangeReportDescriptionForWorkspaceMessage(_report.InstanceId, ReportDescription));

                    // The view closes even when neither field changed and nothing was dispatched.
                    Close(this);
                });
            }
        }
    }
}
