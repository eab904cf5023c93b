/*
 * Runs the schema step of a CSV report import. It matches each distinct name and short-code pair
 * in the file to a rock type, saves the resulting lithology annotation group, turns the rows into
 * per-borehole depth intervals, and writes those as annotation group instances. Update rebuilds
 * the row-to-type lookup from store state; ConfigureAnnotationSchema loads the existing group and
 * the global types, and UpdateClientSchema keeps ClientRockTypes equal to the loaded types plus
 * every type chosen for a row. Import saves the group, its success callback runs ImportCoreLogs to
 * fill PendingImportResult, and the confirm command's PerformImport deletes and re-saves each
 * borehole's instance. Init must run before Update, and IsBusy makes Update return early so the
 * lookup stays fixed while an import is under way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using Mitatix.App.Common.Components.Lithology;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Lithology.Logging;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using MvvmCross.Core.ViewModels;
using AnnotationGroupInstance = IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects.AnnotationGroupInstance;

namespace Mitatix.App.Common.Components.ReportManagement.Imports {
  public partial class CoreLogSchemaViewModel : Step<AppState, ImportReportContext> {
    /// <summary>
    /// Set only by Init. Update, the save actions and BoreholeFor all read these ids.
    /// </summary>
    private string _projectId;
    private string _boreholeId;
    private List<CoreLogItemDTO> _globalItemTypes;
    private List<EditableRockType> _globalEditableRockTypes;
    /// <summary>
    /// The types the saved group will hold. UpdateClientSchema rebuilds it as
    /// RockTypesBeforeChanges plus the types chosen for rows.
    /// </summary>
    private ObservableCollection<EditableRockType> _clientRockTypes;
    /// <summary>
    /// The group's definitions as loaded by ConfigureAnnotationSchema. The same instances are also
    /// put in ClientRockTypes, so edits to one show in the other.
    /// </summary>
    private ObservableCollection<EditableRockType> _rockTypesBeforeChanges;
    /// <summary>
    /// One entry per distinct row key. It is replaced on every Update that gets past its early
    /// returns.
    /// </summary>
    private ObservableCollection<EditableCsvRockType> _csvRockTypes;
    /// <summary>
    /// Maps a row key (lower-cased title followed by lower-cased code) to that row's entry. Update
    /// fills it and ImportCoreLogs reads it with a key built the same way.
    /// </summary>
    private readonly Dictionary<string, EditableRockType> _lookups = new Dictionary<string, EditableRockType>();

    public List<CoreLogItemDTO> GlobalItemTypes {
      get => _globalItemTypes;
      private set {
        if (Equals(_globalItemTypes, value)) {
          return;
        }
        _globalItemTypes = value;
        RaisePropertyChanged(nameof(
          GlobalItemTypes));
      }
    }

    public List<EditableRockType> GlobalEditableRockTypes {
      get => _globalEditableRockTypes;
      private set {
        if (Equals(_globalEditableRockTypes, value)) {
          return;
        }
        _globalEditableRockTypes = value;
        RaisePropertyChanged(nameof(
          GlobalEditableRockTypes));
      }
    }

    public ObservableCollection<EditableRockType> ClientRockTypes {
      get => _clientRockTypes;
      private set {
        if (Equals(_clientRockTypes, value)) {
          return;
        }
        _clientRockTypes = value;
        RaisePropertyChanged(nameof(
          ClientRockTypes));
      }
    }

    public ObservableCollection<EditableRockType> RockTypesBeforeChanges {
      get => _rockTypesBeforeChanges;
      private set {
        if (Equals(_rockTypesBeforeChanges, value)) {
          return;
        }
        _rockTypesBeforeChanges = value;
        RaisePropertyChanged(nameof(
          RockTypesBeforeChanges));
      }
    }

    public ObservableCollection<EditableCsvRockType> CsvRockTypes {
      get => _csvRockTypes;
      private set {
        if (Equals(_csvRockTypes, value)) {
          return;
        }
        _csvRockTypes = value;
        RaisePropertyChanged(nameof(
          CsvRockTypes));
      }
    }

    /// <summary>
    /// A new command is built on each read. PerformImport returns at once while PendingImportResult
    /// is null.
    /// </summary>
    public ICommand ConfirmImportCommand =>
      new MvxCommand(() => {
        PerformImport();
      });

    /// <summary>
    /// Closes the step without dispatching anything or invoking any callback.
    /// </summary>
    public ICommand CancelCommand =>
      new MvxCommand(() => {
        Close(this);
      });

    private bool _createNewType;

    public bool CreateNewType {
      get => _createNewType;
      set {
        if (_createNewType == value) {
          return;
        }
        _createNewType = value;
        RaisePropertyChanged(nameof(
          CreateNewType));
      }
    }

    private string _newTypeTitle;

    public string NewTypeTitle {
      get => _newTypeTitle;
      set {
        if (string.Equals(_newTypeTitle, value, StringComparison.Ordinal)) {
          return;
        }
        _newTypeTitle = value;
        RaisePropertyChanged(nameof(
          NewTypeTitle));
      }
    }

    public ObservableCollection<CoreLogTypeState> CoreLogTypes {
      get => _coreLogTypes;
      private set {
        if (Equals(_coreLogTypes, value)) {
          return;
        }
        _coreLogTypes = value;
        RaisePropertyChanged(nameof(
          CoreLogTypes));
      }
    }

    /// <summary>
    /// Sentinel entry that is compared by reference in SelectedCoreLogType, so choosing it sets
    /// CreateNewType.
    /// </summary>
    private readonly CoreLogTypeState _createNewCoreLogType = new CoreLogTypeState {
      Title = "-- Create new schema type --",
      Items = new List<CoreLogItemDTO>()
    };

    public CoreLogTypeState SelectedCoreLogType {
      get => _selectedCoreLogType;
      set {
        if (Equals(_selectedCoreLogType, value)) {
          return;
        }

        _selectedCoreLogType = value;
        RaisePropertyChanged(nameof(
          SelectedCoreLogType));

        // Reference comparison: only this exact sentinel instance turns CreateNewType on. Update
        // then reruns with the last state it received, so the lists rebuild at once.
        CreateNewType = _selectedCoreLogType == _createNewCoreLogType;
        _forceUpdate = true;
        Update(_lastKnownState);
      }
    }

    private bool _hasRights;

    public bool HasRights {
      get => _hasRights;
      private set {
        if (_hasRights == value) {
          return;
        }
        _hasRights = value;
        RaisePropertyChanged(nameof(
          HasRights));
      }
    }

    private EditableRockType _selectedRockTypeCurrentSchema;
    private bool _forceUpdate;
    private AnnotationGroupDefinition _existingAnnotationGroupDefinition;
    private AnnotationGroupDefinition _savedAnnotationGroupDefinition;

    public EditableRockType SelectedRockTypeCurrentSchema {
      get => _selectedRockTypeCurrentSchema;
      set {
        if (Equals(_selectedRockTypeCurrentSchema, value)) {
          return;
        }

        // Only one type carries Selected at a time, so the old selection is cleared before the new
        // one is set.
        if (_selectedRockTypeCurrentSchema != null) {
          _selectedRockTypeCurrentSchema.Selected = false;
        }

        _selectedRockTypeCurrentSchema = value;
        RaisePropertyChanged(nameof(
          SelectedRockTypeCurrentSchema));

        // A type marked NotUsed is stored as the selection but never gets Selected set.
        if (value != null && !value.NotUsed) {
          _selectedRockTypeCurrentSchema.Selected = true;

          // For a row with candidates, each candidate whose base colour is black gets a suggested
          // colour, and every other candidate has its suggestion cleared. Types created in Update
          // start with BaseColour 0.
          if (_selectedRockTypeCurrentSchema is EditableCsvRockType currentEditableCsvRockType) {
            foreach (var editableRockType in currentEditableCsvRockType.EditableTypes) {
              if (editableRockType.BaseColour.AsColour().IsBlack()) {
                editableRockType.RecommendedColour = NextUnusedUniqueColour();
              } else {
                editableRockType.RecommendedColour = null;
              }
            }
          }
        }
      }
    }

    public override string Label => "Schema";
    public override int Index => 5;

    public CoreLogSchemaViewModel(IStore<AppState> store) : base(store) {
    }

    public void Init(string projectId, string boreholeId) {
      _projectId = projectId;
      _boreholeId = boreholeId;
    }

    /// <summary>
    /// A new input clears any result left from an earlier pass before the step is handled again.
    /// </summary>
    public override void Input(ImportReportContext input) {
      base.Input(input);

      PendingImportResult = null;
      HandleInput(input.DataColumns);
    }

    public void HandleInput(List<PotentialDataColumn> dataColumns) {
      _forceUpdate = true;
    }
    
    /// <summary>
    /// This step needs both a name column and a short-code column, because the row key and all
    /// matching use both.
    /// </summary>
    public static bool CanActivateStep(ImportReportContext result) {
      return result.NameColumn != null && result.ShortCodeColumn != null;
    }

    /// <summary>
    /// Also requires the depth-column and data-selection steps to be satisfied by the same context.
    /// </summary>
    public override bool CanActivate(ImportReportContext result) {
      return DepthColumnSelectionViewModel.CanActivateStep(result) &&
        CoreLogDataSelectionViewModel.CanActivateStep(result) &&
        CanActivateStep(result);
    }

    private class RowDepth {
      public RowDepth(int rowIndex, double depth) {
        RowIndex = rowIndex;
        Depth = depth;
      }

      public int RowIndex {
        get;
      }

      public double Depth {
        get;
      }
    }

    /// <summary>
    /// Picks the candidate whose nearest existing client colour is farthest away. Example:
    /// candidate A is at distances {10, 40} from the client colours and B at {25, 30}; the minimums
    /// are 10 and 25, so B is returned.
    /// </summary>
    private IHaveColour NextUnusedUniqueColour() {
      // Take diverse colours and compute minimum distance to all current colours and find max of min
      var colours = ColourRanges.VisuallyDifferentRange;
      var maxDistance = 0.0;
      IHaveColour furthestColour = null;

      foreach (var colour in colours) {
        var minDistance = DistanceFromCurrentColours(colour);

        // Strict comparison, so the first candidate wins ties. With no client types every minimum
        // is double.MaxValue and the first candidate is returned. If every candidate is at
        // distance 0, null is returned.
        if (minDistance > maxDistance) {
          maxDistance = minDistance;
          furthestColour = colour;
        }
      }

      return furthestColour;
    }

    private double DistanceFromCurrentColours(IHaveColour colour) {
      // Measures against every client type, including types chosen for other rows, so repeated
      // suggestions drift apart.
      var currentColours = ClientRockTypes.Select(x => x.BaseColour.AsColour());

      // Starts at double.MaxValue, which is what comes back when ClientRockTypes is empty.
      var minDistance = double.MaxValue;
      
      foreach (var currentColour in currentColours) {
        var distance = colour.DistanceTo(currentColour);
        minDistance = Math.Min(minDistance, distance);
      }

      return minDistance;
    }

    /// <summary>
    /// Called with store state, and by SelectedCoreLogType with the last state seen. The state is
    /// stored before the early returns so later reruns always have the newest one.
    /// </summary>
    protected override void Update(AppState state) {
      _lastKnownState = state;

      // While a save or import is pending, the lookup that ImportCoreLogs reads must not be
      // rebuilt.
      if (IsBusy) {
        return;
      }

      if (Context?.NameColumn == null) {
        return;
      }

      var project = state.GetProject(_projectId);
      if (project == null) {
        return;
      }

      HasRights = project.PermissionSet.CanAnnotate;
      // Without annotate permission the step shows a failure status instead of building the lists.
      // FailImport gets a null callback here, so nothing else is notified.
      if (!HasRights) {
        FailImport(new Exception("You do not have rights to import logs, please contact your system administrator."), null);
        return;
      }

      // Must run before the row loop, because matching reads ClientRockTypes,
      // GlobalEditableRockTypes and RockTypesBeforeChanges.
      ConfigureAnnotationSchema(state);

      CsvRockTypes = new ObservableCollection<EditableCsvRockType>();

      // Cleared together with CsvRockTypes so every key points at an entry in the current
      // collection.
      _lookups.Clear();

      // Starts at row 1, so row 0 is never treated as data. ImportCoreLogs uses the same range.
      for (var rowIndex = 1; rowIndex < Context.CsvParser.NumberOfRows; rowIndex++) {
        var code = Context.ShortCodeColumn != null
          ? Context.CsvParser.ValueFor(Context.ShortCodeColumn.Column.Item1, rowIndex) ?? string.Empty
          : string.Empty;

        var title = Context.NameColumn != null
          ? Context.CsvParser.ValueFor(Context.NameColumn.Column.Item1, rowIndex) ?? string.Empty
          : string.Empty;

        // Example: title "Sandstone" and code "SST" give the key "sandstonesst". Rows differing
        // only in letter case share one entry.
        var key = title.ToLowerInvariant() + code.ToLowerInvariant();

        // A row with blank name and code is skipped. A repeated key keeps the first row's entry,
        // so later rows reuse that mapping.
        if (!string.IsNullOrWhiteSpace(key) && !_lookups.ContainsKey(key)) {
          // Exact match: the short code equals the row code and the title equals the row title,
          // ignoring case. Null fields compare as "".
          var isExactMatch = new Func<EditableRockType, bool>(coreLogItem =>
            (coreLogItem.ShortCode ?? "").Equals(code, StringComparison.OrdinalIgnoreCase) &&
            (coreLogItem.Title ?? "").Equals(title, StringComparison.OrdinalIgnoreCase));

          // Partial match: either row cell equals either field. Example: a row with title "SST"
          // matches a type whose short code is "SST" even when the type's title differs.
          var isPartialMatch = new Func<EditableRockType, bool>(coreLogItem =>
            (coreLogItem.ShortCode ?? "").Equals(code, StringComparison.OrdinalIgnoreCase) ||
            (coreLogItem.Title ?? "").Equals(code, StringComparison.OrdinalIgnoreCase) ||
            (coreLogItem.ShortCode ?? "").Equals(title, StringComparison.OrdinalIgnoreCase) ||
            (coreLogItem.Title ?? "").Equals(title, StringComparison.OrdinalIgnoreCase));

          // Client types win over global ones. An exact hit maps the row directly, with no list of
          // choices.
          var existing = ClientRockTypes.FirstOrDefault(isExactMatch);
          if (existing != null) {
            // Matches to client
            var type = new EditableCsvRockType(code, title, existing);
            CsvRockTypes.Add(type);
            _lookups.Add(key, type);
          } else {
            var global = GlobalEditableRockTypes.FirstOrDefault(x => isExactMatch(x));
            if (global != null) {
              // Matches to global
              var type = new EditableCsvRockType(code, title, global);
              CsvRockTypes.Add(type);
              _lookups.Add(key, type);
            } else {
              // Matches (0..N) to existing (and N..0 to global)
              var types = new List<EditableRockType>();

              // Candidate order is client partial matches first, then global partial matches whose
              // id is not already in the client list.
              foreach (var editableRockType in ClientRockTypes.Where(isPartialMatch)) {
                types.Add(editableRockType);
              }

              foreach (var editableRockType in GlobalEditableRockTypes.Where(x => !ClientRockTypes.Any(crt => crt._id == x._id) && isPartialMatch(x))) {
                types.Add(editableRockType);
              }

              // The row also gets a brand-new type built from its own title and code, with a fresh
              // id, black base colour and no pattern, marked to be added to the schema.
              if (global == null) {
                var rockType = new RockType {
                  BaseColour = 0,
                  Title = title,
                  Pattern = null,
                  PatternColour = 0,
                  ShortCode = code,
                  _id = Guid.NewGuid().ToString()
                };
                var newRockType = new EditableRockType(rockType) {
                  AddToSchema = true
                };
                types.Add(newRockType);  // Allow creation of new type
                // Only when nothing matched, even partially, are all the group's loaded types
                // offered as well, so the row can be mapped onto one of them.
                if (types.Count == 1) {
                  foreach (var editableRockType in RockTypesBeforeChanges) {
                    types.Add(editableRockType);  // Allow items to be mapped to existing
                  }
                }
              }

              // UpdateClientSchema is passed in so that choosing a candidate can refresh the
              // client schema.
              var t = new EditableCsvRockType(code, title, types, UpdateClientSchema);
              CsvRockTypes.Add(t);
              _lookups.Add(key, t);
            }
          }
        }
      }

      // Brings ClientRockTypes in line with the choices the new row entries start with.
      UpdateClientSchema();
    }

    private void ConfigureAnnotationSchema(AppState state) {
      // Without annotation state for the project, the previous lists stay as they are.
      if (!state.AnnotationState.ProjectAnnotationStates.ContainsKey(_projectId)) {
        return;
      }

      var projectAnnotationState = state.AnnotationState.ProjectAnnotationStates[_projectId];
      // The lists are rebuilt only when DidChange reports a change for this key. Otherwise, edits
      // made to the loaded types survive repeated Updates.
      if (!DidChange(projectAnnotationState.LastUpdated, "projectAnnotatinoState")) {
        return;
      }

      var globalItemTypes = state.CoreLogState.GetItemsFor("lithology", null).ToList();
      GlobalItemTypes = globalItemTypes;
      // Each global lithology item is wrapped as a type that is added to the schema when chosen,
      // and it keeps a reference to its source item.
      GlobalEditableRockTypes = new List<EditableRockType>(GlobalItemTypes.Select(x => new EditableRockType(x) {
        AddToSchema = true,
        GlobalValue = x
      }).ToList());

      RockTypesBeforeChanges = new ObservableCollection<EditableRockType>();
      ClientRockTypes = new ObservableCollection<EditableRockType>();
      
      // The existing group is found by matching its name to the report name. With no match, the
      // client lists stay empty and a new group is created on save.
      _existingAnnotationGroupDefinition = projectAnnotationState.AnnotationGroupDefinitions
        .FirstOrDefault(x => x.Name == Context.ReportName);

      if (_existingAnnotationGroupDefinition != null) {
        foreach (var annotationDefinition in _existingAnnotationGroupDefinition.AnnotationDefinitions) {
          // Missing colours become 0 and a missing short code falls back to the name. The
          // definition's id is kept so that saving updates it rather than adding a duplicate.
          var rockType = new RockType {
            BaseColour = (annotationDefinition.Colour?.AsInt()) ?? 0,
            Title = annotationDefinition.Name,
            Pattern = annotationDefinition.Pattern,
            PatternColour = (annotationDefinition.PatternColour?.AsInt()) ?? 0,
            ShortCode = annotationDefinition.ShortCode ?? annotationDefinition.Name,
            _id = annotationDefinition._id
          };

          var editableRockType = new EditableRockType(rockType);
          RockTypesBeforeChanges.Add(editableRockType);
          ClientRockTypes.Add(editableRockType);
        }
      }
    }

    /// <summary>
    /// Rebuilds the collection in place rather than replacing it, so bindings to ClientRockTypes
    /// keep the same instance.
    /// </summary>
    private void UpdateClientSchema() {
      ClientRockTypes.Clear();

      foreach (var editableRockType in RockTypesBeforeChanges) {
        ClientRockTypes.Add(editableRockType);
      }

      var selectedRockTypesFromSchema = CsvRockTypes.Where(x => x.SelectedFromRockType != null);
      foreach (var editableRockType in selectedRockTypesFromSchema) {
        // Removes duplicates by the collection's equality check, so a type chosen for several
        // rows, or one already loaded, is listed once.
        if (!ClientRockTypes.Contains(editableRockType.SelectedFromRockType)) {
          ClientRockTypes.Add(editableRockType.SelectedFromRockType);
        }
      }
    }

    /// <summary>
    /// Without rights, the step closes and reports false without dispatching anything.
    /// </summary>
    public void Import(Action<bool> doneCallback) {
      if (!HasRights) {
        Close(this);
        doneCallback?.Invoke(false);
        return;
      }

      SaveAnnotationGroupAndInstances(doneCallback);
    }

    private void SaveAnnotationGroupAndInstances(Action<bool> doneCallback) {
      var existing = _existingAnnotationGroupDefinition;
      // With no existing group of this name, a new depth-type group is created and marked as
      // lithology.
      if (existing == null) {
        existing = new AnnotationGroupDefinition() {
          Name = Context.ReportName,
          ProjectId = _projectId,
          AnnotationType = AnnotationTypeEnum.Depth,
          AnnotationDefinitions = new List<AnnotationDefinition>()
        };
        existing.SetAsLithology();
      }

      // Constructing
      var annotations = new List<AnnotationDefinition>();

      foreach (var editAbleRockType in ClientRockTypes) {
        // Client types are matched to the group's current definitions by id. Types from the loaded
        // group find their definition, while chosen global or new types do not.
        var annotationDefinition = existing.AnnotationDefinitions.FirstOrDefault(x => x._id == editAbleRockType._id);

        if (annotationDefinition != null) {
          // Only edited types overwrite the stored pattern and colours. Unchanged definitions are
          // kept as they are.
          if (editAbleRockType.IsDirty) {
            var colour = editAbleRockType.BaseColour.AsColour();
            var patternColour = editAbleRockType.PatternColour.AsColour();

            annotationDefinition.Pattern = editAbleRockType.Pattern;
            // A blank pattern clears the pattern colour, so no colour is stored without a pattern.
            annotationDefinition.PatternColour = string.IsNullOrWhiteSpace(editAbleRockType.Pattern) ? null : new HaveColour {
              R = patternColour.R,
              G = patternColour.G,
              B = patternColour.B
            };
            annotationDefinition.Colour = new HaveColour {
              R = colour.R,
              G = colour.G,
              B = colour.B
            };
          }

          annotations.Add(annotationDefinition);
        } else {
          // A type with no definition becomes a new definition in this group, named by its title.
          var colour = editAbleRockType.BaseColour.AsColour();
          var patternColour = editAbleRockType.PatternColour.AsColour();

          var newAnnotationDefinition = new AnnotationDefinition {
            ProjectId = _projectId,
            AnnotationType = AnnotationTypeEnum.Depth,
            AnnotationGroupId = existing._id,
            Name = editAbleRockType.Title,
            ShortCode = editAbleRockType.ShortCode,
            Pattern = editAbleRockType.Pattern,
            PatternColour = string.IsNullOrWhiteSpace(editAbleRockType.Pattern) ? null : new HaveColour {
              R = patternColour.R,
              G = patternColour.G,
              B = patternColour.B
            },
            Colour = new HaveColour {
              R = colour.R,
              G = colour.G,
              B = colour.B
            }
          };

          annotations.Add(newAnnotationDefinition);
        }
      }

      // The list is replaced, so only definitions for types in ClientRockTypes are kept in the
      // group.
      existing.AnnotationDefinitions = annotations;

      // Saving annotation group definition
      IsBusy = true;
      // IsBusy stays set across the save and through ImportCoreLogs. On success the saved
      // definition, not the local one, is kept, because PerformImport takes its ids from it.
      Dispatch(new SaveAnnotationGroupDefinitionAction(existing, null, b => {
        _savedAnnotationGroupDefinition = b;
        ImportCoreLogs("annotation", doneCallback);
      }, exception => {
        IsBusy = false;
        FailImport(exception, doneCallback);
      }));
    }

    /// <summary>
    /// Reads every data row into a log interval (from and to depth, the rock type chosen for the
    /// row's name and code, the description) for the row's borehole, and offers the result for
    /// confirmation. A row without a borehole, a depth or a chosen rock type is listed as failed.
    /// Rows mapped to a type marked not used are named "N/A", which the import leaves out. Each
    /// borehole's intervals are ordered by start depth and, with AutoMerge, merged. IsBusy stays
    /// set until PerformImport.
    /// </summary>
    private void ImportCoreLogs(string typeKey, Action<bool> doneCallback) {
      var result = new ImportResult {
        Name = Context.ReportName,
        OnDone = doneCallback
      };
      var logsByBorehole = new Dictionary<string, List<BoundaryLog>>();

      // Each row is handled on its own, so a failing row is recorded and the rest still import.
      for (var rowIndex = 1; rowIndex < Context.CsvParser.NumberOfRows; rowIndex++) {
        var boreholeId = BoreholeFor(rowIndex);
        if (boreholeId == null) {
          result.Failures.Add($"Row {rowIndex}: no borehole matches this row.");
          continue;
        }

        var fromDepth = Context.CsvParser.DoubleValueFor(Context.SelectedFromDepthColumn.Item1, rowIndex);
        var toDepth = Context.CsvParser.DoubleValueFor(Context.SelectedEndDepthColumn.Item1, rowIndex);
        if (!fromDepth.HasValue || !toDepth.HasValue) {
          result.Failures.Add($"Row {rowIndex}: the from or to depth is not a number.");
          continue;
        }

        var code = Context.ShortCodeColumn != null
          ? Context.CsvParser.ValueFor(Context.ShortCodeColumn.Column.Item1, rowIndex) ?? string.Empty
          : string.Empty;
        var title = Context.NameColumn != null
          ? Context.CsvParser.ValueFor(Context.NameColumn.Column.Item1, rowIndex) ?? string.Empty
          : string.Empty;
        // Built the same way as in Update, or rows would miss their lookup entries.
        var key = title.ToLowerInvariant() + code.ToLowerInvariant();
        if (!_lookups.TryGetValue(key, out var rockType) ||
            (rockType is EditableCsvRockType csvRockType && csvRockType.SelectedFromRockType == null)) {
          result.Failures.Add($"Row {rowIndex}: no rock type is chosen for '{title}' ({code}).");
          continue;
        }

        // For a row with choices, NotUsed is read from the chosen type rather than from the row
        // entry.
        var notUsed = (rockType as EditableCsvRockType)?.SelectedFromRockType.NotUsed ?? rockType.NotUsed;
        var coreLogItem = rockType.AsCoreLogItem();
        var boundaryLog = new BoundaryLog {
          Id = Guid.NewGuid().ToString(),
          ManualStartDepth = fromDepth,
          EndDepth = toDepth,
          Name = notUsed ? "N/A" : coreLogItem.Title,
          Description = Context.DescriptionColumn != null
            ? Context.CsvParser.ValueFor(Context.DescriptionColumn.Column.Item1, rowIndex)
            : null,
          RockType = coreLogItem
        };

        if (!logsByBorehole.TryGetValue(boreholeId, out var logs)) {
          logs = new List<BoundaryLog>();
          logsByBorehole[boreholeId] = logs;
        }
        logs.Add(boundaryLog);
        // Counts only rows that became intervals; failed rows are counted in Failures instead.
        result.Count++;
      }

      foreach (var boreholeLogs in logsByBorehole) {
        var coreLogState = new CoreLogState {
          Id = Guid.NewGuid().ToString(),
          Name = Context.ReportName,
          Description = Context.ReportDescription,
          TypeKey = typeKey,
          LastUpdated = DateTime.Now,
          BoundaryLogs = boreholeLogs.Value.OrderBy(x => x.ManualStartDepth).ToList()
        };
        // Intervals are stored per borehole, and a later pass for the same borehole would
        // overwrite the earlier one.
        result.CoreLogDictionary[boreholeLogs.Key] = Context.AutoMerge ? MergeLogs(coreLogState) : coreLogState;
      }

      PendingImportResult = result;
    }

    /// <summary>
    /// doneCallback is invoked with false here, so callers waiting on a failure learn of it.
    /// </summary>
    private void FailImport(Exception exception, Action<bool> doneCallback) {
      var result = new ImportResult {
        Status = "An error occurred: " + exception.NiceMessage()
      };

      // The result carries only the status message. IsBusy is cleared so Update can rebuild the
      // lists again.
      PendingImportResult = result;
      IsBusy = false;
      doneCallback?.Invoke(false);
    }

    private ImportResult _pendingImportResult;

    public ImportResult PendingImportResult {
      get => _pendingImportResult;
      set {
        if (Equals(_pendingImportResult, value)) {
          return;
        }
        _pendingImportResult = value;
        // Also signals ConfirmImportCommand, so bindings re-read it and get a new command.
        RaisePropertyChanged(nameof(
          ConfirmImportCommand));
        RaisePropertyChanged(nameof(
          PendingImportResult));
      }
    }

    /// <summary>
    /// Joins neighbouring intervals with the same rock type id and description, and makes each
    /// interval start where the previous one ended. The input's BoundaryLog objects are changed in
    /// place. Example: A 0–1, A 1–2.5, B 2.5–4, B 4.2–5 becomes A 0–2.5 and B 2.5–5. An empty input
    /// gives an empty result.
    /// </summary>
    public CoreLogState MergeLogs(CoreLogState state) {
      var boundaryLogs = new List<BoundaryLog>();
      // The copy keeps the input's id, metadata and published flag, and only the interval list
      // differs.
      var coreLogState = new CoreLogState {
        Id = state.Id,
        Name = state.Name,
        Description = state.Description,
        Published = state.Published,
        TypeKey = state.TypeKey,
        LastUpdated = state.LastUpdated,
        BoundaryLogs = boundaryLogs
      };

      BoundaryLog currentBoundaryLog = null;

      foreach (var boundaryLog in state.BoundaryLogs) {
        if (currentBoundaryLog == null) {
          currentBoundaryLog = boundaryLog;
          continue;
        }

        // A change of type or description ends the current run, which is then stored.
        if ((boundaryLog.RockType?._id != currentBoundaryLog.RockType?._id) ||
            boundaryLog.Description != currentBoundaryLog.Description) {

          currentBoundaryLog.Previous = boundaryLogs.LastOrDefault();
          // Linked to the last stored interval and started at its end depth. Gaps and overlaps
          // between runs are closed, and the first run keeps its own start.
          currentBoundaryLog.ManualStartDepth = currentBoundaryLog.Previous?.EndDepth ?? currentBoundaryLog.ManualStartDepth;

          boundaryLogs.Add(currentBoundaryLog);
        } else {
          // Same type and description: the later interval takes over the run's start depth, so the
          // run reaches the later end depth.
          boundaryLog.ManualStartDepth = currentBoundaryLog.ManualStartDepth;
        }

        currentBoundaryLog = boundaryLog;
      }

      // The last run is never closed inside the loop, so it is stored here.
      if (currentBoundaryLog != null) {
        currentBoundaryLog.Previous = boundaryLogs.LastOrDefault();
        currentBoundaryLog.ManualStartDepth = currentBoundaryLog.Previous?.EndDepth ?? currentBoundaryLog.ManualStartDepth;

        boundaryLogs.Add(currentBoundaryLog);
      }

      return coreLogState;
    }

    /// <summary>
    /// Runs from the confirm command. Each borehole's existing instance of the saved group is
    /// deleted and then replaced by a new one built from its intervals.
    /// </summary>
    public void PerformImport() {
      if (PendingImportResult == null) {
        return;
      }

      var onDone = PendingImportResult.OnDone;
      // Counts the boreholes still waiting for their save to succeed. With an empty dictionary the
      // loop does nothing, so neither onDone nor IsBusy changes.
      var remaining = PendingImportResult.CoreLogDictionary.Count;
      foreach (var item in PendingImportResult.CoreLogDictionary) {
        var boreholeId = item.Key;
        var coreLogState = item.Value;

        var annotationGroupInstance = new AnnotationGroupInstance {
          AnnotationGroupId = _savedAnnotationGroupDefinition._id,
          BoreholeId = boreholeId,
          ProjectId = _projectId,
          Annotations = coreLogState.BoundaryLogs
            .Where(x => x.Name != "N/A")
            .Select(x => {

              // Intervals left out here are "N/A" rows or ones without both depths.
              if (!x.ManualStartDepth.HasValue || !x.EndDepth.HasValue) {
                return default(AnnotationInstance);
              }

              // The first saved definition whose id equals the type's id, or whose name equals the
              // type's title, is used. Intervals with no such definition are dropped.
              var match = _savedAnnotationGroupDefinition.AnnotationDefinitions.FirstOrDefault(ad =>
                ad._id == x.RockType._id ||
                ad.Name == x.RockType.Title);

              if (match == null) {
                return default(AnnotationInstance);
              }

              return new AnnotationInstance {
                AnnotationGroupId = _savedAnnotationGroupDefinition._id,
                ProjectId = _projectId,
                BoreholeId = boreholeId,
                DefinitionId = match._id,
                StartDepth = x.ManualStartDepth.GetValueOrDefault(),
                EndDepth = x.EndDepth.GetValueOrDefault(),
                Description = x.Description
              };
            })
            .Where(x => x != null)
            .ToList()
        };

        if (annotationGroupInstance != null) {
          // The delete runs first and the save only from its success callback, so the borehole
          // never ends up holding the old and new instances together.
          Dispatch(new DeleteAnnotationGroupInstanceAction(_savedAnnotationGroupDefinition, boreholeId, id => {
            Dispatch(new SaveAnnotationGroupInstanceAction(annotationGroupInstance, saved => {
              // Done is reported once every borehole's instance is saved; a failed delete or save
              // fails the import instead.
              if (Interlocked.Decrement(ref remaining) == 0) {
                onDone?.Invoke(true);
                IsBusy = false;
              }
            }, exception => FailImport(exception, onDone)));
          }, exception => FailImport(exception, onDone)));
        }
      }
    }

    /// <summary>
    /// With no borehole column, every row goes to the borehole given to Init.
    /// </summary>
    private string BoreholeFor(int rowIndex) {
      if (Context.BoreholeColumn == null) {
        return _boreholeId;
      }

      var value = Context.CsvParser.ValueFor(Context.BoreholeColumn.Item1, rowIndex)?.ToLowerInvariant();

      foreach (var boreholeInfo in Context.Boreholes) {
        // Both sides are compared lower-cased, and the first borehole with a matching value wins.
        // A null return makes ImportCoreLogs record the row as failed.
        if (boreholeInfo.LowercasedRowValues.Any(x => x.ToLowerInvariant() == value)) {
          return boreholeInfo.BoreholeId;
        }
      }

      return null;
    }

    private ObservableCollection<CoreLogTypeState> _coreLogTypes;
    private CoreLogTypeState _selectedCoreLogType;
    /// <summary>
    /// Holds the last state passed to Update, so a change of SelectedCoreLogType can rerun Update
    /// without a new store notification.
    /// </summary>
    private AppState _lastKnownState;
  }
}
