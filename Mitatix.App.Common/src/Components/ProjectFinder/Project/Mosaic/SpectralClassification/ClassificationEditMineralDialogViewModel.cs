/*
 * Backs a dialog that edits one mineral class mapping of a borehole's spectral classification, and
 * lets the user copy values from a searchable list of minerals. Init caches project, borehole,
 * spectral-classification and mineral-lookup state from the store, then starts the loader, whose
 * callback dispatches a fetch of the project mineral groups. Update later takes in the fetched
 * usage data, and recomputes the close-to minerals and the base mineral whenever the editable
 * mappings change. Start builds the classification-derived mineral list and resets the search,
 * which fills AvailableMinerals. Edits are written straight into the EditableMineral instance;
 * Done dispatches that instance and Cancel restores the snapshot taken when it was assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.Minerals;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification
{
    public class ClassificationEditMineralDialogViewModel : MvxComponent<AppState>
    {
        public LoaderViewModel Loader { get; }

        /// <summary>
        /// The instance being edited. Every edit property reads and writes through it, so it must
        /// be assigned before any of them is read.
        /// </summary>
        private EditableMineralClassMappingDisplay _editableMineral;
        /// <summary>
        /// Snapshot made when EditableMineral is assigned; CancelHandler fills it back into the
        /// edited instance.
        /// </summary>
        private EditableMineralClassMappingDisplay _originalEditableMineral;
        /// <summary>
        /// Project mineral groups as they were when Init ran; Update does not refresh this field.
        /// </summary>
        private IEnumerable<MineralGroup> _projectMinerals;
        /// <summary>
        /// Stays null until Update sees the "usedMinerals" timestamp change; UsedBy reports a
        /// loading message until then.
        /// </summary>
        private IEnumerable<ProjectMineralGroup> _projectUsedMinerals;
        private SpectralClassificationState _state;
        private string _projectId;
        private string _boreholeId;
        private MineralLookupState _mineralLookupState;
        private ProjectState _projectState;
        private BoreholeState _boreholeState;
        private readonly IStore<AppState> _store;
        private MineralGroup _baseMineral;
        /// <summary>
        /// Starts empty so AllMineralsInProject can be enumerated before Start has built the real
        /// list.
        /// </summary>
        private IEnumerable<MineralGroup> _allClassificationMappings = Enumerable.Empty<MineralGroup>();
        private IEnumerable<MineralGroup> _closeToMinerals;
        private string _searchText;
        private MvxObservableCollection<DisplayMineralGroup> _availableMinerals = new MvxObservableCollection<DisplayMineralGroup>();
        private DisplayMineralGroup _selectedAvailableMineral;

        public ClassificationEditMineralDialogViewModel(IStore<AppState> store)
            : base(store)
        {
            _store = store;
            Loader = new LoaderViewModel(Load);
        }

        public EditableMineralClassMappingDisplay EditableMineral
        {
            get => _editableMineral;
            set
            {
                if (Equals(_editableMineral, value))
                {
                    return;
                }

                // The snapshot is retaken on each new assignment, so Cancel reverts to the values
                // the mineral had when it was handed in.
                _originalEditableMineral = value.CloneByReference();

                _editableMineral = value;

                // Every one of these properties reads through _editableMineral, so all of them are
                // refreshed when the instance changes.
                RaisePropertyChanged(() => DoneCommand);
                RaisePropertyChanged(() => CancelCommand);
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => ShortCode);
                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => Colour);
                RaisePropertyChanged(() => UsedBy);
                RaisePropertyChanged(() => UsedByTooltip);
                RaisePropertyChanged(() => EditableMineral);
            }
        }
        
        public MvxObservableCollection<DisplayMineralGroup> AvailableMinerals
        {
            get => _availableMinerals;
            private set
            {
                if (Equals(_availableMinerals, value))
                {
                    return;
                }

                _availableMinerals = value;
                RaisePropertyChanged(() => AvailableMinerals);
            }
        }

        /// <summary>
        /// Start reads _state, so Init must run first to capture it along with the other cached
        /// state.
        /// </summary>
        public void Init(string projectId, string boreholeId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
            var appState = _store.State;

            _projectState = appState.GetProject(_projectId);
            _projectMinerals = _projectState.SpectralClassification.ProjectMineralGroups.Object;
            _boreholeState = appState.GetBorehole(boreholeId);
            
            _state = _boreholeState.SpectralClassification;
            _mineralLookupState = appState.MineralState;

            // Loader was constructed with Load as its callback.
            Loader.Start();
        }

        public override void Start()
        {
            base.Start();

            // Built before SearchText is reset, because an empty search lists
            // AllMineralsInProject, which begins with these mappings.
            _allClassificationMappings = GenerateAllClassificationMappings(_state);
            // _searchText starts as null, so "" counts as a change, and the setter fills
            // AvailableMinerals from AllMineralsInProject.
            SearchText = "";
        }

        private void Load()
        {
            Dispatch(ProjectSpectralClassification.Actions.ActionCreator.FetchProjectMineralGroups(_projectId, false));
        }

        protected override void Update(AppState appState)
        {
            var projectState = appState.GetProject(_projectId);

            // DidChange compares the stored timestamp for this key, so this block runs only after
            // a fetch has stored new usage data.
            if (DidChange(projectState.SpectralClassification.ProjectMineralGroups.LastUpdated("usedMinerals")))
            {
                _projectUsedMinerals = projectState.SpectralClassification.ProjectMineralGroups.Object;
                RaisePropertyChanged(() => UsedBy);
                RaisePropertyChanged(() => UsedByTooltip);
            }

            // Reads the borehole classification state captured in Init, not the appState passed in
            // here.
            if (DidChange(_state.EditableMineralClassMappings.LastUpdated("EditableMineralClassMappings")))
            {
                CloseToMinerals = GenerateCloseToMinerals(_editableMineral, AllMineralsInProject);
                BaseMineral = GetBaseMineral(EditableMineral.ShortCode);
            }
            
            // Mirrors the fetch status on every update, so the loader shows progress or the error
            // text of the latest fetch.
            Loader.IsLoading = projectState.SpectralClassification.ProjectMineralGroups.IsFetching();
            Loader.ErrorMessage = projectState.SpectralClassification.ProjectMineralGroups.ExceptionMessage();
        }

        /// <summary>
        /// Each read creates a new command, so raising PropertyChanged for DoneCommand makes
        /// bindings pick up a fresh instance.
        /// </summary>
        public ICommand DoneCommand => new MvxCommand(DoneHandler);
        public ICommand CancelCommand => new MvxCommand(CancelHandler);

        public void DoneHandler()
        {
            // Setting the selection to null clears the item's IsSelected flag and returns early,
            // so the values already copied into the edited mineral are kept.
            if (_selectedAvailableMineral != null)
            {
                SelectedAvailableMineral = null;
            }

            // The message carries the same instance that the edit properties wrote into.
            Dispatch(new UserChangedMineralGroup(_projectId, _boreholeId, _editableMineral));
            Close(this);
        }

        public void CancelHandler()
        {
            // Copies the snapshot back into the same instance, so any holder of that reference
            // also sees the reverted values.
            _editableMineral.Fill(_originalEditableMineral);

            Close(this);
        }

        public string Title
        {
            get => _editableMineral.Title;
            set
            {
                // Edits take effect on the shared instance immediately; only Cancel undoes them.
                if (string.Equals(Title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _editableMineral.Title = value;
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => Title);
            }
        }

        public string ShortCode
        {
            get => _editableMineral.ShortCode;
            set
            {
                if (string.Equals(ShortCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _editableMineral.ShortCode = value;
                RaisePropertyChanged(() => ShortCode);
                RaisePropertyChanged(() => ShortCode);
            }
        }

        public string Description
        {
            get => _editableMineral.Description;
            set
            {
                if (string.Equals(Description, value, StringComparison.Ordinal))
                {
                    return;
                }

                _editableMineral.Description = value;
                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => Description);
            }
        }

        public HaveColour Colour
        {
            get => _editableMineral.Colour;
            set
            {
                if (Colour == value)
                {
                    return;
                }
                
                _editableMineral.Colour = value;
                
                RaisePropertyChanged(() => Colour);
                RaisePropertyChanged(() => Colour);
            }
        }

        /// <summary>
        /// Set only for compound short codes; see GetBaseMineral.
        /// </summary>
        public MineralGroup BaseMineral
        {
            get => _baseMineral;
            set
            {
                if (Equals(_baseMineral, value))
                {
                    return;
                }

                _baseMineral = value;
                RaisePropertyChanged(() => BaseMineral);
                RaisePropertyChanged(() => BaseMineral);            
            }
        }

        public IEnumerable<MineralGroup> CloseToMinerals
        {
            get => _closeToMinerals;
            private set
            {
                if (Equals(_closeToMinerals, value))
                {
                    return;
                }

                _closeToMinerals = value;
                RaisePropertyChanged(() => CloseToMinerals);
                RaisePropertyChanged(() => CloseToMinerals);
            }
        }

        /// <summary>
        /// Lazy concatenation, enumerated again on each use. It can repeat titles, so callers
        /// dedupe by title, and FirstOrDefault by title finds a classification mapping before a
        /// project mineral.
        /// </summary>
        private IEnumerable<MineralGroup> AllMineralsInProject
        {
            get
            {
                foreach (var mapping in _allClassificationMappings)
                {
                    yield return mapping;
                }

                foreach (var mineralGroup in _projectMinerals)
                {
                    yield return mineralGroup;
                }
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _searchText = value;
                RaisePropertyChanged(() => SearchText);

                // Two or more characters search the whole lookup list by case-insensitive title
                // substring; for example "qu" searches, while "q" or "" falls back to the
                // project's minerals.
                if (_searchText.Length >= 2)
                {
                    var foundMinerals = _mineralLookupState.MineralGroups.Where(x => x.Title.Contains(_searchText, StringComparison.OrdinalIgnoreCase));
                    PopulateAvailableMinerals(foundMinerals, _searchText);
                }
                else
                {
                    PopulateAvailableMinerals(AllMineralsInProject);
                }
            }
        }

        /// <summary>
        /// The filtering runs on a worker thread, and AvailableMinerals is replaced with a new
        /// collection when the work completes.
        /// </summary>
        private async void PopulateAvailableMinerals(IEnumerable<MineralGroup> foundMinerals, string searchText = null)
        {
            AvailableMinerals = await Task.Run(() =>
            {
                var minerals = new List<DisplayMineralGroup>();
                var currentClassificationMappings = new List<MineralGroup>();

                // Reads the mappings for the currently selected classification filter only.
                foreach (var showMinerals in _state.EditableMineralClassMappings.Object[_state.SelectedSpectralClassificationFilter.Object])
                {
                    currentClassificationMappings.Add(showMinerals.ToMineralGroup());
                }

                // Hides minerals whose title already appears in that filter's mappings.
                var showMineralGroups = foundMinerals.Where(x => !currentClassificationMappings.Any(e => e.Title == x.Title));

                foreach (var foundMineral in showMineralGroups)
                {
                    // Keeps the first mineral for each title.
                    if (minerals.FirstOrDefault(x => x.Title == foundMineral.Title) == null)
                    {
                        // The project's version of a mineral, mapping first and then project
                        // mineral, supplies the displayed values; the found mineral is used only
                        // when the project has no entry with that title.
                        var matchingMineral = AllMineralsInProject.FirstOrDefault(x => x.Title == foundMineral.Title) ?? foundMineral;

                        var displayGroup = matchingMineral.ToDisplay();
                        minerals.Add(displayGroup);
                    }
                }

                var result = minerals;
                // Sorts by where the match starts. With "ite", Illite (index 3) comes before
                // Kaolinite (index 6), and ties keep their earlier order.
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    result = minerals.OrderBy(source => source.Title.IndexOf(searchText, StringComparison.OrdinalIgnoreCase)).ToList();
                }

                return new MvxObservableCollection<DisplayMineralGroup>(result);
            });
        }

        /// <summary>
        /// Walks every classification group whose group can classify, and collects one mineral per
        /// title in first-seen order, skipping class minerals.
        /// </summary>
        private static List<MineralGroup> GenerateAllClassificationMappings(SpectralClassificationState state)
        {
            var result = new List<MineralGroup>();

            foreach (var mineralDisplays in state.EditableMineralClassMappings.Object)
            {
                if (mineralDisplays.Key.ClassificationGroup.CanClassify())
                {
                    foreach (var classMapping in mineralDisplays.Value)
                    {
                        if (result.FirstOrDefault(x => x.Title == classMapping.Title) == null && !classMapping.Title.IsClassMineral())
                        {
                            result.Add(classMapping.ToMineralGroup());
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Deduplicates by title and excludes the edited mineral's own title and class minerals.
        /// The order follows AllMineralsInProject, so mappings come first.
        /// </summary>
        private static List<MineralGroup> GenerateCloseToMinerals(EditableMineralClassMappingDisplay editableMineral, IEnumerable<MineralGroup> allMineralsInProject)
        {
            var result = new List<MineralGroup>();

            foreach (var projectMineral in allMineralsInProject)
            {
                if (result.FirstOrDefault(x => x.Title == projectMineral.Title) == null && projectMineral.Title != editableMineral.Title && !projectMineral.Title.IsClassMineral())
                {
                    result.Add(projectMineral);
                }
            }

            return result;
        }

        public DisplayMineralGroup SelectedAvailableMineral
        {
            get => _selectedAvailableMineral;
            set
            {
                if (Equals(_selectedAvailableMineral, value))
                {
                    return;
                }

                // Clears the flag on the previous item so that only one item shows as selected.
                if (_selectedAvailableMineral != null)
                {
                    _selectedAvailableMineral.IsSelected = false;
                }

                _selectedAvailableMineral = value;
                RaisePropertyChanged(() => DoneCommand);
                RaisePropertyChanged(() => SelectedAvailableMineral);

                if (_selectedAvailableMineral == null)
                {
                    return;
                }

                // Goes through the property setters, so each value is written into the edited
                // mineral and its change is raised.
                Title = _selectedAvailableMineral.Title;
                ShortCode = _selectedAvailableMineral.ShortCode;
                Description = _selectedAvailableMineral.Description;

                // Builds a new colour from the item's R, G and B components.
                Colour = new HaveColour
                {
                    R = _selectedAvailableMineral.R,
                    B = _selectedAvailableMineral.B,
                    G = _selectedAvailableMineral.G
                };
                _selectedAvailableMineral.IsSelected = true;
                // Usage text is looked up by the edited mineral's title, which has just changed.
                RaisePropertyChanged(() => UsedBy);
                RaisePropertyChanged(() => UsedByTooltip);
                BaseMineral = GetBaseMineral(_selectedAvailableMineral.ShortCode);
            }
        }

        /// <summary>
        /// Returns a blend only for compound codes. "AB-CD" splits into AB and CD, and each part is
        /// looked up in the project first, then in the lookup list. "AB" or "AB-" yields one part
        /// and returns null.
        /// </summary>
        private MineralGroup GetBaseMineral(string shortCode)
        {
            if (shortCode == null)
            {
                return null;
            }

            var shortCodes = shortCode.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            if (shortCodes.Length > 1)
            {
                var mineralGroups = new List<MineralGroup>();
                foreach (var s in shortCodes)
                {
                    MineralGroup group = null;
                    group = AllMineralsInProject.FirstOrDefault(x => x.ShortCode == s);
                    if (group == null)
                    {
                        group = _mineralLookupState.MineralGroups.FirstOrDefault(x => x.ShortCode == s);
                    }

                    if (group != null)
                    {
                        mineralGroups.Add(group);
                    }
                }

                // If no part was found, the list is empty, the loop is skipped and null is
                // returned.
                var result = mineralGroups.FirstOrDefault();
                for (var i = 1; i < mineralGroups.Count; i++)
                {
                    // Each further group is blended in with weight 1/n. For three groups:
                    // g0.OverlayBlend(g1, 1/3).OverlayBlend(g2, 1/3).
                    result = result.OverlayBlend(mineralGroups[i], 1.0 / mineralGroups.Count);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Gives one of three texts: loading before the usage fetch, no data when the title has no
        /// usage entry, or a count of the using classifications.
        /// </summary>
        public string UsedBy
        {
            get
            {
                if (_projectUsedMinerals == null)
                {
                    return "Loading mineral group data... please try again";
                }

                var usedBy = _projectUsedMinerals.FirstOrDefault(x => x.Title == _editableMineral.Title);
                if (usedBy == null || usedBy.UsedBy == null)
                {
                    return "No data available for mineral group usage";
                }
                return $"Used by {usedBy.UsedBy.Count()} classifications";
            }
        }

        /// <summary>
        /// One line per using classification. The borehole name comes from the project state, or
        /// the id is shown in "Unknown (...)" when the project state has no such borehole.
        /// </summary>
        public string UsedByTooltip
        {
            get
            {
                var usedBy = _projectUsedMinerals?.FirstOrDefault(x => x.Title == _editableMineral.Title);
                if (usedBy?.UsedBy == null)
                {
                    return null;
                }

                // 30 is only the initial capacity; the builder grows as needed.
                var builder = new StringBuilder(30);

                for (var index = 0; index < usedBy.UsedBy.Count; index++)
                {
                    var usedClassification = usedBy.UsedBy[index];

                    if (_projectState != null && _projectState.Boreholes.TryGetValue(usedClassification.BoreholeId, out var usingBorehole))
                    {
                        builder.Append($"{usingBorehole.Name} {usedClassification.SensorId} {usedClassification.ClassificationGroup.GROUPTITLE}");
                    }
                    else
                    {
                        builder.Append($"Unknown ({usedClassification.BoreholeId}) {usedClassification.SensorId} {usedClassification.ClassificationGroup.GROUPTITLE}");
                    }

                    // Puts a line break between entries but not after the last one.
                    if (index + 1 < usedBy.UsedBy.Count)
                    {
                        builder.AppendLine();
                    }
                }

                return builder.ToString();
            }
        }
    }
}
