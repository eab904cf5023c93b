/*
 * Runs the "Boreholes" step of a report-import wizard, which decides which project boreholes the
 * rows of an imported CSV file belong to and writes those choices into the shared
 * ImportReportContext. Input parses the file data once. Update rebuilds the borehole list, the map
 * of same-named reports already on each borehole, and the column choices whenever the project's
 * LastUpdated changes. Picking a borehole column switches to multi-borehole mode and auto-matches
 * column values to borehole names; with no column, the current borehole is the only target. Map
 * and unmap calls keep three collections and Context.Boreholes in step, and the conflict and
 * access options are derived from the mode, the context and the existing reports.
 */
using System;
using System.Windows.Input;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Report;
using MvvmCross.Core.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace Mitatix.App.Common.Components.ReportManagement.Imports
{
    /// <summary>
    /// Context is the ImportReportContext received through Input; the chosen boreholes, column,
    /// access and conflict settings are all written onto it rather than kept only in this view
    /// model.
    /// </summary>
    public class BoreholeSelectionViewModel : Step<AppState, ImportReportContext>
    {
        /// <summary>
        /// _projectId selects the project in Update, and _boreholeId picks which loaded borehole
        /// becomes CurrentBoreholeInfo; both come from Init, so Init has to run before the first
        /// Update or the lookups get null ids.
        /// </summary>
        private string _projectId;
        private string _boreholeId;
        private BoreholeInfo _currentBoreholeInfo;
        /// <summary>
        /// SelectedBoreholeColumn sets these two as opposites: no column means current-borehole
        /// mode, and a column means multi-borehole mode.
        /// </summary>
        private bool _importIntoCurrentBorehole;
        private bool _importMultiBorehole;
        /// <summary>
        /// Column index and header text as returned by CsvParser.ColumnHeaders; Item1 is the index
        /// passed to StringValuesFor to read that column's values.
        /// </summary>
        private Tuple<int, string> _selectedBoreholeColumn;
        private BoreholeInfo _boreholeToMap;
        private BoreholeIdentifier _identifierToMap;
        private MappedBorehole _mappedBorehole;

        public override string Label
        {
            get { return "Boreholes"; }
        }
        public override int Index
        {
            get { return 2; }
        }
        /// <summary>
        /// PopulateBoreholeInfos refills this list in place, so the BoreholeInfos setter and its
        /// notification do not run on a refresh.
        /// </summary>
        private List<BoreholeInfo> _boreholeInfos = new List<BoreholeInfo>();
        /// <summary>
        /// Holds the distinct, normalised values of the selected column; auto-matching draws both
        /// UnmatchedIdentifiers and the identifiers in MappedBoreholes from this list.
        /// </summary>
        private List<BoreholeIdentifier> _boreholeIdentifiers = new List<BoreholeIdentifier>();
        private ObservableCollection<Tuple<int, string>> _boreholeColumnOptions = new ObservableCollection<Tuple<int, string>>();
        /// <summary>
        /// MapBorehole and UnmapBorehole move a borehole and an identifier together between these
        /// unmatched lists and a MappedBorehole entry in MappedBoreholes.
        /// </summary>
        private ObservableCollection<BoreholeInfo> _unmatchedBoreholes = new ObservableCollection<BoreholeInfo>();
        private ObservableCollection<BoreholeIdentifier> _unmatchedIdentifiers = new ObservableCollection<BoreholeIdentifier>();
        private ObservableCollection<MappedBorehole> _mappedBoreholes = new ObservableCollection<MappedBorehole>();
        /// <summary>
        /// Keyed by borehole id, and holds the first imported report on that borehole whose name
        /// equals Context.ReportName; a key here means importing into that borehole would collide
        /// with an existing report.
        /// </summary>
        private Dictionary<String, ImportedReport> _existingImportedReportsByBoreholeId = new Dictionary<string, ImportedReport>();

        public BoreholeSelectionViewModel(IStore<AppState> store) : base(store)
        {
        }

        public void Init(string projectId, string boreholeId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        /// <summary>
        /// Builds the parser only when the context has none, so passing in the same context again
        /// keeps the parsed file. A parse failure is not rethrown: it is stored on the context, and
        /// the two exception properties are raised so the view can show the message.
        /// </summary>
        public override void Input(ImportReportContext input)
        {
            base.Input(input);
            if (input.CsvParser == null)
            {
                try
                {
                    input.CsvParser = new CsvParser(input.FileData);
                }
                catch (Exception e)
                {
                    input.Exception = e;
                    base.RaisePropertyChanged(() => HasException);
                    base.RaisePropertyChanged(() => ExceptionMessage);
                }
            }
        }

        /// <summary>
        /// The step is available only once the context has a non-blank report name, a report type
        /// other than None and non-blank file data, because UpdateExistingReportCategories matches
        /// on the name and Input parses the file data.
        /// </summary>
        public override bool CanActivate(ImportReportContext result)
        {
            return !string.IsNullOrWhiteSpace(result.ReportName) &&
                   result.ReportType != ReportType.None &&
                   !string.IsNullOrWhiteSpace(result.FileData);
        }

        public List<BoreholeInfo> BoreholeInfos
        {
            get { return _boreholeInfos; }
            set
            {
                // Equals on two lists compares references, so assigning the same list again raises
                // nothing.
                if (Equals(_boreholeInfos, value)) return;
                _boreholeInfos = value;
                RaisePropertyChanged(() => BoreholeInfos);
            }
        }

        public List<BoreholeIdentifier> BoreholeIdentifiers
        {
            get { return _boreholeIdentifiers; }
            set
            {
                if (Equals(_boreholeIdentifiers, value)) return;
                _boreholeIdentifiers = value;
                RaisePropertyChanged(() => BoreholeIdentifiers);
            }
        }

        public BoreholeInfo CurrentBoreholeInfo
        {
            get { return _currentBoreholeInfo; }
            set
            {
                if (Equals(_currentBoreholeInfo, value)) return;
                _currentBoreholeInfo = value;
                // The conflict and option flags depend on which borehole is current, so they are
                // raised together with it.
                RaisePropertyChanged(() => _hasConflictingExistingImportedReports);
                RaisePropertyChanged(() => ShowConflictResolutionOptions);
                RaisePropertyChanged(() => CurrentBoreholeInfo);
            }
        }

        public bool ImportIntoCurrentBorehole
        {
            get { return _importIntoCurrentBorehole; }
            set
            {
                if (_importIntoCurrentBorehole == value)
                {
                    return;
                }
                _importIntoCurrentBorehole = value;

                RaisePropertyChanged(() => _hasConflictingExistingImportedReports);
                RaisePropertyChanged(() => ShowConflictResolutionOptions);
                RaisePropertyChanged(() => ImportIntoCurrentBorehole);

                // Rebuilds Context.Boreholes for the new mode, then refreshes every derived flag,
                // because their values depend on the mode.
                SetBoreholeInfosToImportIntoCurrentBorehole();
                RaiseConflictResolutionAndStoredProperties();
            }
        }

        public bool ImportMultiBorehole
        {
            get { return _importMultiBorehole; }
            set
            {
                if (_importMultiBorehole == value)
                {
                    return;
                }
                _importMultiBorehole = value;

                RaisePropertyChanged(() => _hasConflictingExistingImportedReports);
                RaisePropertyChanged(() => ShowConflictResolutionOptions);
                RaisePropertyChanged(() => ImportMultiBorehole);

                RaiseConflictResolutionAndStoredProperties();
            }
        }

        public ObservableCollection<Tuple<int, string>> BoreholeColumnOptions
        {
            get { return _boreholeColumnOptions; }
            set
            {
                if (Equals(_boreholeColumnOptions, value)) return;
                _boreholeColumnOptions = value;
                RaisePropertyChanged(() => BoreholeColumnOptions);
            }
        }

        /// <summary>
        /// This value is computed from the collection, so each path that changes
        /// UnmatchedIdentifiers raises it by hand; the collection's own change events do not.
        /// </summary>
        public bool HasUnmappedIdentifiers
        {
            get { return UnmatchedIdentifiers.Any(); }
        }

        public bool HasMappedBoreholes
        {
            get { return MappedBoreholes.Any(); }
        }

        /// <summary>
        /// True after Input failed to parse the file data.
        /// </summary>
        public bool HasException
        {
            get
            {
                return Context.Exception != null;
            }
        }
        public string ExceptionMessage
        {
            get
            {
                return Context.Exception?.Message;
            }
        }

        protected override void Update(AppState state)
        {
            var didUpdateForm = false;

            // Every refresh below reads this project, so its LastUpdated decides whether any of
            // them does work.
            var project = AppStateSelectors.GetProject(state, _projectId);

            // The single | instead of || makes all three refreshes run even after an earlier one
            // reports a change. They run from left to right, so the borehole list and the
            // existing-report map are rebuilt before the column refresh, whose auto-match reads
            // BoreholeInfos.
            didUpdateForm = didUpdateForm | PopulateBoreholeInfos(project) |
                            UpdateExistingReportCategories(project) | UpdateBoreholeColumnOptions(project);

            // The derived option flags are raised once, after all refreshes, rather than inside
            // each one.
            if (didUpdateForm)
            {
                RaiseConflictResolutionAndStoredProperties();
            }

        }

        /// <summary>
        /// Returns false and leaves everything untouched when DidChange reports no change for this
        /// key. Otherwise it builds one BoreholeInfo per project borehole and makes the one whose
        /// id equals _boreholeId the current borehole; if none matches, the previous
        /// CurrentBoreholeInfo stays.
        /// </summary>
        private bool PopulateBoreholeInfos(ProjectState project)
        {
            if (!DidChange(project.LastUpdated, "PopulateBoreholeInfos"))
            {
                return false;
            }

            // New BoreholeInfo instances replace the old ones; the column refresh later in the
            // same Update resets the mappings, which would otherwise still refer to the replaced
            // instances.
            BoreholeInfos.Clear();

            foreach (var borehole in project.Boreholes.Values)
            {
                var boreholeInfo = new BoreholeInfo(borehole._id, borehole.Name);
                BoreholeInfos.Add(boreholeInfo);
                if (boreholeInfo.BoreholeId == _boreholeId)
                {
                    CurrentBoreholeInfo = boreholeInfo;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true even when there is no parser, because the options and the selection were
        /// still reset.
        /// </summary>
        private bool UpdateBoreholeColumnOptions(ProjectState project)
        {
            if (!DidChange(project.LastUpdated, "UpdateBoreholeColumnOptions"))
            {
                return false;
            }

            BoreholeColumnOptions.Clear();
            // Assigning null runs the SelectedBoreholeColumn setter: it undoes every mapping and
            // switches back to current-borehole mode before a new column can be chosen.
            SelectedBoreholeColumn = null;
            
            if (Context.CsvParser == null) return true;
            foreach (var columnHeader in Context.CsvParser.ColumnHeaders())
            {
                BoreholeColumnOptions.Add(columnHeader);

                // Auto-selects a header named "borehole" in any letter case, which starts
                // auto-matching at once; a header with surrounding spaces is not picked because it
                // is not trimmed. If several headers match, each assignment reruns the setter and
                // the last one wins.
                if (columnHeader.Item2.ToLowerInvariant() == "borehole")
                {
                    SelectedBoreholeColumn = columnHeader;
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the conflict map from scratch on each project change; the null-conditional
        /// chain skips boreholes that have no Reports or no ImportedReports.
        /// </summary>
        private bool UpdateExistingReportCategories(ProjectState project)
        {
            if(!DidChange(project.LastUpdated, "UpdateExistingReportCategories"))
            {
                return false;
            }

            // Conflict/Duplicate resolution options
            _existingImportedReports.Clear();
            foreach (var borehole in project.Boreholes.Values)
            {
                // Only the first report with exactly the same, case-sensitive name counts for each
                // borehole.
                var existingReport = borehole.Reports?.ImportedReports?.FirstOrDefault(x => x.Name == Context.ReportName);
                if (existingReport != null)
                {
                    _existingImportedReports.Add(borehole._id, existingReport);
                }
            }

            return true;
        }

        public Tuple<int, string> SelectedBoreholeColumn
        {
            get { return _selectedBoreholeColumn; }
            set
            {
                // Tuple does not overload ==, so this compares references: a new Tuple with the
                // same index and text still counts as a change.
                if (_selectedBoreholeColumn == value)
                {
                    return;
                }
                _selectedBoreholeColumn = value;
                RaisePropertyChanged(() => SelectedBoreholeColumn);

                // ToList copies the entries because UnmapBorehole removes from MappedBoreholes
                // during the loop. Unmapping first also takes those boreholes out of
                // Context.Boreholes and clears their LowercasedRowValues before the lists are
                // emptied.
                foreach (var mapped in MappedBoreholes.ToList())
                {
                    UnmapBorehole(mapped);
                }
                UnmatchedBoreholes.Clear();
                MappedBoreholes.Clear();
                UnmatchedIdentifiers.Clear();
                BoreholeIdentifiers.Clear();

                // With no column, the ImportIntoCurrentBorehole setter, when the value changes to
                // true, makes CurrentBoreholeInfo the only entry in Context.Boreholes.
                if (_selectedBoreholeColumn == null)
                {
                    ImportIntoCurrentBorehole = true;
                    ImportMultiBorehole = false;
                    return;
                }

                // The mode is switched before auto-matching, because leaving single-borehole mode
                // clears Context.Boreholes.
                ImportIntoCurrentBorehole = false;
                ImportMultiBorehole = true;

                // Every project borehole starts out unmatched; auto-matching then moves each hit
                // out of this list.
                foreach (var boreholeInfo in BoreholeInfos)
                {
                    UnmatchedBoreholes.Add(boreholeInfo);
                }
                // Normalises the column: blank values are dropped, the rest are lowercased and
                // trimmed, and duplicates are collapsed. For the values "BH1", " bh1 ", "" and
                // "BH2", the identifiers are "bh1" and "bh2". The query is lazy and runs when
                // AddRange enumerates it.
                var newBoreholeIdentifiers = Context.CsvParser.StringValuesFor(_selectedBoreholeColumn.Item1)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Select(x => x.ToLowerInvariant().Trim())
                    .GroupBy(x => x)
                    .Select(x => x.FirstOrDefault())
                    .Where(x => x != null)
                    .Select(x => new BoreholeIdentifier(x));
                BoreholeIdentifiers.AddRange(newBoreholeIdentifiers);

                // Compares each identifier with LowercasedBoreholeName by exact string equality.
                // MapBorehole removes the hit from UnmatchedBoreholes, so each borehole takes at
                // most one identifier, and the earliest identifier in column order wins.
                foreach (var boreholeIdentifier in BoreholeIdentifiers)
                {
                    var boreholeInfo = UnmatchedBoreholes.FirstOrDefault(x => x.LowercasedBoreholeName == boreholeIdentifier.Lowercased);
                    if (boreholeInfo != null)
                    {
                        MapBorehole(boreholeIdentifier, boreholeInfo);
                        continue;
                    }

                    UnmatchedIdentifiers.Add(boreholeIdentifier);
                }

                // Written again here because the mode setters change Context.BoreholeColumn only
                // when the mode itself changes.
                Context.BoreholeColumn = SelectedBoreholeColumn;

                RaisePropertyChanged(() => HasUnmappedIdentifiers);
                RaisePropertyChanged(() => HasMappedBoreholes);
            }
        }

        /// <summary>
        /// Runs on each change of ImportIntoCurrentBorehole. In current-borehole mode, it moves
        /// every mapping back to the unmatched lists, makes the current borehole the only target
        /// and uses no column; otherwise it points the context at the selected column.
        /// </summary>
        private void SetBoreholeInfosToImportIntoCurrentBorehole()
        {
            Context.Boreholes.Clear();
            RaisePropertyChanged(() => HasUnmappedIdentifiers);
            RaisePropertyChanged(() => HasMappedBoreholes);

            if (ImportIntoCurrentBorehole)
            {
                // The ClearAllCommand getter builds a new command on each read, so it is never
                // null here; Execute unmaps every entry.
                ClearAllCommand?.Execute(null);
                Context.Boreholes.Add(CurrentBoreholeInfo);
                Context.BoreholeColumn = null;
            }
            else
            {
                Context.BoreholeColumn = SelectedBoreholeColumn;
            }
        }

        public ObservableCollection<BoreholeInfo> UnmatchedBoreholes
        {
            get { return _unmatchedBoreholes; }
            set
            {
                if (Equals(_unmatchedBoreholes, value)) return;
                _unmatchedBoreholes = value;
                RaisePropertyChanged(() => MapBoreholeCommand);
                RaisePropertyChanged(() => UnmapCommand);
                RaisePropertyChanged(() => ClearAllCommand);
                RaisePropertyChanged(() => UnmatchedBoreholes);
            }
        }

        /// <summary>
        /// Choosing an unmatched borehole clears MappedBorehole, so a pending pair and a selected
        /// mapping are not selected at the same time; the MappedBorehole setter does the reverse.
        /// </summary>
        public BoreholeInfo BoreholeToMap
        {
            get { return _boreholeToMap; }
            set
            {
                if (_boreholeToMap == value)
                {
                    return;
                }

                if (value != null)
                {
                    MappedBorehole = null;
                }

                _boreholeToMap = value;
                RaisePropertyChanged(() => CanMapBorehole);
                RaisePropertyChanged(() => MapBoreholeCommand);
                RaisePropertyChanged(() => BoreholeToMap);
            }
        }

        public ObservableCollection<BoreholeIdentifier> UnmatchedIdentifiers
        {
            get { return _unmatchedIdentifiers; }
            set
            {
                if (Equals(_unmatchedIdentifiers, value)) return;
                _unmatchedIdentifiers = value;
                RaisePropertyChanged(() => HasUnmappedIdentifiers);
                RaisePropertyChanged(() => MapBoreholeCommand);
                RaisePropertyChanged(() => UnmapCommand);
                RaisePropertyChanged(() => ClearAllCommand);
                RaisePropertyChanged(() => UnmatchedIdentifiers);
            }
        }

        public BoreholeIdentifier IdentifierToMap
        {
            get { return _identifierToMap; }
            set
            {
                if (_identifierToMap == value)
                {
                    return;
                }

                if (value != null)
                {
                    MappedBorehole = null;
                }

                _identifierToMap = value;
                RaisePropertyChanged(() => CanMapBorehole);
                RaisePropertyChanged(() => MapBoreholeCommand);
                RaisePropertyChanged(() => IdentifierToMap);
            }
        }

        /// <summary>
        /// Both halves of a pair must be chosen; MapBoreholeCommand checks the same condition
        /// itself before it acts.
        /// </summary>
        public bool CanMapBorehole => BoreholeToMap != null && IdentifierToMap != null;

        public ObservableCollection<MappedBorehole> MappedBoreholes
        {
            get { return _mappedBoreholes; }
            set
            {
                if (Equals(_mappedBoreholes, value)) return;
                _mappedBoreholes = value;
                RaisePropertyChanged(() => HasMappedBoreholes);
                RaisePropertyChanged(() => MapBoreholeCommand);
                RaisePropertyChanged(() => UnmapCommand);
                RaisePropertyChanged(() => ClearAllCommand);
                RaisePropertyChanged(() => MappedBoreholes);
            }
        }

        /// <summary>
        /// Selecting a mapping clears both pending selections. This does not loop, because those
        /// setters clear MappedBorehole only when they receive a non-null value.
        /// </summary>
        public MappedBorehole MappedBorehole
        {
            get { return _mappedBorehole; }
            set
            {
                if (_mappedBorehole == value)
                {
                    return;
                }

                if (value != null)
                {
                    IdentifierToMap = null;
                    BoreholeToMap = null;
                }
                _mappedBorehole = value;
                RaisePropertyChanged(() => CanUnmap);
                RaisePropertyChanged(() => UnmapCommand);
                RaisePropertyChanged(() => MappedBorehole);
            }
        }

        public bool CanUnmap => MappedBorehole != null;

        /// <summary>
        /// Each read of this property creates a new MvxCommand, so raising PropertyChanged for it
        /// makes bindings fetch a fresh instance. Both selections are cleared after mapping, so the
        /// next pair starts empty.
        /// </summary>
        public ICommand MapBoreholeCommand => new MvxCommand(() =>
        {
            if (BoreholeToMap == null || IdentifierToMap == null) return;
            MapBorehole(IdentifierToMap, BoreholeToMap);
            IdentifierToMap = null;
            BoreholeToMap = null;
        });

        /// <summary>
        /// Acts on whichever mapping is currently selected in MappedBorehole.
        /// </summary>
        public ICommand UnmapCommand => new MvxCommand(() => UnmapBorehole(MappedBorehole));

        /// <summary>
        /// Copies the list first because each unmap removes an entry from MappedBoreholes.
        /// </summary>
        public ICommand ClearAllCommand => new MvxCommand(() =>
        {
            foreach (var mapped in MappedBoreholes.ToList())
            {
                UnmapBorehole(mapped);
            }
        });

        /// <summary>
        /// Shared by MapBoreholeCommand and auto-matching. It resets the borehole's
        /// LowercasedRowValues to the one identifier it is paired with, and the new entry carries
        /// UnmapBorehole as UnmapAction so the entry can undo itself.
        /// </summary>
        public void MapBorehole(BoreholeIdentifier boreholeIdentifier, BoreholeInfo borehole)
        {
            borehole.LowercasedRowValues.Clear();
            borehole.LowercasedRowValues.Add(boreholeIdentifier.Lowercased);
            // In multi-borehole mode, _hasConflictingExistingImportedReports scans
            // Context.Boreholes, so this line also makes the borehole count for conflicts.
            Context.Boreholes.Add(borehole);

            MappedBoreholes.Add(new MappedBorehole
            {
                Borehole = borehole,
                Identifier = boreholeIdentifier,
                UnmapAction = UnmapBorehole,
            });
            // Remove does nothing when the item is absent, as during auto-matching, where the
            // identifier was never added to this list.
            UnmatchedIdentifiers.Remove(boreholeIdentifier);
            UnmatchedBoreholes.Remove(borehole);
            RaisePropertyChanged(() => HasUnmappedIdentifiers);
            RaisePropertyChanged(() => HasMappedBoreholes);
            RaiseConflictResolutionAndStoredProperties();
        }

        /// <summary>
        /// Reverses MapBorehole, returns the identifier and the borehole to the end of their
        /// unmatched lists, and then preselects both so they can be paired again in one step.
        /// </summary>
        public void UnmapBorehole(MappedBorehole mappedBorehole)
        {
            Context.Boreholes.Remove(mappedBorehole.Borehole);
            mappedBorehole.Borehole.LowercasedRowValues.Clear();
            MappedBoreholes.Remove(mappedBorehole);
            UnmatchedIdentifiers.Add(mappedBorehole.Identifier);
            UnmatchedBoreholes.Add(mappedBorehole.Borehole);
            RaisePropertyChanged(() => HasUnmappedIdentifiers);
            RaisePropertyChanged(() => HasMappedBoreholes);
            // Assigning a non-null IdentifierToMap clears MappedBorehole, so the selection moves
            // off the entry that was just removed.
            IdentifierToMap = mappedBorehole.Identifier;
            BoreholeToMap = mappedBorehole.Borehole;
            
            RaiseConflictResolutionAndStoredProperties();
        }

        /// <summary>
        /// UpdateExistingReportCategories changes this map in place through the getter, so the
        /// setter's notifications fire only when a different dictionary is assigned.
        /// </summary>
        private Dictionary<String, ImportedReport> _existingImportedReports
        {
            get { return _existingImportedReportsByBoreholeId; }
            set
            {
                if (Equals(_existingImportedReportsByBoreholeId, value)) return;
                _existingImportedReportsByBoreholeId = value;
                RaisePropertyChanged(() => _hasConflictingExistingImportedReports);
                RaisePropertyChanged(() => ShowConflictResolutionOptions);
                RaisePropertyChanged(() => _existingImportedReports);
            }
        }

        /// <summary>
        /// Current-borehole mode checks only the current borehole's id; multi-borehole mode checks
        /// every borehole in Context.Boreholes, which holds the mapped ones; with neither mode on,
        /// the result is false. Example: if boreholes A and B are mapped and the map holds only B,
        /// the result is true.
        /// </summary>
        private bool _hasConflictingExistingImportedReports
        {
            get
            {
                if (ImportIntoCurrentBorehole)
                {
                    return _existingImportedReports.Keys.Any(x => x == CurrentBoreholeInfo.BoreholeId);
                }

                if (ImportMultiBorehole)
                {
                    foreach (var borehole in Context.Boreholes)
                    {
                        if (_existingImportedReports.Keys.Any(x => x == borehole.BoreholeId))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Hidden when the external collection is private. Otherwise CanShareReports must be
        /// exactly true and the collection's report type must not be None.
        /// </summary>
        public bool ShowStoredReportAccessOptions
        {
            get
            {
                if (Context.ExternalReportCollection.IsPrivate)
                {
                    return false;
                }

                return Context.CanShareReports == true && Context.ExternalReportCollection.ReportType != ReportType.None;
            }
        }

        /// <summary>
        /// The value lives on the context rather than in a field, so the choice is carried with the
        /// rest of the import settings.
        /// </summary>
        public StoredReportAccessOption StoredReportAccess
        {
            get
            {
                return Context.StoredReportAccess;
            }
            set
            {
                if (StoredReportAccess == value)
                {
                    return;
                }

                Context.StoredReportAccess = value;
                RaisePropertyChanged(() => StoredReportAccess);
                RaisePropertyChanged(() => IsStoredReportAccessPrivate);
                RaisePropertyChanged(() => IsStoredReportAccessShared);
                RaisePropertyChanged(() => ShowConflictResolutionOptions);
                RaisePropertyChanged(() => IsStoredReportAccessPrivate);
                RaisePropertyChanged(() => IsStoredReportAccessShared);
                RaisePropertyChanged(() => ShowConflictResolutionOptions);
                RaisePropertyChanged(() => StoredReportAccess);
            }
        }

        /// <summary>
        /// Works as one of a pair of radio buttons: setting true selects the option, and setting
        /// false changes nothing but raises the change again, so a view that unchecked it reads
        /// true once more. A choice is cleared only by selecting the other option.
        /// </summary>
        public bool IsStoredReportAccessPrivate
        {
            get
            {
                return StoredReportAccess == StoredReportAccessOption.Private;
            }
            set
            {
                if (IsStoredReportAccessPrivate == value)
                {
                    return;
                }
                if (value)
                {
                    StoredReportAccess = StoredReportAccessOption.Private;
                }
                RaisePropertyChanged(() => IsStoredReportAccessPrivate);
            }
        }

        public bool IsStoredReportAccessShared
        {
            get
            {
                return StoredReportAccess == StoredReportAccessOption.Shared;
            }
            set
            {
                if (IsStoredReportAccessShared == value)
                {
                    return;
                }
                if (value)
                {
                    StoredReportAccess = StoredReportAccessOption.Shared;
                }
                RaisePropertyChanged(() => IsStoredReportAccessShared);
            }
        }

        /// <summary>
        /// Never shown in current-borehole mode or when the collection's report type is None. When
        /// access options are visible, Private shows these options only if a mapped borehole
        /// already has a same-named report, Shared always shows them, and any other value hides
        /// them. Example: multi-borehole mode with Private and no mapped borehole in the conflict
        /// map gives false.
        /// </summary>
        public bool ShowConflictResolutionOptions
        {
            get
            {
                if (ImportIntoCurrentBorehole) return false;
                if (Context.ExternalReportCollection.ReportType == ReportType.None) return false;

                if (this.ShowStoredReportAccessOptions)
                {
                    switch (this.StoredReportAccess)
                    {
                        case StoredReportAccessOption.Private:
                            return _hasConflictingExistingImportedReports;

                        case StoredReportAccessOption.Shared:
                            return true;

                        default:
                            return false;
                    }
                }
                else
                {
                    return _hasConflictingExistingImportedReports;
                }
            }
        }

        /// <summary>
        /// Uses the same pattern as StoredReportAccess: the value lives on the context, and the two
        /// bool properties below act as its radio buttons.
        /// </summary>
        public ConflictResolutionOption ConflictResolution
        {
            get { return Context.ConflictResolution; }
            set
            {
                if (ConflictResolution == value)
                {
                    return;
                }
                Context.ConflictResolution = value;
                RaisePropertyChanged(() => ConflictResolution);
                RaisePropertyChanged(() => IsConflictResolutionSkip);
                RaisePropertyChanged(() => IsConflictResolutionOverwrite);
                RaisePropertyChanged(() => IsConflictResolutionSkip);
                RaisePropertyChanged(() => IsConflictResolutionOverwrite);
                RaisePropertyChanged(() => ConflictResolution);
            }
        }

        public bool IsConflictResolutionSkip
        {
            get
            {
                return ConflictResolution == ConflictResolutionOption.Skip;
            }
            set
            {
                if (IsConflictResolutionSkip == value)
                {
                    return;
                }
                if (value)
                {
                    ConflictResolution = ConflictResolutionOption.Skip;
                }
                RaisePropertyChanged(() => IsConflictResolutionSkip);
            }
        }

        public bool IsConflictResolutionOverwrite
        {
            get
            {
                return ConflictResolution == ConflictResolutionOption.Overwrite;
            }
            set
            {
                if (IsConflictResolutionOverwrite == value)
                {
                    return;
                }
                if (value)
                {
                    ConflictResolution = ConflictResolutionOption.Overwrite;
                }
                RaisePropertyChanged(() => IsConflictResolutionOverwrite);
            }
        }

        /// <summary>
        /// Called after mappings, the mode or project data change, because any of the derived flags
        /// here may change with them; the calls only notify and hold no state.
        /// </summary>
        private void RaiseConflictResolutionAndStoredProperties()
        {
            RaisePropertyChanged(() => ConflictResolution);

            RaisePropertyChanged(() => IsConflictResolutionSkip);
            RaisePropertyChanged(() => IsConflictResolutionOverwrite);
            RaisePropertyChanged(() => StoredReportAccess);

            RaisePropertyChanged(() => IsStoredReportAccessPrivate);
            RaisePropertyChanged(() => IsStoredReportAccessShared);

            RaisePropertyChanged(() => ShowConflictResolutionOptions);

            RaisePropertyChanged(() => ShowStoredReportAccessOptions);
        }
    }
}
