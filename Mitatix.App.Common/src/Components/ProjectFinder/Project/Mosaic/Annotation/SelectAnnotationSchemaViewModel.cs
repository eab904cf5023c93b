/*
 * Drives a dialog that assigns an annotation definition and a description to one annotation
 * instance, optionally after creating a new definition first. Init must run before any command. It
 * checks the store for a selected project and loaded annotations, fills missing ids on the passed
 * instance, and resolves the group plus the schema group whose definitions are offered. It then
 * lists those definitions with the current one preselected. Saving, adding and deleting are
 * dispatched to the store with callbacks that clear Busy: success reports through the
 * schemaSelected callback and closes the dialog, and failure puts the exception's message in
 * Error.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages;
using Mitatix.App.Common.General.Factories;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation
{
    public class SelectAnnotationSchemaViewModel : MvxViewModel
    {
        private ObservableCollection<AnnotationDefinitionDisplayModel> _annotations = new ObservableCollection<AnnotationDefinitionDisplayModel>();

        private readonly IStore<AppState> _store;
        private readonly IMineralColorResolverFactory _colorResolverFactory;
        /// <summary>
        /// Per-project resolver obtained in Init and handed to each definition display model built
        /// from the schema.
        /// </summary>
        private IXTADOR.Shared.Services.Mineral.IMineralColorResolver _colorResolver;
        /// <summary>
        /// Caller's callback from Init: it receives (definition, saved instance) after a save,
        /// (null, null) after a delete and (null, Instance) on cancel.
        /// </summary>
        private Action<AnnotationDefinition, AnnotationInstance> _schemaSelectedAction;
        private bool _isSaving;
        private string _error;
        /// <summary>
        /// Group is the group the instance belongs to, while SchemaGroup supplies the listed
        /// definitions and, for new ones, the group id and annotation type. They are the same
        /// object unless Group.HasReferenceSchema is set.
        /// </summary>
        private AnnotationGroupDefinition _group;
        private AnnotationGroupDefinition _schemaGroup;
        private AnnotationInstance _instance;
        private string _description;
        /// <summary>
        /// Draft definition while the user is adding one; null otherwise, which is what IsAdding
        /// reports.
        /// </summary>
        private AnnotationDefinitionDisplayModel _newAnnotationDefinition;
        private AnnotationDefinitionDisplayModel _selectedAnnotationDefinitation;

        /// <summary>
        /// Set around each dispatched store action and cleared in both its success and failure
        /// callbacks.
        /// </summary>
        public bool Busy
        {
            get
            {
                return _isSaving;
            }
            set
            {
                if (_isSaving == value)
                    return;
                
                _isSaving = value;
                RaisePropertyChanged(() => Busy);
            }
        }

        /// <summary>
        /// Written by Init's checks, by validation of a new definition and by failed store actions.
        /// </summary>
        public string Error
        {
            get
            {
                return _error;
            }
            private set
            {
                if (string.Equals(_error, value))
                    return;

                _error = value;
                RaisePropertyChanged(() => SaveNewDefinitionCommand);
                RaisePropertyChanged(() => Error);
            }
        }

        public ObservableCollection<AnnotationDefinitionDisplayModel> Annotations
        {
            get
            {
                return _annotations;
            }
            private set
            {
                if (Equals(_annotations, value))
                    return;

                _annotations = value;
                RaisePropertyChanged(() => Annotations);
            }
        }

        public AnnotationGroupDefinition Group
        {
            get
            {
                return _group;
            }
            private set
            {
                if (Equals(_group, value))
                    return;

                _group = value;
                RaisePropertyChanged(() => SaveNewDefinitionCommand);
                RaisePropertyChanged(() => Group);
            }
        }

        public AnnotationGroupDefinition SchemaGroup
        {
            get
            {
                return _schemaGroup;
            }
            private set
            {
                if (Equals(_schemaGroup, value))
                    return;

                _schemaGroup = value;
                RaisePropertyChanged(() => AddAnnotationDefinitionCommand);
                RaisePropertyChanged(() => SaveNewDefinitionCommand);
                RaisePropertyChanged(() => SchemaGroup);
            }
        }

        public AnnotationInstance Instance
        {
            get
            {
                return _instance;
            }
            private set
            {
                if (Equals(_instance, value))
                    return;

                _instance = value;
                RaisePropertyChanged(() => DeleteInstanceCommand);
                RaisePropertyChanged(() => SaveChangesCommand);
                RaisePropertyChanged(() => SaveNewDefinitionCommand);
                RaisePropertyChanged(() => CancelCommand);
                RaisePropertyChanged(() => Instance);
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (string.Equals(_description, value))
                    return;

                _description = value;
                RaisePropertyChanged(() => SaveChangesCommand);
                RaisePropertyChanged(() => SaveNewDefinitionCommand);
                RaisePropertyChanged(() => Description);
            }
        }

        /// <summary>
        /// Each read of a command property builds a new MvxCommand, so the change notifications
        /// raised by the setters make bindings read a fresh command.
        /// </summary>
        public ICommand DeleteInstanceCommand
        {
            get
            {
                return new MvxCommand(() => {
                    // An instance with a blank _id is not deleted; the command returns before
                    // setting Busy or showing any dialog.
                    if (string.IsNullOrWhiteSpace(Instance._id))
                        return;

                    // Busy is set before the confirmation dialog opens. Rejecting dismisses
                    // the dialog and clears Busy.
                    Busy = true;
                    Error = null;
                    
                    var confirmDeleteLogDialog = new ConfirmDialogViewModel();
                    confirmDeleteLogDialog.ConfigureAsMessageBox("Delete Entry", $"Are you sure that you want to delete the log entry from {Instance.StartDepth.PrettyFormatNumber()} to {Instance.EndDepth.PrettyFormatNumber()}?",
                        new DialogConfiguration
                        {
                            AcceptText = "DELETE", RejectText = "CANCEL", OnAccepted = () => {
                                ChangePresentation(new MvxDialogHint(this));
                                // On success the callback receives (null, null), unlike cancel,
                                // which passes the instance, and this dialog closes; on failure it
                                // stays open with Error set.
                                _store.Dispatch(new DeleteAnnotationInstanceAction(Instance, savedInstance => {
                                    Busy = false;
                                    if (_schemaSelectedAction != null)
                                        _schemaSelectedAction(null, null);
                                    Close(this);
                                }, exception => {
                                    Busy = false;
                                    Error = exception.NiceMessage();
                                }));
                            }, OnRejected = () => {
                                ChangePresentation(new MvxDialogHint(this));
                                Busy = false;
                            }
                        });

                    ChangePresentation(new MvxDialogHint(confirmDeleteLogDialog));
                });
            }
        }

        public ICommand AddAnnotationDefinitionCommand
        {
            get
            {
                return new MvxCommand(() => {
                    // The draft's removal callback clears NewAnnotationDefinition, which leaves
                    // add mode.
                    NewAnnotationDefinition = new AnnotationDefinitionDisplayModel(null, me => { NewAnnotationDefinition = null; }, _colorResolver);
                    // Order is 0 for an alphabetically sorted schema; otherwise it is the count of
                    // existing definitions, so a schema with 4 definitions gives the draft order
                    // 4.
                    NewAnnotationDefinition.Order = SchemaGroup.SortAlphabetically ? 0 : SchemaGroup.AnnotationDefinitions.Count();
                });
            }
        }

        public ICommand SaveNewDefinitionCommand
        {
            get
            {
                return new MvxCommand(() => {
                    if (NewAnnotationDefinition == null)
                        return;

                    // Assigning the validation text also clears an earlier error when the draft is
                    // valid; a non-blank message stops the save.
                    Error = NewAnnotationDefinition.ValidationError;
                    if (!string.IsNullOrWhiteSpace(Error))
                        return;

                    // The project comes from Group, but the group id and annotation type come from
                    // SchemaGroup, so with a reference schema the new definition is stored in the
                    // schema group.
                    var d = NewAnnotationDefinition.ToDefinition();
                    d.ProjectId = Group.ProjectId;
                    d.AnnotationGroupId = SchemaGroup._id;
                    d.AnnotationType = SchemaGroup.AnnotationType;

                    Busy = true;
                    _store.Dispatch(new SaveAnnotationDefinitionAction(d, annotationDefinition => {
                        Busy = false;

                        // The saved definition is selected and SaveChangesCommand runs at once, so
                        // one action both creates the definition and assigns it. The setter
                        // accepts this model, though it is not in Annotations, only if its Name
                        // matches the draft that is still set.
                        SelectedAnnotationDefinition = new AnnotationDefinitionDisplayModel(annotationDefinition, null, null);
                        SaveChangesCommand.Execute(null);
                    }, exception => {
                        Busy = false;
                        Error = exception.NiceMessage();
                    }));
                });
            }
        }

        public ICommand SaveChangesCommand
        {
            get
            {
                return new MvxCommand(() => {
                    // With no selection nothing is dispatched and Busy stays false.
                    if (SelectedAnnotationDefinition == null)
                        return;

                    // The instance is edited in place before dispatch, and the old definition id
                    // and description are kept so the failure callback can restore them on the
                    // caller's object.
                    var originalDefinitionId = Instance.DefinitionId;
                    Instance.DefinitionId = SelectedAnnotationDefinition._id;

                    var originalDescription = Instance.Description;
                    Instance.Description = Description;

                    Busy = true;
                    _store.Dispatch(new SaveAnnotationInstanceAction(Instance, savedInstance => {
                        Busy = false;
                        // The callback gets a definition rebuilt from the selected display model,
                        // together with the instance returned by the save.
                        if (_schemaSelectedAction != null)
                            _schemaSelectedAction(SelectedAnnotationDefinition.ToDefinition(), savedInstance);
                        Close(this);
                    }, exception => {
                        Instance.DefinitionId = originalDefinitionId;
                        Instance.Description = originalDescription;

                        Busy = false;
                        Error = exception.NiceMessage();
                    }));
                });
            }
        }

        public bool IsAdding
        {
            get
            {
                return (NewAnnotationDefinition != null);
            }
        }

        public AnnotationDefinitionDisplayModel NewAnnotationDefinition
        {
            get
            {
                return _newAnnotationDefinition;
            }
            set
            {
                if (Equals(_newAnnotationDefinition, value))
                    return;
                _newAnnotationDefinition = value;
                RaisePropertyChanged(() => AddAnnotationDefinitionCommand);
                RaisePropertyChanged(() => SaveNewDefinitionCommand);
                RaisePropertyChanged(() => IsAdding);
                RaisePropertyChanged(() => CancelCommand);
                RaisePropertyChanged(() => NewAnnotationDefinition);
            }
        }

        public SelectAnnotationSchemaViewModel(IStore<AppState> store, IMineralColorResolverFactory colorResolverFactory)
        {
            _store = store;
            _colorResolverFactory = colorResolverFactory;
        }

        /// <summary>
        /// Each check that fails sets Error and returns at once, so later steps do not run and the
        /// state stays only partly filled in.
        /// </summary>
        public void Init(string annotationGroupId, Action<AnnotationDefinition, AnnotationInstance> schemaSelected, AnnotationInstance instance)
        {
            var projectId = _store.State.NavigationState.ProjectId;

            if (projectId == null)
            {
                Error = "Project has not been selected.";
                return;
            }

            if (!_store.State.AnnotationState.ProjectAnnotationStates.ContainsKey(projectId))
            {
                Error = $"Annotations have not been retrieved for project {projectId}.";
                return;
            }

            if (instance == null)
            {
                Error = "Annotation instance has not been selected.";
                return;
            }

            _colorResolver = _colorResolverFactory.GetResolver(projectId);
            _schemaSelectedAction = schemaSelected;
            Instance = instance;
            // Only missing ids are filled, from navigation state and the given group id; ids
            // already on the instance are kept. The passed object itself is modified.
            Instance.ProjectId = Instance.ProjectId ?? projectId;
            Instance.BoreholeId = Instance.BoreholeId ?? _store.State.NavigationState.BoreholeId;
            Instance.AnnotationGroupId = Instance.AnnotationGroupId ?? annotationGroupId;
            // Description starts from the instance's text and is written back to it only by
            // SaveChangesCommand.
            Description = Instance.Description;

            var group = _store.State.AnnotationState.ProjectAnnotationStates[projectId]
                .AnnotationGroupDefinitions.FirstOrDefault(x => x._id == annotationGroupId);

            if (group == null)
            {
                Error = $"Annotations group {annotationGroupId} is undefined for project {projectId}.";
                return;
            }

            Group = group;

            // A group with a reference schema borrows the definitions of the group named by
            // SchemaGroupId; both lookups search the same project's group definitions.
            if (!Group.HasReferenceSchema)
            {
                SchemaGroup = Group;
            }
            else
            {
                var schemaGroup = _store.State.AnnotationState.ProjectAnnotationStates[projectId]
                .AnnotationGroupDefinitions.FirstOrDefault(x => x._id == Group.SchemaGroupId);

                if (schemaGroup == null)
                {
                    Error = $"Annotations group {Group.SchemaGroupId} is undefined for project {projectId}.";
                    return;
                }

                SchemaGroup = schemaGroup;
            }

            // The matching display model is preselected by writing the field directly, which skips
            // the setter's checks and command notifications; if several definitions share the
            // instance's DefinitionId, the last one wins.
            foreach (var d in SchemaGroup.AnnotationDefinitions)
            {
                var display = new AnnotationDefinitionDisplayModel(d, null, _colorResolver);
                Annotations.Add(display);

                if (d._id == Instance.DefinitionId)
                {
                    _selectedAnnotationDefinitation = display;
                    RaisePropertyChanged(() => SelectedAnnotationDefinition);
                }
            }
        }

        public AnnotationDefinitionDisplayModel SelectedAnnotationDefinition
        {
            get
            {
                return _selectedAnnotationDefinitation;
            }
            // Ignores null and repeated values, and rejects any model that is neither in
            // Annotations nor named like the current draft.
            set
            {
                if (Equals(_selectedAnnotationDefinitation, value))
                    return;
                
                if (value == null)
                    return;

                if (!Annotations.Contains(value) && NewAnnotationDefinition?.Name != value.Name)
                    return;

                _selectedAnnotationDefinitation = value;
                RaisePropertyChanged(() => SaveChangesCommand);
                RaisePropertyChanged(() => SaveNewDefinitionCommand);
                RaisePropertyChanged(() => SelectedAnnotationDefinition);
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                // Cancel backs out of add mode first: with a draft open it only drops the draft
                // and clears Error, and a second cancel reports (null, Instance) and closes.
                return new MvxCommand(() => {
                    if (NewAnnotationDefinition != null)
                    {
                        NewAnnotationDefinition = null;
                        Error = null;
                        return;
                    }

                    if (_schemaSelectedAction != null)
                        _schemaSelectedAction(null, Instance);

                    Close(this);
                });
            }
        }
    }
}
