/*
 * Drives a side panel with two lists: the minerals already mapped to the selected spectral
 * classification filter (ExistingMinerals), and the minerals that can still be added
 * (AvailableMinerals). Update reads the mineral catalogues, class mappings and project mineral
 * groups from AppState, and rebuilds its cached lists only when their LastUpdated markers change.
 * Edits to SearchText go through a one-second debouncer. Its callback filters the cached
 * _mineralGroups on a background task inside SearchTracker, whose event drives IsSearching. Mouse
 * handlers set selection flags on the available items, while moves between the lists dispatch
 * actions and also patch AvailableMinerals locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mitatix.App.Common.Redux;
using JetBrains.Annotations;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Selectors;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Utilities;
using MvvmCross.Core.ViewModels;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification
{
    public class ClassificationMineralGroupSidePanelViewModel : MvxComponent<AppState>, IDisposable
    {
        /// <summary>
        /// Raw catalogue lists copied from MineralState whenever its LastUpdated marker changes;
        /// they feed GenerateMineralGroups.
        /// </summary>
        private IReadOnlyCollection<MineralGroup> _originalMineralGroups;
        private IReadOnlyCollection<Mineral> _originalMinerals;
        /// <summary>
        /// Distinct, non-class minerals drawn from mapping groups that can classify; empty until
        /// the first mapping change is seen.
        /// </summary>
        IEnumerable<MineralGroup> _allClassificationMappings = Enumerable.Empty<MineralGroup>();
        /// <summary>
        /// Search source: every catalogue mineral and custom group, with the project's own entry
        /// (and so its current colour) substituted where titles match. It stays null until Update
        /// first rebuilds it.
        /// </summary>
        List<IMineralColour> _mineralGroups;
        /// <summary>
        /// Union of project mineral groups and mapped minerals; used as the fallback result for
        /// short searches and as the colour source for _mineralGroups.
        /// </summary>
        List<IMineralColour> _allMineralsInProject;
        readonly DebounceUtility<string> _populateMineralsDebouncer;
        readonly SearchTracker _searchTracker;

        readonly IMvxViewModelLoader _viewModelLoader;

        /// <summary>
        /// Project-level mineral groups taken from project state; the first input to
        /// GenerateAllMineralsInProject.
        /// </summary>
        List<EditableUsedMineralGroupModel> _projectMinerals = new List<EditableUsedMineralGroupModel>();
        MvxObservableCollection<EditableMineralClassMappingDisplay> _existingMinerals = new MvxObservableCollection<EditableMineralClassMappingDisplay>();
        public MvxObservableCollection<EditableMineralClassMappingDisplay> ExistingMinerals
        {
            get { return _existingMinerals; }
            set
            {
                if (Equals(_existingMinerals, value)) return;
                _existingMinerals = value;
                RaisePropertyChanged(() => ExistingMinerals);
            }
        }

        MvxObservableCollection<DisplayMineralGroup> _availableMinerals = new MvxObservableCollection<DisplayMineralGroup>();
        public MvxObservableCollection<DisplayMineralGroup> AvailableMinerals
        {
            get { return _availableMinerals; }
            set
            {
                if (Equals(_availableMinerals, value)) return;
                _availableMinerals = value;
                RaisePropertyChanged(() => AvailableMinerals);
            }
        }

        string _searchText = "";
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (value == _searchText) return;
                _searchText = value;
                RaisePropertyChanged(() => SearchText);
                // The search does not run here. The text is handed to the debouncer built in the
                // constructor with a one-second interval, and the search runs from its callback.
                _populateMineralsDebouncer.Debounce(_searchText);
            }
        }

        ClassificationToolbarSidePanelViewModel _toolbar;
        public ClassificationToolbarSidePanelViewModel Toolbar
        {
            get { return _toolbar; }
            private set
            {
                if (Equals(_toolbar, value)) return;
                _toolbar = value;
                RaisePropertyChanged(() => Toolbar);
            }
        }

        bool _isSearching;
        public bool IsSearching
        {
            get { return _isSearching; }
            set
            {
                if (value == _isSearching) return;
                _isSearching = value;
                RaisePropertyChanged(() => IsSearching);
                RaisePropertyChanged(() => IsSearching);
            }
        }

        public ClassificationMineralGroupSidePanelViewModel(
            [NotNull] IStore<AppState> store,
            [NotNull] IMvxViewModelLoader viewModelLoader)
            : base(store)
        {
            _viewModelLoader = viewModelLoader;
            _searchTracker = new SearchTracker();
            // Mirrors the tracker's busy state into IsSearching so the view can show that a search
            // is in progress.
            _searchTracker.IsSearchingChanged += (bool isSearching) =>
            {
                IsSearching = isSearching;
            };
            // Each debounced search runs inside _searchTracker.Track so that the tracker can
            // report when it starts and ends.
            _populateMineralsDebouncer = new DebounceUtility<string>(TimeSpan.FromSeconds(1), (searchText) =>
            {
                _searchTracker.Track(() =>
                {
                    PopulateAvailableMinerals(searchText);
                });
            });
        }

        public override void Start()
        {
            // The toolbar is loaded and registered as a child before base.Start, so it is already
            // part of the component tree when this component starts.
            Toolbar = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ClassificationToolbarSidePanelViewModel>(null, null), null) as ClassificationToolbarSidePanelViewModel;
            AddChild(Toolbar);

            base.Start();
        }

        public void Dispose()
        {
            _populateMineralsDebouncer.Dispose();
        }

        /// <summary>
        /// Started from the debouncer callback. Awaiting the background task and assigning its
        /// result to AvailableMinerals replaces the whole collection, so the setter raises a change
        /// notification.
        /// </summary>
        async void PopulateAvailableMinerals(string searchText)
        {
            // Run on background thread, a big search can freeze everything up
            AvailableMinerals = await Task.Run(() =>
            {
                List<IMineralColour> filteredMineralGroups;
                // Searches longer than two characters match substrings; shorter ones need an
                // exact, case-insensitive title. For example, "qua" finds "Quartz", while "qu"
                // finds only a title that is exactly "qu".
                if (_searchText.Length > 2)
                {
                    filteredMineralGroups = _mineralGroups.Where(x => x.Title.Contains(_searchText, StringComparison.OrdinalIgnoreCase)).ToList();
                }
                else
                {
                    filteredMineralGroups = _mineralGroups.Where(x => x.Title.Equals(_searchText, StringComparison.OrdinalIgnoreCase)).ToList();
                }

                // If we have < 3 characters and no relevant results, show all mapped minerals
                if (_searchText.Length < 3 && filteredMineralGroups.Count == 0)
                {
                    filteredMineralGroups = _allMineralsInProject;
                }

                var availableMinerals = new List<DisplayMineralGroup>();
                // Only show minerals that are not already in the classification mapping
                foreach (IMineralColour mineralColour in filteredMineralGroups.Where(x => !ExistingMinerals.Any(e => e.Title == x.Title)))
                {
                    var displayMineralGroup = mineralColour.ToDisplayMineralGroup();
                    availableMinerals.Add(displayMineralGroup);
                }

                // Filtering above reads the current _searchText field, while this ordering uses
                // the debounced argument. A null argument sorts alphabetically. Otherwise items
                // sort by where the text occurs in the title, and non-matches sort last: with
                // "ite", "Iterite" (index 0) comes before "Kaolinite" (index 6). OrderBy is
                // stable, so ties keep their prior order.
                return new MvxObservableCollection<DisplayMineralGroup>(searchText == null
                    ? availableMinerals.OrderBy(x => x.Title)
                    : availableMinerals.OrderBy(x => x.Title.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) > -1
                        ? x.Title.IndexOf(searchText, StringComparison.OrdinalIgnoreCase)
                        : int.MaxValue));
            });
        }

        /// <summary>
        /// Takes the project and borehole ids from navigation state. If either navigation id is
        /// null, the previously stored ids are kept, so Update carries on with the last valid
        /// selection.
        /// </summary>
        private void Initialize(AppState state)
        {
            if ((_projectId == state.NavigationState.ProjectId &&
                _boreholeId == state.NavigationState.BoreholeId) || (state.NavigationState.ProjectId == null || state.NavigationState.BoreholeId == null))
            {
                return;
            }

            _projectId = state.NavigationState.ProjectId;
            _boreholeId = state.NavigationState.BoreholeId;
        }

        string _projectId, _boreholeId;
        /// <summary>
        /// Holds an item that was already selected when Ctrl was pressed on it; the following Ctrl
        /// mouse-up deselects it, which makes Ctrl-click a toggle.
        /// </summary>
        DisplayMineralGroup availableShaddowSelect;
        /// <summary>
        /// The order of steps matters. Mapping and project-mineral changes must refresh
        /// _allMineralsInProject before _mineralGroups is rebuilt, because _mineralGroups copies
        /// colours from it. The two flags gather staleness so that each cache is rebuilt at most
        /// once per call.
        /// </summary>
        protected override void Update(AppState appState)
        {
            Initialize(appState);

            var projectState = appState.GetProject(_projectId);
            var boreholeState = appState.GetBorehole(_projectId, _boreholeId);
            if (boreholeState == null || projectState == null)
            {
                return;
            }
            var state = boreholeState.SpectralClassification;
            // Without a selected filter there is no mapping to show, so no cache is touched.
            if (state.SelectedSpectralClassificationFilter.Object == null)
            {
                return;
            }

            bool updateAvailableMinerals = false;
            bool updateMineralGroupsCollection = false;

            // Each DidChange call pairs a timestamp with a key naming that timestamp; the mineral
            // catalogue key sits apart from the mapping and project keys below.
            if (DidChange(appState.MineralState.LastUpdated, $"{nameof(appState)}.{nameof(appState.MineralState)}"))
            {
                _originalMineralGroups = appState.MineralState.MineralGroups;
                _originalMinerals = appState.MineralState.Minerals;
                updateMineralGroupsCollection = true;
            }

            if (DidChange(state.EditableMineralClassMappings.LastUpdated, $"{nameof(state)}.MineralLegendsLastUpdated"))
            {
                UpdateExistingMinerals(state, projectState);
                _allClassificationMappings = GenerateAllClassificationMappings(state);
                updateAvailableMinerals = true;
            }

            if (DidChange(projectState.SpectralClassification.EditableUsedMineralGroups.LastUpdated($"{nameof(projectState)}.{nameof(projectState.SpectralClassification)}.{nameof(projectState.SpectralClassification.EditableUsedMineralGroups)}")))
            {
                _projectMinerals = projectState.SpectralClassification.EditableUsedMineralGroups.Object;
                updateAvailableMinerals = true;
            }

            // A change to either the mappings or the project groups alters the project union,
            // which in turn alters the colours held in _mineralGroups.
            if (updateAvailableMinerals)
            {
                _allMineralsInProject = GenerateAllMineralsInProject(_projectMinerals, _allClassificationMappings);
                updateMineralGroupsCollection = true;
            }

            if (updateMineralGroupsCollection)
            {
                _mineralGroups = GenerateMineralGroups(_originalMinerals, _originalMineralGroups, _allMineralsInProject);
            }
        }

        /// <summary>
        /// Only mapping groups whose ClassificationGroup can classify are read. For a duplicate
        /// title the first display wins, and class minerals are skipped. Each candidate does a
        /// linear scan of the list built so far.
        /// </summary>
        private static List<MineralGroup> GenerateAllClassificationMappings(SpectralClassificationState state)
        {
            var allClassificationMappings = new List<MineralGroup>();
            foreach (var classMapping in state.EditableMineralClassMappings.Object)
            {
                if (classMapping.Key.ClassificationGroup.CanClassify())
                {
                    foreach (var classMappingDisplay in classMapping.Value)
                    {
                        // Check to prevent dupes and class minerals
                        if (allClassificationMappings.FirstOrDefault(x => x.Title == classMappingDisplay.Title) == null &&
                            !classMappingDisplay.Title.IsClassMineral())
                        {
                            allClassificationMappings.Add(classMappingDisplay.ToMineralGroup());
                        }
                    }
                }
            }
            return allClassificationMappings;
        }

        /// <summary>
        /// Keyed by title, with project minerals added first. When a project group and a mapping
        /// share a title, the project entry is kept and the mapping entry is dropped.
        /// </summary>
        private static List<IMineralColour> GenerateAllMineralsInProject(List<EditableUsedMineralGroupModel> projectMinerals, IEnumerable<MineralGroup> allClassificationMappings)
        {
            var allMineralSet = new Dictionary<string, IMineralColour>();
            // Get all project minerals
            foreach (var editableUsedMineralGroupModel in projectMinerals)
            {
                // Filter out class minerals or minerals that somehow slipped into the list
                if (!editableUsedMineralGroupModel.Title.IsClassMineral() && !allMineralSet.ContainsKey(editableUsedMineralGroupModel.Title))
                {
                    allMineralSet.Add(editableUsedMineralGroupModel.Title, editableUsedMineralGroupModel);
                }
            }

            // Get all minerals persisted in the mapping
            foreach (var editableUsedMineralGroupModel in allClassificationMappings)
            {
                // Filter out class minerals or minerals that somehow slipped into the list
                if (!editableUsedMineralGroupModel.Title.IsClassMineral() && !allMineralSet.ContainsKey(editableUsedMineralGroupModel.Title))
                {
                    allMineralSet.Add(editableUsedMineralGroupModel.Title, editableUsedMineralGroupModel);
                }
            }
            return allMineralSet.Values.ToList();
        }

        /// <summary>
        /// Catalogue minerals go in first, then custom groups; each title appears once. Where the
        /// project union has the same title, its entry replaces the catalogue object, so "Quartz"
        /// in both places yields the project's Quartz with its colour.
        /// </summary>
        private static List<IMineralColour> GenerateMineralGroups(
            IReadOnlyCollection<Mineral> _originalMinerals,
            IReadOnlyCollection<MineralGroup> _originalMineralGroups,
            List<IMineralColour> _allMineralsInProject)
        {
            Dictionary<string, IMineralColour> set = new Dictionary<string, IMineralColour>();

            // Get minerals
            foreach (var mineral in _originalMinerals)
            {
                if (!set.ContainsKey(mineral.Title))
                {
                    // Try to get the current colour
                    var colour = _allMineralsInProject.FirstOrDefault(x => x.Title == mineral.Title);
                    if (colour != null)
                    {
                        set.Add(mineral.Title, colour);
                    }
                    else
                    {
                        set.Add(mineral.Title, mineral);
                    }
                }
            }

            // Get custom mineral groups
            foreach (var mineral in _originalMineralGroups)
            {
                if (!set.ContainsKey(mineral.Title))
                {
                    // Try to get the current colour
                    var colour = _allMineralsInProject.FirstOrDefault(x => x.Title == mineral.Title);
                    if (colour != null)
                    {
                        set.Add(mineral.Title, colour);
                    }
                    else
                    {
                        set.Add(mineral.Title, mineral);
                    }
                }
            }

            return set.Values.ToList();
        }

        private void UpdateExistingMinerals(SpectralClassificationState state, ProjectState projectState)
        {
            // A null mapping dictionary or a null range for the selected filter leaves
            // ExistingMinerals as it was rather than clearing it.
            var minerals = state.EditableMineralClassMappings.Object?.GetRange(state.SelectedSpectralClassificationFilter.Object);
            if (minerals == null)
            {
                return;
            }
            ExistingMinerals = minerals;
        }


        /// <summary>
        /// A plain click ends with exactly this item selected, and any pending Ctrl toggle is
        /// cancelled.
        /// </summary>
        public void MouseUpAvailableMineralGroup(DisplayMineralGroup mineralGroup)
        {
            foreach (var group in AvailableMinerals)
            {
                group.IsSelected = false;
            }
            mineralGroup.IsSelected = true;
            availableShaddowSelect = null;
        }

        /// <summary>
        /// Completes the Ctrl toggle: an item that was selected before the Ctrl mouse-down is now
        /// deselected, while a newly added item stays selected.
        /// </summary>
        public void CtrlMouseUpAvailableMineralGroup(DisplayMineralGroup mineralGroup)
        {
            if (availableShaddowSelect != null)
            {
                availableShaddowSelect.IsSelected = false;
            }
            availableShaddowSelect = null;
        }

        /// <summary>
        /// Pressing on an unselected item starts a fresh single selection. Pressing on an already
        /// selected item keeps the current multi-selection until mouse-up narrows it.
        /// </summary>
        public void MouseDownAvailableMineralGroup(DisplayMineralGroup mineralGroup)
        {
            if (mineralGroup.IsSelected == false)
            {
                foreach (var group in AvailableMinerals)
                {
                    group.IsSelected = false;
                }
            }
            mineralGroup.IsSelected = true;
        }

        /// <summary>
        /// Always marks the item selected, but first remembers whether it was already selected so
        /// the mouse-up can undo it.
        /// </summary>
        public void CtrlMouseDownAvailableMineralGroup(DisplayMineralGroup mineralGroup)
        {
            if (mineralGroup.IsSelected == true)
            {
                availableShaddowSelect = mineralGroup;
            }
            mineralGroup.IsSelected = true;
        }

        /// <summary>
        /// Selection in the existing list is held in app state through dispatched actions rather
        /// than by local flags.
        /// </summary>
        public void MouseUpExistingMineralGroup(EditableMineralClassMappingDisplay mineralLegend)
        {
            Dispatch(new SelectMineralLegend(_boreholeId, mineralLegend));
        }

        public void CtrlMouseUpExistingMineralGroup(EditableMineralClassMappingDisplay mineralLegend)
        {
            Dispatch(new SelectAddMineralLegend(_boreholeId, mineralLegend));
        }

        public void CtrlMouseDownExistingMineralGroup(EditableMineralClassMappingDisplay mineralLegend)
        {
            
        }

        public void MouseDownExistingMineralGroup(EditableMineralClassMappingDisplay mineralLegend)
        {
            
        }


        /// <summary>
        /// The input is materialised once so the dispatched action and the local cleanup work on
        /// the same items. Removing them locally updates the list without waiting for the next
        /// search.
        /// </summary>
        public void MoveSelectedAvailableMineralGroupsToExistingMinerals(IEnumerable<DisplayMineralGroup> selectedMineralGroups)
        {
            var mineralGroupsToMove = selectedMineralGroups.ToList();
            Dispatch(new MoveMineralGroupsToClassification(_projectId, _boreholeId, mineralGroupsToMove));

            // Clean up minerals
            foreach (var existingMineralGroup in mineralGroupsToMove)
            {
                existingMineralGroup.IsSelected = false;
                AvailableMinerals.Remove(existingMineralGroup);
            }
        }

        /// <summary>
        /// Only legends with no class numbers are removed from the classification; the others are
        /// just deselected. A removed legend is re-added to AvailableMinerals when its title
        /// contains the current search text (an empty text matches every title) and it exists in
        /// _mineralGroups. It is appended at the end rather than sorted.
        /// </summary>
        public void MoveSelectedExistingMineralGroupsToAvailableMinerals(IEnumerable<EditableMineralClassMappingDisplay> selectedMineralLegends)
        {
            foreach (var selectedMineralLegend in selectedMineralLegends)
            {
                selectedMineralLegend.IsSelected = false;
                if (selectedMineralLegend.ClassNumbers.Count == 0)
                {
                    Dispatch(new RemoveMineralGroupFromClassification(_projectId, _boreholeId, selectedMineralLegend));
                    // Add back to the available list
                    if (selectedMineralLegend.Title.Contains(_searchText, StringComparison.OrdinalIgnoreCase))
                    {
                        var mineralLegend = _mineralGroups.FirstOrDefault(x => x.Title == selectedMineralLegend.Title);
                        if (mineralLegend != null)
                        {
                            var displayMineralGroup = mineralLegend.ToDisplayMineralGroup();
                            AvailableMinerals.Add(displayMineralGroup);
                        }
                    }
                }
            }
        }
    }
}
