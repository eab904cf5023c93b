/*
 * Presents the workspaces saved on the project selected in navigation state, and closes itself
 * when no project id is set, the project cannot be found, or the project has no workspaces. Each
 * store update refreshes the project and the workspace list, keeps the current selection, and
 * selects the first workspace only when nothing is selected yet. Changing SelectedWorkspace
 * rebuilds the Layers, Reports and CoreLogs collections. For display titles, the layer and report
 * lookups search the project's boreholes for a matching image product or report file.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    public class WorkspaceInformationViewModel : MvxComponent<AppState>
    {
        public WorkspaceInformationViewModel(IStore<AppState> store)
            : base(store)
        {
        }

        /// <summary>
        /// Called with each new state; the three guard checks each close the view and stop before
        /// any property is touched.
        /// </summary>
        protected override void Update(AppState state)
        {
            if (state.NavigationState.ProjectId == null)
            {
                Close(this);
                return;
            }

            _project = AppStateSelectors.GetProject(state, state.NavigationState.ProjectId);
            if (_project == null)
            {
                Close(this);
                return;
            }

            if (_project.Workspaces?.Any() != true)
            {
                Close(this);
                return;
            }

            Workspaces = _project.Workspaces;
            // The null-coalescing keeps an earlier choice across later updates, so only the first
            // successful update selects a workspace.
            SelectedWorkspace = SelectedWorkspace ?? _project.Workspaces.FirstOrDefault();
        }

        #region Properties

        private ProjectState project;
        private WorkspaceDTO selectedWorkspace;
        private IEnumerable<WorkspaceLayerInfo> layers;
        private IEnumerable<WorkspaceReportInfo> reports;
        private IEnumerable<WorkspaceCoreLogInfo> coreLogs;
        private IEnumerable<WorkspaceDTO> WorkspacesBackingField = Enumerable.Empty<WorkspaceDTO>();

        /// <summary>
        /// The Title change is raised along with this property because Title is read from the
        /// project's Name.
        /// </summary>
        private ProjectState _project
        {
            get => project;
            set
            {
                if (Equals(project, value))
                {
                    return;
                }

                project = value;
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => _project);
            }
        }

        /// <summary>
        /// A new command is built on every read; it closes the view the same way the guards in
        /// Update do.
        /// </summary>
        public System.Windows.Input.ICommand DoneCommand => new MvxCommand(() => Close(this));

        public IEnumerable<WorkspaceDTO> Workspaces
        {
            get => WorkspacesBackingField;
            set
            {
                if (Equals(WorkspacesBackingField, value))
                {
                    return;
                }

                WorkspacesBackingField = value;
                RaisePropertyChanged(() => Workspaces);
            }
        }

        public IEnumerable<WorkspaceLayerInfo> Layers
        {
            get => layers;
            set
            {
                if (Equals(layers, value))
                {
                    return;
                }

                layers = value;
                RaisePropertyChanged(() => Layers);
            }
        }

        public IEnumerable<WorkspaceReportInfo> Reports
        {
            get => reports;
            set
            {
                if (Equals(reports, value))
                {
                    return;
                }

                reports = value;
                RaisePropertyChanged(() => Reports);
            }
        }

        public IEnumerable<WorkspaceCoreLogInfo> CoreLogs
        {
            get => coreLogs;
            set
            {
                if (Equals(coreLogs, value))
                {
                    return;
                }

                coreLogs = value;
                RaisePropertyChanged(() => CoreLogs);
            }
        }

        public string Title => _project?.Name;

        /// <summary>
        /// The derived lists are rebuilt only when the selection really changes, and a null
        /// selection clears all three to empty sequences, never to null.
        /// </summary>
        public WorkspaceDTO SelectedWorkspace
        {
            get => selectedWorkspace;
            set
            {
                if (Equals(selectedWorkspace, value))
                {
                    return;
                }

                selectedWorkspace = value;
                RaisePropertyChanged(() => SelectedWorkspace);

                if (selectedWorkspace == null)
                {
                    Layers = Enumerable.Empty<WorkspaceLayerInfo>();
                    Reports = Enumerable.Empty<WorkspaceReportInfo>();
                    CoreLogs = Enumerable.Empty<WorkspaceCoreLogInfo>();
                }
                else
                {
                    // Layers are listed with the highest Order first. A layer without its own
                    // Title gets one from FindProductTitle. These LINQ queries are deferred:
                    // titles and report names are computed when the view enumerates them, using
                    // _project as it is at that moment.
                    Layers = selectedWorkspace.Layers?
                        .OrderByDescending(x => x.Order)
                        .Select(x => new WorkspaceLayerInfo(x.UniqueId, x.Title ?? FindProductTitle(_project, x))
                        {
                            IsVisible = x.Visible
                        }) ?? Enumerable.Empty<WorkspaceLayerInfo>();

                    // A graph whose report name cannot be found is shown as "Undefined".
                    Reports = selectedWorkspace.Graphs?
                        .Select(x => new WorkspaceReportInfo(FindReportName(x) ?? "Undefined", x.Interval, x.SelectedSeries))
                        ?? Enumerable.Empty<WorkspaceReportInfo>();

                    CoreLogs = selectedWorkspace.CoreLogs?
                        .Select(x => new WorkspaceCoreLogInfo(x.CoreLogName))
                        ?? Enumerable.Empty<WorkspaceCoreLogInfo>();
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A found product with AliasName null, Name "P1" and SensorName "S1" gives "P1 (S1)". When
        /// no product matches, the layer's Sensor and ProductId are used instead.
        /// </summary>
        private string FindProductTitle(ProjectState project, WorkspaceLayer workspaceLayer)
        {
            var product = FindProduct(project, workspaceLayer);
            return product != null ? $"{product.AliasName ?? product.Name} ({product.SensorName})" : $"{workspaceLayer.Sensor}: Product {workspaceLayer.ProductId}";
        }

        /// <summary>
        /// Searches depth-first through boreholes, sensors, sections and sub-sections, and returns
        /// the first sub-section whose UniqueId equals the layer's. Null boreholes and null child
        /// collections are skipped, but project.Boreholes itself must not be null.
        /// </summary>
        private IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSubSection FindProduct(ProjectState project, WorkspaceLayer workspaceLayer)
        {
            foreach (var borehole in project.Boreholes.Values)
            {
                var sensors = borehole?.ImageProducts?.Sensors;
                foreach (var sensor in sensors ?? Enumerable.Empty<IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSensor>())
                {
                    var sections = sensor.Sections;
                    foreach (var section in sections ?? Enumerable.Empty<IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSection>())
                    {
                        var subSections = section.SubSections;
                        foreach (var subSection in subSections ?? Enumerable.Empty<IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSubSection>())
                        {
                            if (subSection.UniqueId == workspaceLayer.UniqueId)
                            {
                                return subSection;
                            }
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Walks the boreholes and categories in order. Within one category, it gathers the file
        /// groups of all reports whose file matches the workspace report's sensor and file type,
        /// and returns a name as soon as that category gathers any match. It returns null when no
        /// category matches.
        /// </summary>
        private string FindReportName(WorkspaceReport workspaceReport)
        {
            foreach (var borehole in _project.Boreholes.Values)
            {
                var categories = borehole.Reports.Categories;
                foreach (var category in categories)
                {
                    // The list is recreated per category, so matches from one category are never
                    // mixed with those of another.
                    var reports = new List<IXTADOR.Shared.Services.Report.DataTransferObjects.BoreholeReportModel>();
                    foreach (var report in category.Reports)
                    {
                        foreach (var interval in report.Intervals)
                        {
                            // FileTypeId is compared as text because the workspace report stores
                            // it as a string.
                            reports.AddRange(interval.ReportFileGroups.Where(x => x.File?.SensorId == (int)workspaceReport.Sensor && x.File?.FileTypeId.ToString() == workspaceReport.FileTypeId));
                            foreach (var fileGroup in interval.ReportFileGroups)
                            {
                                // Runs after the AddRange above, but the gathered entries are the
                                // same objects, so they also receive their interval here before
                                // the grouping reads it.
                                fileGroup.Interval = interval.Interval;
                            }

                        }

                        if (reports.Count > 0)
                        {
                            // Only the first group, in order of first appearance, is ever
                            // examined, because the loop returns in its first pass.
                            foreach (var reportGroup in reports.GroupBy(x => x.ReportSensorName))
                            {
                                // Prefers the entry whose Interval is 153; otherwise the entry
                                // with the lowest Interval. Every entry in the group shares the
                                // same ReportSensorName, which is the group key, so the choice
                                // does not change the returned name.
                                var reportModel = reportGroup.FirstOrDefault(x => x.Interval == 153);
                                if (reportModel == null)
                                {
                                    reportModel = reportGroup.OrderBy(x => x.Interval).FirstOrDefault();
                                }

                                return reportModel.ReportSensorName;
                            }
                        }
                    }
                }
            }

            return null;
        }
        #endregion
        #region Models

        /// <summary>
        /// One row in the layer list; IsVisible also drives the wording of its tooltip.
        /// </summary>
        public class WorkspaceLayerInfo : MvxNotifyPropertyChanged
        {
            private string uniqueId;
            private string title;
            private bool isVisible;

            public WorkspaceLayerInfo(string id, string title)
            {
                UniqueId = id;
                Title = title;
            }

            public string UniqueId
            {
                get => uniqueId;
                set
                {
                    if (Equals(uniqueId, value))
                    {
                        return;
                    }

                    uniqueId = value;
                    RaisePropertyChanged(() => UniqueId);
                }
            }

            public string Title
            {
                get => title;
                set
                {
                    if (Equals(title, value))
                    {
                        return;
                    }

                    title = value;
                    RaisePropertyChanged(() => Title);
                }
            }

            public bool IsVisible
            {
                get => isVisible;
                set
                {
                    if (isVisible == value)
                    {
                        return;
                    }

                    isVisible = value;
                    // Both notifications are needed because VisibilityToolTip is computed from
                    // IsVisible and has no setter of its own.
                    RaisePropertyChanged(() => VisibilityToolTip);
                    RaisePropertyChanged(() => IsVisible);
                }
            }

            public string VisibilityToolTip => IsVisible
                ? "This layer is loaded and visible when the workspace is opened."
                : "This layer is selectable when the workspace is opened, but it is not loaded automatically.";
        }

        /// <summary>
        /// The tooltip is fixed once in the constructor from the interval and series.
        /// </summary>
        public class WorkspaceReportInfo : MvxNotifyPropertyChanged
        {
            private string tooltip;

            /// <summary>
            /// Example: interval 2.5 with series "A" gives "Interval: 2.50      Series: A". No
            /// interval with series "A" gives "Series: A". Neither leaves Tooltip null, so
            /// HasTooltip is false.
            /// </summary>
            public WorkspaceReportInfo(string displayName, double? interval, string series)
            {
                Title = displayName;

                if (interval.HasValue)
                {
                    Tooltip = "Interval: " + interval.Value.ToString("0.00");
                    if (string.IsNullOrWhiteSpace(series) == false)
                    {
                        Tooltip += "      Series: " + series;
                    }
                }
                else if (string.IsNullOrWhiteSpace(series) == false)
                {
                    Tooltip = "Series: " + series;
                }
            }

            public string Title { get; }

            public string Tooltip
            {
                get => tooltip;
                private set
                {
                    if (Equals(tooltip, value))
                    {
                        return;
                    }

                    tooltip = value;
                    // HasTooltip is raised too because it is derived from Tooltip.
                    RaisePropertyChanged(() => HasTooltip);
                    RaisePropertyChanged(() => Tooltip);
                }
            }

            public bool HasTooltip => !string.IsNullOrWhiteSpace(Tooltip);
        }

        /// <summary>
        /// Holds only a name and raises no change notifications, since its Title cannot change
        /// after construction.
        /// </summary>
        public class WorkspaceCoreLogInfo
        {
            public WorkspaceCoreLogInfo(string title)
            {
                Title = title;
            }

            public string Title { get; }
        }

        #endregion
    }
}
