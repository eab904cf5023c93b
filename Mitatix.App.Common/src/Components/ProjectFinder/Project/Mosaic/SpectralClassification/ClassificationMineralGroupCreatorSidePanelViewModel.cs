/*
 * Lets the user build a mixed mineral group from the minerals of the current project and borehole,
 * which are read from the Redux store. Update runs on each store change. It caches the mineral
 * catalogue, the project's used minerals and the classification mappings, and then rebuilds the
 * derived lists only when one of those sources changed. Setting SearchText filters _minerals on a
 * worker thread into Minerals. Moving items between Minerals and MixingMinerals calls
 * UpdateMixedMineralGroup, which rebuilds the joined title and short code, looks for an existing
 * group and blends the colour. CreateMixedMineralGroup dispatches a save action and then resets
 * the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification
{
    /// <summary>
    ///     ViewModel for the "Classification Mineral Group" editor (at 'Project -> Mosaic -> Sample -> Spectral
    ///     Classification').
    ///     This ViewModel deals with editing of Classification Mineral Groups inside a mosaic. The group is created once
    ///     this form is saved.
    /// </summary>
    public class ClassificationMineralGroupCreatorSidePanelViewModel : MvxComponent<AppState>
    {
        /// <summary>
        /// Set by UpdateMixedMineralGroup when the joined title and short code match an entry in
        /// _mineralGroups; while true, CanCreateMixedMineralGroup is false.
        /// </summary>
        private bool _doesMineralGroupExist;
        /// <summary>
        /// Raw catalogue from MineralState, replaced whenever MineralState.LastUpdated changes;
        /// GenerateMinerals walks this and GenerateMineralGroups walks the group list below.
        /// </summary>
        private IReadOnlyCollection<Mineral> _originalMinerals;
        private IReadOnlyCollection<MineralGroup> _originalMineralGroups;

        //Filtered/ modified collections
        private IReadOnlyCollection<IMineralColour> _minerals;

        /// <summary>
        /// Group catalogue with project colours substituted by title; used to detect an existing
        /// group and to decide whether a removed mixing mineral returns to Minerals.
        /// </summary>
        private IReadOnlyCollection<IMineralColour> _mineralGroups;
        /// <summary>
        /// Replaced wholesale by PopulateMinerals, but edited in place by the move methods.
        /// </summary>
        private MvxObservableCollection<DisplayMineral> _displayMinerals = new MvxObservableCollection<DisplayMineral>();

        /// <summary>
        /// Order matters: the title and short code are joined in this order, and the first item is
        /// the base of the colour blend.
        /// </summary>
        private MvxObservableCollection<DisplayMineral> _mixingMinerals =
            new MvxObservableCollection<DisplayMineral>();

        /// <summary>
        /// DefaultMineralGroup builds a new instance on every read, so each reset gets its own
        /// object rather than a shared one.
        /// </summary>
        private EditableMineralClassMappingDisplay _mixedMineralGroup = DefaultMineralGroup;
        private List<IMineralColour> _closeToMinerals = new List<IMineralColour>();

        /// <summary>
        /// Stays null until Update first rebuilds it; GenerateMinerals and GenerateMineralGroups
        /// use ?. so they still work before that.
        /// </summary>
        private List<IMineralColour> _allMineralsInProject;
        private List<EditableUsedMineralGroupModel> _projectMinerals = new List<EditableUsedMineralGroupModel>();

        private IEnumerable<MineralGroup> _allClassificationMappings =
            Enumerable.Empty<MineralGroup>();

        /// <summary>
        /// Copied from the navigation state by Initialize; used to look up project and borehole
        /// state and as the target of the save action.
        /// </summary>
        private string _projectId;
        private string _boreholeId;
        private IHaveColour _baseMineral;
        /// <summary>
        /// Starts as an empty string so Length and Contains in the filtering never see null.
        /// </summary>
        private string _searchText = "";

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="ClassificationMineralGroupCreatorSidePanelViewModel" /> class.
        /// </summary>
        /// <param name="store"></param>
        public ClassificationMineralGroupCreatorSidePanelViewModel(IStore<AppState> store) :
            base(store)
        {
        }

        /// <summary>
        /// A new MvxCommand is built on every read; raising PropertyChanged for this property makes
        /// bindings fetch a fresh instance.
        /// </summary>
        public ICommand CreateMixedMineralGroupCommand => new MvxCommand(CreateMixedMineralGroup);

        private void CreateMixedMineralGroup()
        {
            // The group is saved from the current MixedMineralGroup before the form is reset
            // below.
            Dispatch(ActionCreator
                .SaveMineralGroup(_projectId, _boreholeId, MixedMineralGroup.ToDisplayMineralGroup()));
            MixedMineralGroup = DefaultMineralGroup;
            MixingMinerals.Clear();
            //Populate minerals.
            string tmp = SearchText;
            // Assigning empty text and then the old text makes the setter see a change both times,
            // so PopulateMinerals runs and the cleared mixing minerals reappear in the list; when
            // the text is already empty, neither assignment changes it and no repopulation runs.
            SearchText = "";
            SearchText = tmp;
            // With MixingMinerals empty this sets the title and short code to empty strings,
            // clears DoesMineralGroupExist and sets BaseMineral to null.
            UpdateMixedMineralGroup();
        }

        /// <summary>
        /// Neutral mid-grey (128,128,128) with an empty description is the starting point for each
        /// new group.
        /// </summary>
        private static EditableMineralClassMappingDisplay DefaultMineralGroup =>
            new EditableMineralClassMappingDisplay
            {
                Colour = new HaveColour { R = 128, G = 128, B = 128 },
                Description = ""
            };

        /// <summary>
        ///     The minerals in the current project which are not used in a mixed mineral group. These minerals can be moved to
        ///     the mixed mineral group list (MixingMinerals) or searched to be added.
        /// </summary>
        public MvxObservableCollection<DisplayMineral> Minerals
        {
            get => _displayMinerals;
            set
            {
                if (Equals(_displayMinerals, value))
                {
                    return;
                }

                _displayMinerals = value;
                RaisePropertyChanged(() => Minerals);
            }
        }

        /// <summary>
        ///     The minerals in the current project which are used in the mixed mineral group that is being created. These are
        ///     used to generate the mineral group which is saved when CreateMixedMineralGroupCommand is called.
        /// </summary>
        public MvxObservableCollection<DisplayMineral> MixingMinerals
        {
            get => _mixingMinerals;
            set
            {
                if (Equals(_mixingMinerals, value))
                {
                    return;
                }

                _mixingMinerals = value;
                // These derived properties depend on MixingMinerals.Count. In-place Add and Remove
                // bypass this setter, so UpdateMixedMineralGroup raises the same notifications
                // itself.
                RaisePropertyChanged(() => CanShowResult);
                RaisePropertyChanged(() => CanCreateMixedMineralGroup);
                RaisePropertyChanged(() => CreateMixedMineralGroupCommand);
                RaisePropertyChanged(() => MixingMinerals);
            }
        }

        /// <summary>
        ///     The title, shortcode, description and colour of the mineral which is being created. These are directly editable
        ///     by the user.
        /// </summary>
        public EditableMineralClassMappingDisplay MixedMineralGroup
        {
            get => _mixedMineralGroup;
            private set
            {
                if (Equals(_mixedMineralGroup, value))
                {
                    return;
                }

                _mixedMineralGroup = value;
                // The command is raised too, so bound controls re-read it after the group object
                // is swapped.
                RaisePropertyChanged(() => CreateMixedMineralGroupCommand);
                RaisePropertyChanged(() => MixedMineralGroup);
            }
        }

        /// <summary>
        ///     All of the minerals currently available within this project. These minerals are used to generate the base of the
        ///     mixed mineral's colour.
        /// </summary>
        public List<IMineralColour> CloseToMinerals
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
            }
        }

        /// <summary>
        ///     The mineral group already exists or a group with matching Title and Short code. Used to detect if a minerals group
        ///     should be editable.
        /// </summary>
        public bool DoesMineralGroupExist
        {
            get => _doesMineralGroupExist;
            private set
            {
                if (_doesMineralGroupExist == value)
                {
                    return;
                }

                _doesMineralGroupExist = value;
                // Creation is blocked while a matching group exists, so the availability flag is
                // raised with it.
                RaisePropertyChanged(() => CanCreateMixedMineralGroup);
                RaisePropertyChanged(() => DoesMineralGroupExist);
            }
        }

        /// <summary>
        /// A mix needs at least two minerals; with one or none this is false, and
        /// UpdateMixedMineralGroup also skips the existing-group lookup in that case.
        /// </summary>
        public bool CanShowResult => MixingMinerals.Count > 1;

        public bool CanCreateMixedMineralGroup => CanShowResult && !DoesMineralGroupExist;

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (value == _searchText)
                {
                    return;
                }

                _searchText = value;
                RaisePropertyChanged(() => CreateMixedMineralGroupCommand);
                RaisePropertyChanged(() => SearchText);
                // The new text is passed to PopulateMinerals only for ordering; the filtering
                // itself reads _searchText.
                PopulateMinerals(_searchText);
            }
        }

        /// <summary>
        /// Callers do not wait for this method: it returns at the await, and Minerals is assigned
        /// only when the worker task finishes.
        /// </summary>
        private async void PopulateMinerals(string searchText = null)
        {
            // The filtering runs on a worker thread, but it reads _searchText and _minerals as they
            // are at that time, not as they were when the search started. The MixingMinerals titles
            // are copied before it starts.
            var mixingTitles = MixingMinerals.Select(e => e.Title).ToList();
            var newMinerals = await Task.Run(() =>
            {
                // With three or more characters a title matches if it contains the text, ignoring
                // case; shorter text must equal the whole title. For example, "cal" matches
                // "Calcite", while "ca" matches only a title that is exactly "ca" in any case.
                var set = _searchText.Length > 2
                    ? _minerals.Where(x => x.Title.Contains(_searchText, StringComparison.OrdinalIgnoreCase))
                        .ToList()
                    : _minerals.Where(x => x.Title.Equals(_searchText, StringComparison.OrdinalIgnoreCase))
                        .ToList();
                // Short text that matches nothing falls back to every project mineral, so empty
                // text lists the project minerals. Text of three or more characters with no match
                // yields an empty list.
                if (_searchText.Length < 3 && set.Count == 0)
                {
                    set = _allMineralsInProject;
                }

                List<DisplayMineral> displayMinerals = new List<DisplayMineral>();
                // Items are excluded by title, using the titles copied before the task started.
                foreach (var mineral in
                    set.Where(x => !mixingTitles.Contains(x.Title))) //don't add mixing minerals back in.
                {
                    var display = mineral.ToDisplay();

                    displayMinerals.Add(display);
                }

                // With a non-empty argument, titles are ordered by where the text first occurs in
                // them, and titles without it go last. For "ite", "Iterite" (index 0) comes before
                // "Calcite" (index 4). OrderBy is stable, so ties keep their filtered order.
                // Without an argument the titles are sorted alphabetically.
                var toReturn = !string.IsNullOrEmpty(searchText)
                    ? displayMinerals.OrderBy(x =>
                    {
                        int index = x.Title.IndexOf(searchText, StringComparison.OrdinalIgnoreCase);
                        if (index > -1)
                        {
                            return index;
                        }

                        return int.MaxValue;
                    }).ToList()
                    : displayMinerals.OrderBy(x => x.Title).ToList();
                return
                    new MvxObservableCollection<DisplayMineral>(toReturn);
            });
            // The result replaces the whole collection through the setter, so any in-place moves
            // made while the task ran are overwritten.
            Minerals = newMinerals;
        }

        private void Initialize(AppState state)
        {
            // Returns early when both ids are unchanged, or when either navigation id is null; in
            // the second case the previously stored ids are kept. && binds tighter than ||,
            // matching the parentheses.
            if ((_projectId == state.NavigationState.ProjectId) && (_boreholeId == state.NavigationState.BoreholeId) ||
                (state.NavigationState.ProjectId == null || state.NavigationState.BoreholeId == null))
            {
                return;
            }

            _projectId = state.NavigationState.ProjectId;
            _boreholeId = state.NavigationState.BoreholeId;
        }

        protected override void Update(AppState appState)
        {
            Initialize(appState);

            var projectState = appState.GetProject(_projectId);
            var boreholeState = appState.GetBoreholeState(_boreholeId);

            // Nothing is rebuilt until both the project and the borehole state are found for the
            // stored ids.
            if ((boreholeState == null) || (projectState == null) )
            {
                return;
            }

            var spectralClassificationState = boreholeState.SpectralClassification;

            // These flags collect which derived lists need rebuilding, so each rebuild runs at
            // most once even when several sources changed in the same update.
            bool UpdateMinerals = false;
            bool UpdateCloseToMinerals = false;

            // Each source is checked by DidChange under its own key, so a change to one source
            // does not hide a change to another.
            if (DidChange(appState.MineralState.LastUpdated, "appState.MineralState"))
            {
                _originalMineralGroups = appState.MineralState.MineralGroups;
                _originalMinerals = appState.MineralState.Minerals;
                UpdateMinerals = true;
                UpdateCloseToMinerals = true;
            }

            if (DidChange(projectState.SpectralClassification.EditableUsedMineralGroups.LastUpdated(
                "projectState.MineralGroups")))
            {
                _projectMinerals = projectState.SpectralClassification.EditableUsedMineralGroups.Object;
                UpdateCloseToMinerals = true;
                UpdateMinerals = true;
            }

            if (DidChange(
                spectralClassificationState.EditableMineralClassMappings.LastUpdated(
                    nameof(spectralClassificationState.EditableMineralClassMappings))))
            {
                _allClassificationMappings = GenerateAllClassificationMappings(spectralClassificationState);
                UpdateCloseToMinerals = true;
                UpdateMinerals = true;
            }

            // This block must run before the next one, because GenerateMinerals and
            // GenerateMineralGroups read _allMineralsInProject.
            if (UpdateCloseToMinerals)
            {
                _allMineralsInProject = GenerateAllMineralsInProject();
                // Filtered against the current MixedMineralGroup title, so a mineral with the same
                // title as the group being edited is left out.
                CloseToMinerals = GenerateCloseToMinerals(MixedMineralGroup, _allMineralsInProject);
            }

            if (UpdateMinerals)
            {
                _minerals = GenerateMinerals();
                _mineralGroups = GenerateMineralGroups();
            }
        }

        /// <summary>
        /// For each catalogue entry, the project entry with the same title is used when one exists,
        /// so project colours win. The result has exactly one item per catalogue entry, and
        /// project-only titles are not added.
        /// </summary>
        private List<IMineralColour> GenerateMinerals()
        {
            var minerals = new List<IMineralColour>();
            foreach (var mineral in _originalMinerals)
            {
                var projectMineral = _allMineralsInProject
                    ?.FirstOrDefault(x => x.Title == mineral.Title);
                if (projectMineral != null)
                {
                    minerals.Add(projectMineral);
                }
                else
                {
                    minerals.Add(mineral);
                }
            }

            return minerals;
        }

        /// <summary>
        /// Same substitution as GenerateMinerals, applied to the mineral group catalogue.
        /// </summary>
        private List<IMineralColour> GenerateMineralGroups()
        {
            var minerals = new List<IMineralColour>();
            foreach (var mineral in _originalMineralGroups)
            {
                var projectMineral = _allMineralsInProject
                    ?.FirstOrDefault(x => x.Title == mineral.Title);
                if (projectMineral != null)
                {
                    minerals.Add(projectMineral);
                }
                else
                {
                    minerals.Add(mineral);
                }
            }

            return minerals;
        }

        /// <summary>
        /// Collects one MineralGroup per distinct title, only from filters whose classification
        /// group can classify and skipping titles for which IsClassMineral is true; the first
        /// occurrence of a title wins.
        /// </summary>
        private static List<MineralGroup> GenerateAllClassificationMappings(SpectralClassificationState state)
        {
            var allUsedClassMappedMinerals = new List<MineralGroup>();
            // get all minerals used in classifications.
            foreach (var groupsForFilter in state.EditableMineralClassMappings.Object)
            {
                if (!groupsForFilter.Key.ClassificationGroup.CanClassify())
                {
                    continue;
                }

                foreach (var classMapping in groupsForFilter.Value)
                {
                    if ((allUsedClassMappedMinerals.FirstOrDefault(x => x.Title == classMapping.Title) == null) &&
                        !classMapping.Title.IsClassMineral())
                    {
                        allUsedClassMappedMinerals.Add(classMapping.ToMineralGroup());
                    }
                }
            }

            return allUsedClassMappedMinerals;
        }

        /// <summary>
        /// Project minerals are added before classification mappings, and entries are keyed by
        /// title, so the first entry for a title is kept. For example, a "Quartz" present in both
        /// sources keeps its project version.
        /// </summary>
        private List<IMineralColour> GenerateAllMineralsInProject()
        {
            // get project (Used) minerals.
            var allMineralsInProject = new Dictionary<string, IMineralColour>();
            // project wide minerals take priority over the global mineral group colours.
            foreach (var classifierMineral in _projectMinerals)
            {
                if (classifierMineral.Title.IsClassMineral())
                {
                    continue;
                }

                if (!allMineralsInProject.ContainsKey(classifierMineral.Title))
                {
                    allMineralsInProject.Add(classifierMineral.Title, classifierMineral);
                }
            }

            // get all minerals used in classifications.
            foreach (var allUsedClassMappedMineral in _allClassificationMappings)
            {
                if (allUsedClassMappedMineral.Title.IsClassMineral())
                {
                    continue;
                }

                if (!allMineralsInProject.ContainsKey(allUsedClassMappedMineral.Title))
                {
                    allMineralsInProject.Add(allUsedClassMappedMineral.Title,
                        allUsedClassMappedMineral);
                }
            }

            return allMineralsInProject.Values.ToList();
        }

        /// <summary>
        /// Returns an empty list for null input; otherwise returns every mineral whose title
        /// differs from the edited group's title.
        /// </summary>
        private static List<IMineralColour> GenerateCloseToMinerals(
            EditableMineralClassMappingDisplay editableMineral,
            IEnumerable<IMineralColour> allMineralsInProject)
        {
            if (allMineralsInProject == null)
            {
                return new List<IMineralColour>();
            }

            return allMineralsInProject.Where(x => x.Title != editableMineral.Title)
                .ToList();
        }

        private void UpdateMixedMineralGroup()
        {
            // Items are joined with "-" in mixing order. For example, Quartz then Calcite gives
            // the title "Quartz-Calcite" and short codes like "Qz-Cal"; the reverse order is a
            // different group.
            MixedMineralGroup.Title = string.Join("-", MixingMinerals.Select(x => x.Title));
            MixedMineralGroup.ShortCode = string.Join("-", MixingMinerals.Select(x => x.ShortCode));
            // Reset before the lookup, so removing minerals from a mix that matched an existing
            // group clears the flag.
            DoesMineralGroupExist = false;
            if (MixingMinerals.Count > 1)
            {
                // A match needs both the title and the short code to equal an existing group.
                var group = _mineralGroups.FirstOrDefault(x => x.Title == MixedMineralGroup.Title && x.ShortCode == MixedMineralGroup.ShortCode);

                if (group != null)
                {
                    // The existing group's colour and description are copied into the editable
                    // group, so the form shows the stored values.
                    MixedMineralGroup.Colour = new HaveColour
                    {
                        R = group.R,
                        G = group.G,
                        B = group.B
                    };
                    MixedMineralGroup.Description = group.GetPropertyValue<string>("Description");
                    DoesMineralGroupExist = true;
                }
            }

            if (MixingMinerals.Count > 0)
            {
                // Starts from the first colour and overlays each following colour with weight 1/n.
                // With three minerals, the second and third are each blended in at 1/3.
                IHaveColour b = MixingMinerals[0];
                for (int i = 1; i < MixingMinerals.Count; i++)
                {
                    b = b.OverlayBlend(MixingMinerals[i], 1.0 / MixingMinerals.Count);
                }

                BaseMineral = b;
            }
            else
            {
                BaseMineral = null;
            }

            // Raised explicitly because in-place Add and Remove on MixingMinerals do not go
            // through its setter.
            RaisePropertyChanged(() => CanCreateMixedMineralGroup);
            RaisePropertyChanged(() => CanShowResult);
        }

        /// <summary>
        /// Single selection: every item in Minerals is cleared first, then the given item is
        /// marked.
        /// </summary>
        public void SelectMineral(DisplayMineral mineral)
        {
            foreach (var itemMineral in Minerals)
            {
                itemMineral.IsSelected = false;
            }

            mineral.IsSelected = true;
        }

        public void SelectMixingMineral(DisplayMineral mixingMineral)
        {
            foreach (var item in MixingMinerals)
            {
                item.IsSelected = false;
            }

            mixingMineral.IsSelected = true;
        }

        /// <summary>
        /// The mineral is appended, so it becomes the last segment of the joined title and short
        /// code.
        /// </summary>
        public void MoveSelectedMineralToMixingMinerals(DisplayMineral mineral)
        {
            mineral.IsSelected = false;
            Minerals.Remove(mineral);

            //Mixing maintains type ordering.
            MixingMinerals.Add(mineral);
            UpdateMixedMineralGroup();
        }

        /// <summary>
        /// The mineral goes back into Minerals only if its title contains the current search text
        /// (an empty text always matches) and a group with that title exists in _mineralGroups;
        /// otherwise it just leaves the mix. It is inserted before the first item whose title sorts
        /// after it ordinally, or at the end if there is none.
        /// </summary>
        public void MoveSelectedMixingMineralToMinerals(DisplayMineral mixingMineral)
        {
            mixingMineral.IsSelected = false;
            MixingMinerals.Remove(mixingMineral);

            if (mixingMineral.Title.Contains(_searchText, StringComparison.OrdinalIgnoreCase))
            {
                var mineral = _mineralGroups.FirstOrDefault(x => x.Title == mixingMineral.Title);
                if (mineral != null)
                {
                    var next = Minerals.FirstOrDefault(x => string.CompareOrdinal(x.Title, mineral.Title) > 0);
                    if (next != null)
                    {
                        int indexOf = Minerals.IndexOf(next);
                        Minerals.Insert(indexOf, mixingMineral);
                    }
                    else
                    {
                        // If it's not found, just add it to the source collection.
                        Minerals.Add(mixingMineral);
                    }
                }
            }
            UpdateMixedMineralGroup();
        }

        /// <summary>
        /// Returns false, and only clears the selection, when dropOn is not in MixingMinerals. The
        /// index is taken before removal. For example, in [A,B,C], dropping A on C gives [B,C,A],
        /// and dropping C on A gives [C,A,B]. An item dragged from Minerals is also removed from
        /// that list.
        /// </summary>
        public bool MoveSelectedMixingMineralToLocation(DisplayMineral selectedMixingMineral, DisplayMineral dropOn)
        {
            selectedMixingMineral.IsSelected = false;
            var i = MixingMinerals.IndexOf(dropOn);
            if (i < 0)
            {
                return false;
            }

            if (MixingMinerals.Contains(selectedMixingMineral))
            {
                MixingMinerals.Remove(selectedMixingMineral);
            }

            if (Minerals.Contains(selectedMixingMineral))
            {
                Minerals.Remove(selectedMixingMineral);
            }

            MixingMinerals.Insert(i, selectedMixingMineral);
            UpdateMixedMineralGroup();

            return true;
        }

        /// <summary>
        ///     The mineral colour which combines the colours from all of the Mixing Minerals (i.e teh ones used to generate the
        ///     mixed mineral group colour). Use this to show the color of the created mineral on the mosaic.
        /// </summary>
        public IHaveColour BaseMineral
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
                // After the specific notification, every property is announced as changed, so all
                // bindings refresh together with the blended colour.
                this.RaiseAllPropertiesChanged();
            }
        }
    }
}
