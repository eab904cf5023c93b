/*
 * A dialog view model that creates a new annotation group definition or edits an existing one, in
 * two steps. The constructor seeds it either from the group being edited or, for a new group, from
 * the store's per-project annotation state. NextCommand resolves the chosen schema option (new,
 * shared reference or copy from another project) and sets SchemaTypeSelected. AcceptCommand then
 * validates the edited definitions, builds an AnnotationGroupDefinition and dispatches a save
 * action whose callbacks close the dialog or show an error. Command properties return a new
 * MvxCommand on every get, so raising a change for NextCommand, AcceptCommand or AddAction makes
 * bindings fetch a fresh instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Mineral;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation
{
    public class CreateAnnotationTypeViewModel : MvxViewModel
    {

        /// <summary>
        /// AcceptCommand checks this for "Boundary Report" and "Lithology"; any other value,
        /// including null and "Borehole Zones", marks the group as borehole zones. New groups start
        /// as "Borehole Zones".
        /// </summary>
        public string SelectedBoundaryType
        {
            get => _selectedBoundaryType;
            set
            {
                if (string.Equals(_selectedBoundaryType, value))
                    return;

                _selectedBoundaryType = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => SelectedBoundaryType);
            }
        }
        public bool Busy
        {
            get => _busy;
            set
            {
                if (_busy == value)
                    return;

                _busy = value;
                RaisePropertyChanged(() => Busy);
            }
        }
        /// <summary>
        /// Closes without dispatching anything, so nothing edited in the dialog is saved.
        /// </summary>
        public ICommand CancelCommand => new MvxCommand(() => { Close(this); });
        /// <summary>
        /// Gate between the two steps: AcceptCommand refuses to save until NextCommand, or the
        /// constructor when editing, sets this to true.
        /// </summary>
        public bool SchemaTypeSelected
        {
            get => _schemaTypeSelected;
            private set
            {
                if (_schemaTypeSelected == value)
                    return;

                _schemaTypeSelected = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => SchemaTypeSelected);
            }
        }
        /// <summary>
        /// NewSchema, SharedSchema and CopySchema are read by NextCommand in that order, so if more
        /// than one is true the first one wins.
        /// </summary>
        public bool NewSchema
        {
            get => _newSchema;
            set
            {
                if (_newSchema == value)
                    return;

                _newSchema = value;
                RaisePropertyChanged(() => NextCommand);
                RaisePropertyChanged(() => NewSchema);
            }
        }
        /// <summary>
        /// Besides choosing the option, AcceptCommand uses this flag to allow a group with no
        /// definitions of its own. The setter also clears any shown error.
        /// </summary>
        public bool SharedSchema
        {
            get => _sharedSchema;
            set
            {
                if (_sharedSchema == value)
                    return;

                _sharedSchema = value;
                RaisePropertyChanged(() => NextCommand);
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => SharedSchema);
                Error = null;
            }
        }
        public bool CopySchema
        {
            get => _copySchema;
            set
            {
                if (_copySchema == value)
                    return;

                _copySchema = value;
                RaisePropertyChanged(() => NextCommand);
                RaisePropertyChanged(() => CopySchema);
                Error = null;
            }
        }
        public bool HasMultipleProjects
        {
            get => _hasMultipleProjects;
            private set
            {
                if (_hasMultipleProjects == value)
                    return;

                _hasMultipleProjects = value;
                RaisePropertyChanged(() => HasMultipleProjects);
            }
        }

        /// <summary>
        /// NextCommand copies this selection's Value into SchemaGroupId, which is saved as the
        /// group's SchemaGroupId.
        /// </summary>
        public SelectableKeyValue<string> SelectedReferenceSchema
        {
            get => _selectedReferenceSchema;
            set
            {
                // SelectableKeyValue does not override Equals, so this compares references and two
                // instances with equal data count as different.
                if (Equals(_selectedReferenceSchema, value))
                {
                    return;
                }

                _selectedReferenceSchema = value;
                RaisePropertyChanged(() => NextCommand);
                RaisePropertyChanged(() => ReferenceSchemaText);
                RaisePropertyChanged(() => SelectedReferenceSchema);
            }
        }
        /// <summary>
        /// Only one entry, so a new group's type defaults to Boundary through FirstOrDefault in the
        /// constructor.
        /// </summary>
        public IEnumerable<SelectableKeyValue<AnnotationTypeEnum>> SelectableAnnotationTypes { get; } = new List<SelectableKeyValue<AnnotationTypeEnum>>
        {
            new SelectableKeyValue<AnnotationTypeEnum>("Boundary", AnnotationTypeEnum.Boundary)
        };
        public IEnumerable<string> SelectableBoundaryTypes { get; } = new List<string>
        {
            "Boundary Report",
            "Lithology",
            "Borehole Zones"
        };
        /// <summary>
        /// Filled only for new groups, from the current project's groups whose HasReferenceSchema
        /// is false.
        /// </summary>
        public ObservableCollection<SelectableKeyValue<string>> CurrentProjectSchemas { get; } = new ObservableCollection<SelectableKeyValue<string>>();
        public ObservableCollection<SelectableKeyValue<string>> AvailableProjects { get; } = new ObservableCollection<SelectableKeyValue<string>>();

        public SelectableKeyValue<string> SelectedProject
        {
            get => _selectedProject;
            set
            {
                if (Equals(_selectedProject, value))
                {
                    return;
                }

                _selectedProject = value;
                RaisePropertyChanged(() => NextCommand);
                RaisePropertyChanged(() => SelectedProject);

                // Cleared before the null check, so deselecting the project also empties its
                // schema list.
                SelectedProjectSchemas.Clear();
                if (_selectedProject == null)
                {
                    return;
                }

                // With no annotation state for the chosen project in the store, the schema list
                // stays empty and the error asks the user to open that project.
                if (!_store.State.AnnotationState.ProjectAnnotationStates.ContainsKey(_selectedProject.Value))
                {
                    Error = "Please navigate to this project to retrieve its schemas.";
                    return;
                }

                // Groups that have HasReferenceSchema set are filtered out and are not offered as
                // copy sources.
                foreach (var schema in _store.State.AnnotationState.ProjectAnnotationStates[_selectedProject.Value].AnnotationGroupDefinitions.Where((x => !x.HasReferenceSchema)))
                {
                    SelectedProjectSchemas.Add(new SelectableKeyValue<string>(schema.Name, schema._id));
                }
            }
        }

        public ObservableCollection<SelectableKeyValue<string>> SelectedProjectSchemas { get; } = new ObservableCollection<SelectableKeyValue<string>>();

        public SelectableKeyValue<string> SelectedCopySchema
        {
            get => _selectedCopySchema;
            set
            {
                if (Equals(_selectedCopySchema, value))
                {
                    return;
                }

                _selectedCopySchema = value;
                RaisePropertyChanged(() => NextCommand);
                RaisePropertyChanged(() => SelectedCopySchema);
            }
        }

        /// <summary>
        /// Clears the previous error, then handles the first selected option. Each failure path
        /// sets Error and leaves SchemaTypeSelected unchanged, so the user stays on the first step.
        /// </summary>
        public ICommand NextCommand => new MvxCommand(() =>
        {
            Error = null;

            if (NewSchema)
            {
                SchemaTypeSelected = true;
                return;
            }

            if (SharedSchema)
            {
                if (SelectedReferenceSchema == null)
                {
                    Error = "Please select a schema to reference.";
                    return;
                }

                SchemaGroupId = SelectedReferenceSchema.Value;
                SchemaTypeSelected = true;
                return;
            }

            if (CopySchema)
            {
                if (SelectedProject == null)
                {
                    Error = "Please select a project to copy the schema from.";
                    return;
                }

                if (SelectedCopySchema == null)
                {
                    Error = "Please select a schema to copy.";
                    return;
                }

                // Looks up the chosen schema by id among the selected project's groups in the
                // current store state.
                var schema = _store.State.AnnotationState.ProjectAnnotationStates[SelectedProject.Value].AnnotationGroupDefinitions.FirstOrDefault(x => x._id == SelectedCopySchema.Value);
                if (schema == null)
                {
                    Error = "Could not load the schema for copy.";
                    return;
                }

                // The sort flag is set before the copies are added, so the setter's reset of every
                // Order to zero reaches only definitions already in the list. The copies keep
                // whatever Order their copied definitions give them.
                SortAlphabetically = schema.SortAlphabetically;
                foreach (var annotationDefinition in schema.AnnotationDefinitions)
                {
                    // Definitions are appended to AnnotationDefinitions without clearing it first.
                    // Each display model gets a callback that removes it from this list.
                    AnnotationDefinitions.Add(new AnnotationDefinitionDisplayModel(
                        annotationDefinition.CopySchema(), 
                        me => AnnotationDefinitions.Remove(me), 
                        _colorResolver));
                }

                SchemaTypeSelected = true;
                return;
            }

            // Reached only when none of the three schema options is set.
            Error = "Please select a schema option.";
        });

        /// <summary>
        /// Validation runs in a fixed order: step completed, at least one definition unless shared,
        /// every definition named, no definition-level ValidationError. The first failure sets
        /// Error and stops, so only one message shows at a time.
        /// </summary>
        public ICommand AcceptCommand => new MvxCommand(() =>
        {
            if (!SchemaTypeSelected)
            {
                Error = "Schema type is not selected.";
                return;
            }

            // A shared group may be empty because its schema comes from the referenced group.
            if (AnnotationDefinitions.Count == 0 && !SharedSchema)
            {
                Error = "Please add an annotation before saving the group.";
                return;
            }

            foreach (var annotation in AnnotationDefinitions)
            {
                if (string.IsNullOrWhiteSpace(annotation.Name))
                {
                    Error = "Please ensure that all annotations have a name.";
                    return;
                }
            }

            foreach (var error in AnnotationDefinitions)
            {
                if (error.ValidationError != null)
                {
                    Error = error.ValidationError;
                    return;
                }
            }

            // _id is the original group's id when editing and null when creating.
            var newAnnotationGroupDefinition = new AnnotationGroupDefinition
            {
                Name = Name,
                _id = _originalAnnogationGroupDefinition?._id,
                ProjectId = _projectId,
                SchemaGroupId = SchemaGroupId,
                AnnotationType = AnnotationType,
                SortAlphabetically = SortAlphabetically,
                AnnotationDefinitions = AnnotationDefinitions.Select(x => x.ToDefinition()).ToList()
            };

            if (SelectedBoundaryType == "Boundary Report")
            {
                newAnnotationGroupDefinition.SetAsReport();
            }
            else if (SelectedBoundaryType == "Lithology")
            {
                newAnnotationGroupDefinition.SetAsLithology();
            }
            else
            {
                newAnnotationGroupDefinition.SetAsBoreholeZones();
            }

            // Every definition is stamped with the dialog's project, the annotation type and the
            // original group id, which is null for a new group.
            foreach (var annotationDefinition in newAnnotationGroupDefinition.AnnotationDefinitions)
            {
                annotationDefinition.ProjectId = _projectId;
                annotationDefinition.AnnotationType = AnnotationType;
                annotationDefinition.AnnotationGroupId = _originalAnnogationGroupDefinition?._id;
            }

            // Originals whose _id no longer appears among the saved definitions. Example:
            // originals A, B, C and saved A, C plus a new one gives [B]. The list stays null when
            // creating.
            List<AnnotationDefinition> deletedAnnotations = null;
            if (_originalAnnogationGroupDefinition?.AnnotationDefinitions != null)
            {
                deletedAnnotations = _originalAnnogationGroupDefinition.AnnotationDefinitions
                    .Where(oldAnnotation =>
                        !newAnnotationGroupDefinition.AnnotationDefinitions.Any(newAnnotation =>
                            oldAnnotation._id == newAnnotation._id)).ToList();
            }

            // Busy stays true after a successful save because the dialog closes. Only the failure
            // callback resets it.
            Busy = true;
            _dispatchAction(new SaveAnnotationGroupDefinitionAction(
                newAnnotationGroupDefinition,
                deletedAnnotations,
                x =>
                {
                    // The caller's callback runs only when a saved group comes back. The dialog
                    // closes either way.
                    if (AnnotationGroupSavedAction != null && x != null)
                    {
                        AnnotationGroupSavedAction(x);
                    }
                    Close(this);
                },
                exception =>
                {
                    Busy = false;
                    Error = exception.NiceMessage();
                }));
        });

        /// <summary>
        /// Adds a blank definition. In manual order it goes last: with three definitions it gets
        /// Order 3. In alphabetical mode it gets 0 and sorts by name.
        /// </summary>
        public ICommand AddAction => new MvxCommand(() =>
        {
            var newAnnotationDefinition = new AnnotationDefinitionDisplayModel(null, me => { AnnotationDefinitions.Remove(me); }, _colorResolver);
            newAnnotationDefinition.Order = SortAlphabetically ? 0 : AnnotationDefinitions.Count;
            AnnotationDefinitions.Add(newAnnotationDefinition);
        });

        private Action<AnnotationGroupDefinition> _annotationGroupSavedAction;
        /// <summary>
        /// Supplied by the caller to receive the saved group before the dialog closes.
        /// </summary>
        public Action<AnnotationGroupDefinition> AnnotationGroupSavedAction
        {
            get => _annotationGroupSavedAction;
            set
            {
                if (Equals(_annotationGroupSavedAction, value))
                    return;

                _annotationGroupSavedAction = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => AnnotationGroupSavedAction);
            }
        }

        private SelectableKeyValue<AnnotationTypeEnum> _selectableAnnotationType;
        /// <summary>
        /// Mirrors the selected entry's Value into AnnotationType, which AcceptCommand writes onto
        /// the group and onto each definition.
        /// </summary>
        public SelectableKeyValue<AnnotationTypeEnum> SelectedAnnotationType
        {
            get => _selectableAnnotationType;
            set
            {
                if (Equals(SelectedAnnotationType, value))
                    return;

                _selectableAnnotationType = value;
                AnnotationType = value.Value;
                RaisePropertyChanged(() => SelectedAnnotationType);
            }
        }

        private AnnotationTypeEnum _annotationType;
        public AnnotationTypeEnum AnnotationType
        {
            get => _annotationType;
            set
            {
                if (_annotationType == value)
                    return;

                _annotationType = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => AnnotationType);
            }
        }

        private ObservableCollection<AnnotationDefinitionDisplayModel> _annotationDefinitions = new ObservableCollection<AnnotationDefinitionDisplayModel>();
        public ObservableCollection<AnnotationDefinitionDisplayModel> AnnotationDefinitions
        {
            get => _annotationDefinitions;
            set
            {
                if (Equals(_annotationDefinitions, value))
                    return;

                _annotationDefinitions = value;
                RaisePropertyChanged(() => NextCommand);
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => AddAction);
                RaisePropertyChanged(() => AnnotationDefinitions);
            }
        }

        private IHaveColour _colour;
        public IHaveColour Colour
        {
            get => _colour;
            set
            {
                if (Equals(_colour, value))
                    return;

                _colour = value;
                RaisePropertyChanged(() => Colour);
            }
        }

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value))
                    return;

                _name = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => Name);
            }
        }

        private string _schemaGroupId;
        private string _selectedBoundaryType;

        /// <summary>
        /// Private: set by NextCommand for a shared schema, or by the constructor from the edited
        /// group.
        /// </summary>
        private string SchemaGroupId
        {
            get => _schemaGroupId;
            set
            {
                if (string.Equals(_schemaGroupId, value))
                    return;

                _schemaGroupId = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => ReferenceSchemaText);
                RaisePropertyChanged(() => SchemaGroupId);
            }
        }

        /// <summary>
        /// Non-null only when a reference id and a reference selection both exist. It tells the
        /// user that the definitions are managed by the referenced group.
        /// </summary>
        public string ReferenceSchemaText
        {
            get
            {
                if (SchemaGroupId != null && SelectedReferenceSchema != null)
                {
                    return $"The schema is managed by the {SelectedReferenceSchema.DisplayName} logging type, please configure {SelectedReferenceSchema.DisplayName} to modify the available schema.";
                }
                return null;
            }
        }

        private string _error;
        private bool _busy;
        private bool _newSchema;
        private bool _sharedSchema;
        private bool _copySchema;
        private bool _schemaTypeSelected;
        private bool _hasMultipleProjects;
        private SelectableKeyValue<string> _selectedReferenceSchema;
        private SelectableKeyValue<string> _selectedProject;
        private SelectableKeyValue<string> _selectedCopySchema;

        /// <summary>
        /// Message shown to the user. Null means no error, and several setters and NextCommand
        /// clear it.
        /// </summary>
        public string Error
        {
            get => _error;
            set
            {
                if (string.Equals(_error, value))
                    return;

                _error = value;
                RaisePropertyChanged(() => Error);
            }
        }

        /// <summary>
        /// Pairs a display name with a value for the dialog's pickers. With no Equals override,
        /// selection setters compare instances by reference.
        /// </summary>
        public class SelectableKeyValue<T>
        {
            public SelectableKeyValue(string displayName, T value)
            {
                DisplayName = displayName;
                Value = value;
            }

            public string DisplayName { get; set; }
            public T Value { get; set; }
        }

        /// <summary>
        /// True by default, so new groups start in alphabetical order.
        /// </summary>
        private bool _sortAlphabetically = true;

        /// <summary>
        /// Turning alphabetical order on sets every Order to zero, so the Order-then-Name ordering
        /// falls back to names. SortOrderChanged fires after either change.
        /// </summary>
        public bool SortAlphabetically
        {
            get => _sortAlphabetically;
            set
            {
                if (_sortAlphabetically == value)
                    return;

                _sortAlphabetically = value;
                RaisePropertyChanged(() => AddAction);
                RaisePropertyChanged(() => SortAlphabetically);

                if (_sortAlphabetically)
                {
                    foreach (var annotationDefinition in AnnotationDefinitions)
                    {
                        annotationDefinition.Order = 0;           
                    }
                }

                SortOrderChanged?.Invoke();
            }
        }

        private Action _sortOrderChanged;
        /// <summary>
        /// Hook for the view to re-sort its list after the order or the sort mode changes.
        /// </summary>
        public Action SortOrderChanged {
            get => _sortOrderChanged;
            set
            {
                if (Equals(_sortOrderChanged, value))
                {
                    return;
                }

                _sortOrderChanged = value;
                RaisePropertyChanged(() => SortOrderChanged);
            }
        } 

        /// <summary>
        /// Moves dragged just before onto and renumbers every item from zero in its current
        /// Order-then-Name sequence. Example: A0, B1, C2, D3 with D dropped onto B gives A0, D1,
        /// B2, C3. When dragged and onto are the same item it is skipped and keeps its old Order.
        /// </summary>
        public void ChangeAnnotationDefinitionOrder(AnnotationDefinitionDisplayModel dragged, AnnotationDefinitionDisplayModel onto)
        {
            var startIndex = 0;
            // ToList takes a snapshot, so the Order values written during the loop do not change
            // the order being walked.
            foreach (var annotationDefinitionDisplayModel in AnnotationDefinitions.OrderBy(x => x.Order).ThenBy(x => x.Name).ToList())
            {
                if (annotationDefinitionDisplayModel == dragged)
                {
                    continue;
                }

                if (annotationDefinitionDisplayModel == onto)
                {
                    dragged.Order = startIndex;
                    startIndex++;
                }

                annotationDefinitionDisplayModel.Order = startIndex;
                startIndex++;
            }

            // Switches to manual order. If alphabetical order was on, the setter has already
            // invoked SortOrderChanged, so it fires twice in that case.
            SortAlphabetically = false;
            SortOrderChanged?.Invoke();
        }

        private readonly IStore<AppState> _store;
        /// <summary>
        /// Saves go through the store's Dispatch, and the action's callbacks report the outcome.
        /// </summary>
        private readonly Action<Message> _dispatchAction;
        private readonly AnnotationGroupDefinition _originalAnnogationGroupDefinition;
        private readonly string _projectId;
        private readonly IMineralColorResolver _colorResolver;

        /// <summary>
        /// An existing group means editing, and the option step is skipped. Null means creating,
        /// and the project and schema pickers are filled from the store.
        /// </summary>
        public CreateAnnotationTypeViewModel(AnnotationGroupDefinition annotationGroupDefinition, string projectId, IMineralColorResolver colorResolver, IStore<AppState> store)
        {
            _projectId = projectId;
            _colorResolver = colorResolver;
            _originalAnnogationGroupDefinition = annotationGroupDefinition;
            _store = store;
            _dispatchAction = store.Dispatch;

            if (_originalAnnogationGroupDefinition != null)
            {
                // Definitions are added before SortAlphabetically is assigned. The default is
                // already true, so the setter only runs when the original is false, and that path
                // never resets Order. Saved orders are therefore kept.
                Name = _originalAnnogationGroupDefinition.Name;
                foreach (var annotationDefinition in _originalAnnogationGroupDefinition.AnnotationDefinitions)
                {
                    AnnotationDefinitions.Add(new AnnotationDefinitionDisplayModel(annotationDefinition, me => AnnotationDefinitions.Remove(me), _colorResolver));
                }
                SortAlphabetically = _originalAnnogationGroupDefinition.SortAlphabetically;

                SelectedAnnotationType = SelectableAnnotationTypes.FirstOrDefault(x => x.Value == _originalAnnogationGroupDefinition.AnnotationType);
                // Restores the boundary type from the group's report-type description, which
                // AcceptCommand later maps back.
                SelectedBoundaryType = _originalAnnogationGroupDefinition.ReportTypeDescription();
                SchemaGroupId = _originalAnnogationGroupDefinition.SchemaGroupId;
                // SharedSchema is turned on only when the referenced group is found in the current
                // project's state. Otherwise it stays false, and AcceptCommand then requires at
                // least one definition.
                if (!string.IsNullOrWhiteSpace(SchemaGroupId))
                {
                    if (_store.State.AnnotationState.ProjectAnnotationStates.ContainsKey(_projectId))
                    {
                        var referenceSchema = _store.State.AnnotationState.ProjectAnnotationStates[_projectId].AnnotationGroupDefinitions
                            .FirstOrDefault(x => x._id == SchemaGroupId);
                        if (referenceSchema != null)
                        {
                            SelectedReferenceSchema = new SelectableKeyValue<string>(referenceSchema.Name, referenceSchema._id);
                            SharedSchema = true;
                        }
                    }
                }

                // Editing goes straight to the definition step.
                SchemaTypeSelected = true;
            }
            else
            {
                // A new group defaults to the first annotation type and to borehole zones.
                SelectedAnnotationType = SelectableAnnotationTypes.FirstOrDefault();
                SelectedBoundaryType = "Borehole Zones";
                if (_store.State.AnnotationState.ProjectAnnotationStates.ContainsKey(_projectId))
                {
                    foreach (var schema in _store.State.AnnotationState.ProjectAnnotationStates[_projectId].AnnotationGroupDefinitions.Where((x => !x.HasReferenceSchema)))
                    {
                        CurrentProjectSchemas.Add(new SelectableKeyValue<string>(schema.Name, schema._id));
                    }
                }

                // Offers every project that has annotation state and that AppStateSelectors
                // resolves to a project.
                foreach (var keyValuePair in _store.State.AnnotationState.ProjectAnnotationStates)
                {
                    var project = AppStateSelectors.GetProject(store.State, keyValuePair.Key);
                    if (project != null)
                    {
                        AvailableProjects.Add(new SelectableKeyValue<string>(project.Name, project._id));
                    }
                }

                // Preselects the current project, and the SelectedProject setter fills its
                // copyable schemas. If the current project has no annotation state, nothing is
                // selected.
                SelectedProject = AvailableProjects.FirstOrDefault(x => x.Value == _projectId);
                HasMultipleProjects = AvailableProjects.Count > 1;
            }
        }

    }
}
