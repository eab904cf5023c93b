/*
 * Keeps the annotation configuration panel in step with the store. Update reads the current
 * project and borehole from navigation state and rebuilds two lists from the project's annotation
 * group definitions, but only when the annotation or workspace markers report a change.
 * Definitions that have an instance state on the current borehole appear in AnnotationGroups as
 * AnnotationGroupDisplayModel objects; these are cached by definition id and updated in place on
 * later passes. The remaining definitions are rebuilt from scratch into AvailableAnnotationGroups.
 * The cache and AnnotationGroups must stay paired, since items leave the collection by being
 * looked up in the cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using IXTADOR.Shared.Services.Mineral;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using Mitatix.App.Common.ViewModels.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using MvvmCross.Platform.Core;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.General.Factories;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using MvvmCross.Platform;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation
{
    public class AnnotationConfigureViewModel : MvxComponent<AppState>, IActionableViewModel
    {
        private Action _actionsChanged;
        private LoaderViewModel _loader;
        private string _status;

        public Action ActionsChanged
        {
            get { return _actionsChanged; }
            set
            {
                if (Equals(_actionsChanged, value))
                    return;

                _actionsChanged = value;
                RaisePropertyChanged(() => ActionsChanged);
            }
        }

        public bool StaysOpen
        {
            get
            {
                return true;
            }
        }

        public ObservableCollection<IGroupDisplayModel> AnnotationGroups
        {
            get { return _annotationGroups; }
            set
            {
                if (Equals(_annotationGroups, value))
                    return;

                _annotationGroups = value;
                RaisePropertyChanged(() => AnnotationGroups);
            }
        }

        public ObservableCollection<AvailableAnnotationGroupDisplayModel> AvailableAnnotationGroups
        {
            get { return _availableAnnotationGroups; }
            set
            {
                if (Equals(_availableAnnotationGroups, value))
                    return;

                _availableAnnotationGroups = value;
                RaisePropertyChanged(() => AvailableAnnotationGroups);
            }
        }

        /// <summary>
        /// Filled by the constructor with the CREATE action; the property is get-only, so the
        /// collection object itself never changes.
        /// </summary>
        public ObservableCollection<object> MainActions { get; } = new ObservableCollection<object>();

        public ObservableCollection<object> CollapsedActions { get; } = new ObservableCollection<object>();

        public LoaderViewModel Loader
        {
            get { return _loader; }
            set
            {
                if (Equals(_loader, value))
                    return;

                _loader = value;
                RaisePropertyChanged(() => Loader);
            }
        }

        /// <summary>
        /// Null while at least one group is shown; otherwise holds the empty-project message set at
        /// the end of Update.
        /// </summary>
        public string Status
        {
            get { return _status; }
            set
            {
                if (string.Equals(_status, value))
                    return;

                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        /// <summary>
        /// Runs with each new store state. It returns before touching any list when the project is
        /// unknown, the borehole is not in the project, or its entry is null, and in those cases
        /// Status keeps its previous value.
        /// </summary>
        protected override void Update(AppState state)
        {
            _projectId = state.NavigationState.ProjectId;
            _boreholeId = state.NavigationState.BoreholeId;

            var projectState = state.GetProject(_projectId);
            if (projectState == null || !projectState.Boreholes.ContainsKey(_boreholeId))
                return;

            var boreholeState = projectState.Boreholes[_boreholeId];
            if (boreholeState == null)
                return;

            // Each marker is checked under its own key string; only the annotation and workspace
            // results decide whether the lists are rebuilt below.
            var annotationsUpdated = DidChange(state.AnnotationState.LastUpdated, "annotationState");
            var workspacesUpdated = DidChange(projectState.WorkspacesChanged, "workspaceState");
            var reportUpdated = DidChange(boreholeState.Reports?.LastUpdated, "reportsUpdated");
            var reportsChanged = reportUpdated || DidChange(boreholeState.Reports?.ChangedDate, "reportsChanged");

            if (annotationsUpdated || workspacesUpdated)
            {
                // If annotations were never loaded for this project or for this borehole, the pass
                // stops here and Status is not recalculated.
                if (!state.AnnotationState.ProjectAnnotationStates.ContainsKey(_projectId))
                    return;

                var projectAnnotationState = state.AnnotationState.ProjectAnnotationStates[_projectId];

                if (!projectAnnotationState.BoreholeAnnotationStates.ContainsKey(_boreholeId))
                    return;

                var state2 = projectAnnotationState.BoreholeAnnotationStates[_boreholeId];

                #region Remove old items
                // Cached display models carry the borehole they were built for, so they are
                // dropped when the borehole changes.
                if (_cachedBoreholeId != _boreholeId)
                {
                    foreach (var cachedItem in _annotationGroupCache.Values)
                        AnnotationGroups.Remove(cachedItem);
                    _annotationGroupCache.Clear();
                    _cachedBoreholeId = _boreholeId;
                }

                // ToList copies the values first, because removing from the dictionary while
                // enumerating its Values would throw. A cached group whose definition id no longer
                // has an instance state on this borehole is taken out of both the cache and the
                // visible list.
                foreach (var existingItem in _annotationGroupCache.Values.ToList())
                {
                    if (!(state2.AnnotationGroupInstanceStates.Any(x => x.Key == existingItem.Id)))
                    {
                        _annotationGroupCache.Remove(existingItem.Id);
                        AnnotationGroups.Remove(existingItem);
                    }
                }
                #endregion

                // Available groups are not cached: every qualifying pass clears them and rebuilds
                // them with new AvailableAnnotationGroupDisplayModel objects.
                AvailableAnnotationGroups.Clear();

                // True whenever any group is being annotated, meaning CurrentlyAnnotating has an
                // id; the per-definition isAnnotating below marks which group it is.
                IsAnnotating = state.AnnotationState.CurrentlyAnnotating?._id != null;
                
                var _doNotAffectDuringRefresh = projectAnnotationState.AnnotationGroupDefinitions;

                foreach (var annotationGroupDefinition in _doNotAffectDuringRefresh)
                {
                    var isAnnotating = annotationGroupDefinition._id == state.AnnotationState.CurrentlyAnnotating?._id;
                    // A definition is the cross report or the boundary layer when its id equals
                    // the ProviderId configured on the selected workspace; both flags are false
                    // when no workspace is selected.
                    var isCrossReport = projectState?.SelectedWorkspace?.CrossReport?.ProviderId == annotationGroupDefinition._id;
                    var isBoundaryLayer = projectState?.SelectedWorkspace?.BoundaryLayerConfig?.ProviderId == annotationGroupDefinition._id;

                    // Definitions with an instance state on this borehole are shown as active
                    // groups; all others are offered as available.
                    if (state2.AnnotationGroupInstanceStates.ContainsKey(annotationGroupDefinition._id))
                    {
                        var annotationGroupInstanceState = state2.AnnotationGroupInstanceStates[annotationGroupDefinition._id];

                        if (!_annotationGroupCache.ContainsKey(annotationGroupDefinition._id))
                        {
                            // First sighting of this definition id: the display model is created,
                            // added to the visible list and cached, so later passes update it
                            // instead of adding a duplicate.
                            var annotationGroupDisplayModel = new AnnotationGroupDisplayModel(Store, true, isCrossReport, isAnnotating, annotationGroupDefinition, _boreholeId, ShowDialog, _mineralColorResolverFactory.GetResolver(_projectId))
                            {
                                IsVisibleAsLayer = isBoundaryLayer
                            };
                            
                            AnnotationGroups.Add(annotationGroupDisplayModel);
                            
                            _annotationGroupCache[annotationGroupDefinition._id] = annotationGroupDisplayModel;
                            annotationGroupDisplayModel.HasPublished = annotationGroupInstanceState.Instance.HasPublished;
                            annotationGroupDisplayModel.HasUnpublishedChanges = annotationGroupInstanceState.Instance.HasUnpublishedChanges;
                            // True when both flags agree. With nothing being annotated both are
                            // false, so every group gets true; while group A is annotated, only A
                            // (true == true) gets true and every other group (true vs false) gets
                            // false.
                            annotationGroupDisplayModel.CanChangeVisibility = (IsAnnotating == isAnnotating);
                        }
                        else
                        {
                            var annotationGroupDisplayModel = _annotationGroupCache[annotationGroupDefinition._id];

                            // A cached model is refreshed from the current definition and flags
                            // rather than recreated, so the same object stays in AnnotationGroups.
                            annotationGroupDisplayModel.UpdateState(annotationGroupDefinition, isCrossReport, isBoundaryLayer, isAnnotating);
                            annotationGroupDisplayModel.HasPublished = annotationGroupInstanceState.Instance.HasPublished;
                            annotationGroupDisplayModel.HasUnpublishedChanges = annotationGroupInstanceState.Instance.HasUnpublishedChanges;
                            annotationGroupDisplayModel.CanChangeVisibility = (IsAnnotating == isAnnotating);
                        }
                    }
                    else
                    {
                        AvailableAnnotationGroups.Add(new AvailableAnnotationGroupDisplayModel(Store, annotationGroupDefinition, _boreholeId, ShowDialog));
                    }
                }
            }
            // Reached after every pass that gets past the checks above, rebuilt or not, so it
            // reflects whatever AnnotationGroups holds at that moment.
            Status = AnnotationGroups.Any() ? null : "This project does not have any logs.";
        }

        private ObservableCollection<IGroupDisplayModel> _annotationGroups = new ObservableCollection<IGroupDisplayModel>();
        private ObservableCollection<AvailableAnnotationGroupDisplayModel> _availableAnnotationGroups = new ObservableCollection<AvailableAnnotationGroupDisplayModel>();
        /// <summary>
        /// Maps annotation group definition id to the display model shown for it; entries belong to
        /// the borehole in _cachedBoreholeId.
        /// </summary>
        private readonly Dictionary<string, AnnotationGroupDisplayModel> _annotationGroupCache = new Dictionary<string, AnnotationGroupDisplayModel>();
        
        /// <summary>
        /// The CREATE command reads _projectId when it runs, not when it is built, so it targets
        /// the project from the latest Update; before any Update that id is null.
        /// </summary>
        public AnnotationConfigureViewModel(IStore<AppState> store, IMineralColorResolverFactory mineralColorResolverFactory) : base(store)
        {
            _mineralColorResolverFactory = mineralColorResolverFactory;
            Loader = new LoaderViewModel(null) { IsLoading = false };
            
            MainActions.Add(new ActionViewModel { Name = "CREATE", IsEnabled = true, IsPrimary = true, Command = new MvxCommand(() => {
                
                var mineralColorResolver = mineralColorResolverFactory.GetResolver(_projectId);
                var viewModel = new CreateAnnotationTypeViewModel(null, _projectId, mineralColorResolver, Store);
                ShowDialog(viewModel);
            }) });
        }

        private bool _isAnnotating;
        private readonly IMineralColorResolverFactory _mineralColorResolverFactory;
        public bool IsAnnotating
        {
            get { return _isAnnotating; }
            set
            {
                if (_isAnnotating == value)
                    return;
                
                _isAnnotating = value;
                RaisePropertyChanged(() => IsAnnotating);
            }
        }
        
        private string _projectId;
        private string _boreholeId;
        /// <summary>
        /// Borehole the cache was built for. It starts null, so the first Update with a non-null
        /// borehole clears the empty cache and records that borehole.
        /// </summary>
        private string _cachedBoreholeId;
    }
}
