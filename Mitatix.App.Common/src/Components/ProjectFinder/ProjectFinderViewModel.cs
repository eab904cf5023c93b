/*
 * Presents the project list of an AppState store and routes into a project's boreholes. Update
 * receives each new state and rebuilds _allProjects when the project count changes. When
 * NavigationState carries a project id, it shows the borehole finder instead. FilteredProjects
 * caches a filtered copy that is recomputed only when the filter text or view mode differs from
 * the last run, or a rebuild forces it. OrderedProjects sorts that copy by whichever column header
 * is not unsorted. The _didRoute and _didSelectProject flags keep a single selection or navigation
 * id from pushing the borehole screen more than once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.General.Layout;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.ApplicationLauncher;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using static Mitatix.App.Common.Components.ProjectFinder.Project.BoreholeFinderViewModel;

namespace Mitatix.App.Common.Components.ProjectFinder
{
    public class ProjectFinderViewModel : MvxComponent<AppState>, ILaunchNavigateToProjectHandler, IShowDialogHandler
    {
        private readonly IApplicationLaunchService _applicationLaunchService;

        public LoaderViewModel Loader { get; }

        public ObservableCollection<ProjectDisplayModel> FilteredProjects {
            get {
                // Refiltering happens only when forced or when text or view mode changed since the
                // last read, so repeated binding reads with the same filter, say "ab" twice, reuse
                // the cached collection.
                if (_forceUpdateFilter || _previousProjectFilterText != this.ProjectFilterText || _previousViewMode != this.CurrentViewMode) {
                    _forceUpdateFilter = false;
                    _previousProjectFilterText = this.ProjectFilterText;
                    _previousViewMode = this.CurrentViewMode;
                    // The predicate depends on the view mode, so switching from wrapped list to
                    // details view widens which fields can match the same text.
                    var results = this._allProjects.Filter(this._previousProjectFilterText, GetFilterFunction(_previousViewMode));
                    // The bound ObservableCollection instance is kept, and its contents are
                    // replaced only when ShouldUpdateOrder reports that the results differ.
                    if (this._filteredProjects.ShouldUpdateOrder(results)) {
                        this._filteredProjects.CleanAndAddRange(results);
                    }
                }
                return this._filteredProjects;
            }
        }
        private readonly ObservableCollection<ProjectDisplayModel> _allProjects = new ObservableCollection<ProjectDisplayModel>();
        private readonly ObservableCollection<ProjectDisplayModel> _filteredProjects = new ObservableCollection<ProjectDisplayModel>();
        private String _previousProjectFilterText;
        private ViewMode _previousViewMode;
        private bool _forceUpdateFilter;
        /// <summary>
        /// WrappedList matches on the lowercased name only. DetailsView also matches the creation
        /// date string, country and continent. The date string is compared without lowercasing. Any
        /// other view mode yields a null predicate.
        /// </summary>
        private Func<ProjectDisplayModel, String, bool> GetFilterFunction(ViewMode viewMode) {
            switch (viewMode) {
                case ViewMode.WrappedList: return (project, filterText) => project.Name != null && project.Name.ToLower().Contains(filterText);
                case ViewMode.DetailsView: return (project, filterText) => (
                                                            project.Name != null && project.Name.ToLower().Contains(filterText) ||
                                                            project.CreationDate != null && project.CreationDateString.Contains(filterText) ||
                                                            project.CountryName != null && project.CountryName.ToLower().Contains(filterText) ||
                                                            project.Continent != null && project.Continent.ToLower().Contains(filterText)
                                                            );
                default: return null;
            }
        }
        public IEnumerable<ProjectDisplayModel> Projects => FilteredProjects;
        public bool HasFilteredResults => FilteredProjects.Count > 0;
        public bool HasResults => _allProjects.Count > 0;
        /// <summary>
        /// The getter always returns null, so the view keeps no lingering selection and picking the
        /// same row again still reaches the setter.
        /// </summary>
        public ProjectDisplayModel SelectedProject {
            get { return null; }
            set {
                if (Equals(SelectedProject, value)) {
                    return;
                }
                if (value == null) return;
                // Once a project is picked, further picks are ignored until Update handles the
                // resulting navigation id and resets this flag.
                if (_didSelectProject) return;

                _didSelectProject = true;
                this.Navigate(value.Project);
                RaisePropertyChanged(() => SelectedProject);
            }
        }

        private String _projectFilterText = "";

        /// <summary>
        /// All six headers share HandleOrderBy as their callback, and each maps to the property its
        /// column sorts by.
        /// </summary>
        public ProjectFinderViewModel(IStore<AppState> store, IApplicationLaunchService applicationLaunchService) : base(store) {
            _applicationLaunchService = applicationLaunchService;
            this.Loader = new LoaderViewModel(LoadProjects) {
                LoadingMessage = "Loading Projects...",
                NoResultsMessage = "You do not have any projects."
            };
            NameHeader = new SortHeaderModel(HandleOrderBy);
            ContinentHeader = new SortHeaderModel(HandleOrderBy);
            CountryHeader = new SortHeaderModel(HandleOrderBy);
            CreationDateHeader = new SortHeaderModel(HandleOrderBy);
            BoreholeCountHeader = new SortHeaderModel(HandleOrderBy);
            BoxCountHeader = new SortHeaderModel(HandleOrderBy);

            _columns = new Dictionary<SortHeaderModel, OrderByProperties<ProjectDisplayModel>> {
                { NameHeader, new OrderByProperties<ProjectDisplayModel>(x => x.Name) },
                { ContinentHeader, new OrderByProperties<ProjectDisplayModel>(x => x.Continent) },
                { CountryHeader, new OrderByProperties<ProjectDisplayModel>(x => x.CountryName) },
                { CreationDateHeader, new OrderByProperties<ProjectDisplayModel>(x => x.CreationDate) },
                { BoreholeCountHeader, new OrderByProperties<ProjectDisplayModel>(x => x.BoreholeCount) },
                { BoxCountHeader, new OrderByProperties<ProjectDisplayModel>(x => x.BoxCount) },
            };

            // This runs last so that any HandleOrderBy call it triggers finds _columns already
            // filled, since that handler iterates the dictionary.
            this.NameHeader.OrderBy.Execute(null);
        }

        private ViewMode currentViewMode = ViewMode.WrappedList;
        public ViewMode CurrentViewMode {
            get { return this.currentViewMode; }
            set {
                if (this.currentViewMode == value)
                    return;

                this.currentViewMode = value;

                // FilteredProjects is raised first because its getter sees the view mode differ
                // from _previousViewMode and refilters. The dependent lists then read the fresh
                // result.
                RaisePropertyChanged(() => FilteredProjects);
                RaisePropertyChanged(() => Projects);
                RaisePropertyChanged(() => HasFilteredResults);
                RaisePropertyChanged(() => OrderedProjects);

                RaisePropertyChanged(() => CurrentViewMode);
            }
        }

        private Boolean isViewOptionsOpen;
        public Boolean IsViewOptionsOpen {
            get { return this.isViewOptionsOpen; }
            set {
                if (isViewOptionsOpen == value) {
                    return;
                }
                isViewOptionsOpen = value;
                RaisePropertyChanged(() => IsViewOptionsOpen);
            }
        }

        private void LoadProjects() {
            Dispatch(ActionsCreator.LoadProjects());
        }

        /// <summary>
        /// Start requests the project load and then passes this view model to the launch service as
        /// the handler for its navigating dialog.
        /// </summary>
        public override void Start() {
            base.Start();
            this.LoadProjects();
            _applicationLaunchService.ShowNavigatingDialog(this);
        }

        protected override void Update(AppState state) {
            // _didRoute is set before the lookup so that updates arriving during navigation do not
            // push the borehole screen twice.
            if (state.NavigationState.ProjectId != null && !_didRoute) {
                _didRoute = true;
                _didSelectProject = false;
                var project = state.GetProject(state.NavigationState.ProjectId);
                if (project == null) {
                    // Resetting the flag lets a later state, once the project is loaded, retry the
                    // navigation.
                    _didRoute = false; //project has not been loaded completly
                    return;
                }

                var navParam = new BoreholeNavigation() { ProjectName = project.Name, ProjectId = project._id };
                this.ShowViewModel<BoreholeFinderViewModel>(navParam);

                // Returning here skips rebuilding the list while the app is navigating away.
                return;
            }

            // A null ProjectsById is treated as no projects, so the empty branch below runs.
            List<ProjectState> projectStates = (state.Projects.ProjectsById?.Values.ToList() ?? new List<ProjectState>());

            if (projectStates.Any()) {
                // The list is rebuilt only when the count changes. With 3 projects in the store
                // and 3 display models already built, a state change keeps the existing models.
                if (projectStates.Count != this._allProjects.Count) {
                    this.Loader.IsEmpty = false;
                    this.Loader.IsLoading = false;
                    this.Loader.ErrorMessage = null;

                    this._allProjects.Clear();
                    foreach (var result in projectStates.OrderBy(x => x.Name)) {
                        var displayModel = new ProjectDisplayModel(result);
                        this._allProjects.Add(displayModel);
                    }
                    // The filter text and view mode are unchanged here, so without forcing,
                    // FilteredProjects would return its cached, stale contents.
                    _forceUpdateFilter = true;
                    this.RaisePropertyChanged(() => FilteredProjects);
                    this.RaisePropertyChanged(() => OrderedProjects);
                    this.RaisePropertyChanged(() => Projects);
                    this.RaisePropertyChanged(() => HasResults);
                    this.RaisePropertyChanged(() => HasFilteredResults);
                }

                // This runs on every update that has projects, handing this view model to the
                // launch service as its navigation handler.
                NavigateToProjecteOnLaunch();
            }
            else {

                // With no projects, the loader reports loading while a fetch runs and shows the
                // store's error message. It reports empty only when neither loading nor an error
                // applies.
                this.Loader.IsLoading = state.Projects.IsFetching;
                this.Loader.ErrorMessage = state.Projects.ErrorMessage;
                this.Loader.IsEmpty = !this.Loader.IsLoading && !Loader.HasError;

                this._allProjects.Clear();
                _forceUpdateFilter = true;
                this.RaisePropertyChanged(() => FilteredProjects);
                this.RaisePropertyChanged(() => OrderedProjects);
                this.RaisePropertyChanged(() => Projects);
                this.RaisePropertyChanged(() => HasResults);
                this.RaisePropertyChanged(() => HasFilteredResults);
            }
        }
        private void NavigateToProjecteOnLaunch() {
            _applicationLaunchService.NavigateToProject(this);
        }

        private void Navigate(ProjectState project) {
            Dispatch(ActionsCreator.SelectProject(project._id, project.ClientId));
        }

        /// <summary>
        /// Clearing _didRoute lets a navigation id be routed again after returning to this screen.
        /// Each shown project then refreshes its detail properties.
        /// </summary>
        public override void OnResume() {
            _didRoute = false;
            base.OnResume();
            this.Projects.ForEach(x => {
                x.NotifyDetailPropertiesChanged();
            });
        }

        #region ViewMode
        public ICommand ShowWrappedListCommand {
            // Each read of the property builds a new command instance.
            get { return new MvxCommand(this.ShowWrappedList); }
        }

        public ICommand ShowDetailsViewCommand {
            get { return new MvxCommand(this.ShowDetailsView); }
        }

        private void ShowWrappedList() {
            this.CurrentViewMode = ViewMode.WrappedList;
            this.IsViewOptionsOpen = false;
        }

        private void ShowDetailsView() {
            this.CurrentViewMode = ViewMode.DetailsView;
            this.IsViewOptionsOpen = false;
            // This is raised again after the view-mode setter, so the ordered list is re-read once
            // the details view is active.
            RaisePropertyChanged(() => OrderedProjects);
        }
        #endregion

        #region Refresh
        public ICommand RefreshCommand {
            get { return new MvxCommand(this.Refresh); }
        }

        private void Refresh() {
            // Refresh dispatches the same load action as Start, and the store's next state arrives
            // through Update.
            this.LoadProjects();
            this.IsViewOptionsOpen = false;
        }
        #endregion

        #region Sort
        bool _didRoute = false;
        bool _didSelectProject = false;
        public KeyValuePair<SortHeaderModel, OrderByProperties<ProjectDisplayModel>> CurrentSortHeader {
            get {
                // This picks the first column whose header is not unsorted. If every header is
                // unsorted, the result is the default pair with a null key.
                return _columns.FirstOrDefault(x => x.Key.Unsorted == false);
            }
        }
        public SortHeaderModel NameHeader { get; }
        public SortHeaderModel ContinentHeader { get; }
        public SortHeaderModel CountryHeader { get; }
        public SortHeaderModel CreationDateHeader { get; }
        public SortHeaderModel BoreholeCountHeader { get; }
        public SortHeaderModel BoxCountHeader { get; }

        private void ClearAllSortHeadersExcept(SortHeaderModel sort) {
            _columns.ForEach(x => {
                // Every header except the sender is cleared, leaving the sender as the one
                // CurrentSortHeader finds.
                if (x.Key != sort) x.Key.Clear();
            });
        }

        private Dictionary<SortHeaderModel, OrderByProperties<ProjectDisplayModel>> _columns;
        private readonly ObservableCollection<ProjectDisplayModel> _orderedProjects = new ObservableCollection<ProjectDisplayModel>();

        /// <summary>
        /// The filtered projects are sorted by the current header's property, descending when that
        /// header says so. The result is copied into _orderedProjects only when ShouldUpdateOrder
        /// reports a difference.
        /// </summary>
        public IEnumerable<ProjectDisplayModel> OrderedProjects {
            get {
                IOrderedEnumerable<ProjectDisplayModel> results = null;
                if (CurrentSortHeader.Key.IsDescending) {
                    results = this.FilteredProjects.OrderByDescending(SortProjectsBasedOnCurrentSortHeader);
                }
                else {
                    results = this.FilteredProjects.OrderBy(SortProjectsBasedOnCurrentSortHeader);
                }
                if (_orderedProjects.ShouldUpdateOrder(results)) {
                    _orderedProjects.CleanAndAddRange(results);
                }

                return this._orderedProjects;
            }
        }
        private object SortProjectsBasedOnCurrentSortHeader(ProjectDisplayModel model) {
            // The key selector looks up CurrentSortHeader again for every element it is asked to
            // key.
            return CurrentSortHeader.Value.SortProperty(model);
        }

        private void HandleOrderBy(SortHeaderModel sender, bool ascending) {
            ClearAllSortHeadersExcept(sender);
            // Raising OrderedProjects makes the view re-read the getter, which re-sorts by the
            // newly active header.
            RaisePropertyChanged(() => OrderedProjects);
        }
        #endregion

        #region ProjectFilter
        public ICommand ClearProjectFilterTextCommand {
            // Clearing goes through the setter, so the dependent lists are refiltered just as when
            // typing.
            get { return new MvxCommand(() => { this.ProjectFilterText = ""; }); }
        }

        public String ProjectFilterText {
            get { return this._projectFilterText; }
            set {
                // Equal text returns early, so no refilter or change notifications are raised.
                if (_projectFilterText == value) {
                    return;
                }
                this._projectFilterText = value;
                // The FilteredProjects getter compares the new text with
                // _previousProjectFilterText and refilters. The other three lists depend on its
                // result.
                RaisePropertyChanged(() => FilteredProjects);
                RaisePropertyChanged(() => Projects);
                RaisePropertyChanged(() => HasFilteredResults);
                RaisePropertyChanged(() => OrderedProjects);

                RaisePropertyChanged(() => ProjectFilterText);
            }
        }
        #endregion

    }
}
