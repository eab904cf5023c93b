/*
 * Builds the bindable list entries for annotation groups in the mosaic view: one for a group
 * definition that can be added to a borehole, and one for a group already present on a borehole.
 * Both models turn user actions into store dispatches and show dialogs through a callback supplied
 * by the caller instead of opening views themselves. The per-borehole model is refreshed from new
 * store state by UpdateState, and its setters raise change notifications for dependent text and
 * command properties so that bindings read them again. Deletes go through a confirmation dialog,
 * and a failure reported by the store action is shown in a second dialog that has only an OK
 * button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.BoundaryData.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Report;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation
{
    /// <summary>
    /// Entry for a group definition offered on a borehole: it can start annotating with that group
    /// or delete the definition for the whole project.
    /// </summary>
    public class AvailableAnnotationGroupDisplayModel : MvxNotifyPropertyChanged
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            private set
            {
                // Ordinal comparison means only an exact text change raises notifications; setting
                // the same name again does nothing.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }
                _name = value;
                // DeleteText is built from Name, so it must be re-raised whenever Name changes.
                RaisePropertyChanged(() => DeleteText);
                RaisePropertyChanged(() => Name);
            }
        }

        private string _reportTypeString;
        public string ReportTypeString
        {
            get { return _reportTypeString; }
            private set
            {
                if (string.Equals(_reportTypeString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _reportTypeString = value;
                RaisePropertyChanged(() => ReportTypeString);
            }
        }


        /// <summary>
        /// For a definition named "Faults" this reads "Delete 'Faults' for project".
        /// </summary>
        public string DeleteText => $"Delete '{Name}' for project";
        private readonly Action<IMvxViewModel> _showDialog;
        private readonly IStore<AppState> _store;
        private readonly AnnotationGroupDefinition _definition;
        private readonly string _boreholeId;

        public AvailableAnnotationGroupDisplayModel(IStore<AppState> store, AnnotationGroupDefinition definition, string boreholeId, Action<IMvxViewModel> showDialog)
        {
            _boreholeId = boreholeId;
            _definition = definition;
            _store = store;
            _showDialog = showDialog;
            Name = _definition.Name;
            // Lithology is checked first, so a definition that is both lithology and report is
            // labelled "Lithology".
            if (_definition.IsLithology())
            {
                ReportTypeString = "Lithology";
            }
            else if (_definition.IsReport())
            {
                ReportTypeString = "Boundary Report";
            }
            else
            {
                ReportTypeString = "Annotation";
            }
        }

        /// <summary>
        /// Every read of the property creates a new command, which captures this definition and
        /// borehole id.
        /// </summary>
        public System.Windows.Input.ICommand AddCommand => new MvxCommand(() => { _store.Dispatch(new StartAnnotatingWithGroupMessage(_definition, _boreholeId)); });


        public System.Windows.Input.ICommand DeleteProductTypeCommand => new MvxCommand(() =>
        {
            // The layer removal is dispatched at once, before the dialog appears and whatever the
            // user then answers.
            _store.Dispatch(new RemoveBoundaryLayerMessage(_definition._id, _definition.ProjectId));
            var confirmDialogViewModel = new ConfirmDialogViewModel();
            confirmDialogViewModel.ConfigureAsMessageBox($"Delete {_definition.Name}", $"Are you sure that you want to delete '{_definition.Name}' for the entire project?", new DialogConfiguration
            {
                AcceptText = "DELETE",
                RejectText = "CANCEL",
                OnAccepted = () =>
                {
                    // The null argument and the lambda are passed to the delete action; the lambda
                    // receives the exception and builds the error dialog from it.
                    _store.Dispatch(new DeleteAnnotationGroupDefinitionAction(_definition, null, exception =>
                    {

                        var message = exception.NiceMessage();
                        var commandExceptionViewModel = new ConfirmDialogViewModel();
                        // Message priority: the response's problem detail text if there is one,
                        // otherwise the exception's NiceMessage.
                        if (exception is HttpFailureResponse httpFailureResponse)
                        {
                            message = httpFailureResponse.ProblemDetails?.Detail ?? message;
                            // For this problem code the response is read again as
                            // InvalidStateProblemDetails to get the borehole ids listed in the
                            // extra text.
                            if (httpFailureResponse.ProblemDetails?.Code == "422-01")
                            {
                                var problemDetails = httpFailureResponse.As<InvalidStateProblemDetails>();

                                if (problemDetails?.BoreholeIds != null && problemDetails.BoreholeIds.Any())
                                {
                                    var projectState = AppStateSelectors.GetProject(_store.State, _definition.ProjectId);

                                    if (projectState != null)
                                    {
                                        // hasSet adds the heading only before the first name, so
                                        // ids "a" and "b" named X and Y produce "...first:"
                                        // followed by a new line and "X, Y".
                                        var hasSet = false;
                                        foreach (var boreholeId in problemDetails.BoreholeIds)
                                        {
                                            // Ids that are not among the project's loaded
                                            // boreholes are skipped; if none match, the message
                                            // stays as it was.
                                            if (projectState.Boreholes.ContainsKey(boreholeId))
                                            {
                                                var boreholeState = projectState.Boreholes[boreholeId];
                                                if (!hasSet)
                                                {
                                                    message += $"{Environment.NewLine}{Environment.NewLine}Please delete the data for these boreholes first:{Environment.NewLine}{boreholeState.Name}";
                                                    hasSet = true;
                                                }
                                                else
                                                {
                                                    message += $", {boreholeState.Name}";
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        commandExceptionViewModel.ConfigureAsMessageBox("Delete failed", message, new DialogConfiguration
                        {
                            AcceptText = "OK",
                            ShowReject = false
                        });
                        // The error dialog is shown through the same callback as the confirmation
                        // dialog.
                        _showDialog.Invoke(commandExceptionViewModel);
                    }));
                }
            });
            // Nothing is deleted until OnAccepted runs; cancelling only closes the dialog.
            _showDialog.Invoke(confirmDialogViewModel);

        });
    }
    /// <summary>
    /// Entry for a group as it exists on one borehole. It covers visibility as a cross report and
    /// as a layer, annotating mode, publish state, and dialogs for editing, copying, viewing,
    /// merging and reclassifying the boundary data.
    /// </summary>
    public class AnnotationGroupDisplayModel : MvxNotifyPropertyChanged, IGroupDisplayModel
    {
        private AnnotationGroupDefinition _group;
        private readonly IStore<AppState> _store;
        /// <summary>
        /// Bound to store.Dispatch once, so every command and setter dispatches through this
        /// delegate.
        /// </summary>
        private readonly Action<Message> _dispatchAction;
        private readonly Action<IMvxViewModel> _showDialog;
        private bool _canAdd;
        private readonly IMineralColorResolver _colorResolver;
        private readonly string _boreholeId;
        private readonly string _boreholeName;

        private string _reportTypeString;
        public string ReportTypeString
        {
            get { return _reportTypeString; }
            private set
            {
                if (string.Equals(_reportTypeString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _reportTypeString = value;
                // CopyCommand passes ReportTypeString to its dialog, so bindings must fetch a
                // fresh command when the label changes.
                RaisePropertyChanged(() => CopyCommand);
                RaisePropertyChanged(() => ReportTypeString);
            }
        }

        public string DeleteText => $"Delete '{Name}' for {_boreholeName}";

        private bool _hasUnpublishedChanges;
        public bool HasUnpublishedChanges
        {
            get { return _hasUnpublishedChanges; }
            set
            {
                if (_hasUnpublishedChanges == value)
                {
                    return;
                }

                _hasUnpublishedChanges = value;
                // HasNewChanges and PublishCommand both depend on this flag and are re-raised so
                // their bindings update.
                RaisePropertyChanged(() => HasNewChanges);
                RaisePropertyChanged(() => PublishCommand);
                RaisePropertyChanged(() => HasUnpublishedChanges);
            }
        }

        private bool _hasPublished;
        public bool HasPublished
        {
            get { return _hasPublished; }
            set
            {
                if (_hasPublished == value)
                {
                    return;
                }

                _hasPublished = value;
                RaisePropertyChanged(() => HasNewChanges);
                RaisePropertyChanged(() => CanDelete);
                RaisePropertyChanged(() => UnpublishCommand);
                RaisePropertyChanged(() => HasPublished);
            }
        }

        /// <summary>
        /// True only when both flags are set: something has been published and there are edits
        /// since then.
        /// </summary>
        public bool HasNewChanges => HasPublished && HasUnpublishedChanges;

        public AnnotationGroupDisplayModel(IStore<AppState> store, bool canAdd, bool isVisible, bool isAdding, AnnotationGroupDefinition group, string boreholeId, Action<IMvxViewModel> showDialog, IMineralColorResolver colorResolver)
        {
            _group = group;
            _canAdd = canAdd;
            Id = _group._id;
            Name = _group.Name;
            // The borehole name is looked up once here and is null if the selector finds no
            // borehole; DeleteText uses it.
            var borehole = AppStateSelectors.GetBorehole(store.State, group.ProjectId, boreholeId);
            _boreholeName = borehole?.Name;
            _store = store;
            _dispatchAction = store.Dispatch;
            // Assigned to the field and not to IsAdding, so building the model does not dispatch a
            // start or stop annotating message.
            _isAdding = isAdding;
            _showDialog = showDialog;
            IsVisible = isVisible;
            _colorResolver = colorResolver;
            _boreholeId = boreholeId;
            if (_group.IsLithology())
            {
                ReportTypeString = "Lithology";
            }
            else if (_group.IsReport())
            {
                ReportTypeString = "Boundary Report";
            }
            else
            {
                ReportTypeString = "Annotation";
            }

            CanChangeVisibility = true;
        }

        /// <summary>
        /// An update for a different group id is ignored, leaving the model unchanged.
        /// </summary>
        public void UpdateState(AnnotationGroupDefinition updatedGroup, bool isVisible, bool isVisibleAsLayer, bool isAdding)
        {
            if (_group._id != updatedGroup._id)
            {
                return;
            }

            _group = updatedGroup;
            Name = _group.Name;
            IsVisible = isVisible;
            IsVisibleAsLayer = isVisibleAsLayer;
            // The field is written directly to avoid the setter's dispatch, since this state
            // already comes from the store; IsAdding is raised by hand below.
            _isAdding = isAdding;
            if (_group.IsLithology())
            {
                ReportTypeString = "Lithology";
            }
            else if (_group.IsReport())
            {
                ReportTypeString = "Boundary Report";
            }
            else
            {
                ReportTypeString = "Annotation";
            }
            RaisePropertyChanged(() => IsAdding);
        }

        private bool _canChangeVisibility;
        public bool CanChangeVisibility
        {
            get { return _canChangeVisibility; }
            set
            {
                if (_canChangeVisibility == value)
                {
                    return;
                }
                _canChangeVisibility = value;
                RaisePropertyChanged(() => CanChangeVisibility);
            }
        }

        public string Id { get; }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            private set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }
                _name = value;
                // Most command properties capture Name in the configs they build, so each is
                // re-raised to give bindings a command with the new title.
                RaisePropertyChanged(() => DeleteText);
                RaisePropertyChanged(() => ChangeVisibility);
                RaisePropertyChanged(() => CreateBoundaryReportCommand);
                RaisePropertyChanged(() => ChangeLayerVisibility);
                RaisePropertyChanged(() => ChangeClassificationCommand);
                RaisePropertyChanged(() => AutoMergeCommand);
                RaisePropertyChanged(() => CopyCommand);
                RaisePropertyChanged(() => ViewDataCommand);
                RaisePropertyChanged(() => ExportCommand);
                RaisePropertyChanged(() => Name);
            }
        }

        private bool _isVisible;
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if (_isVisible == value)
                {
                    return;
                }
                _isVisible = value;
                RaisePropertyChanged(() => ChangeVisibility);
                RaisePropertyChanged(() => IsVisible);
            }
        }

        private bool _isVisibleAsLayer;
        public bool IsVisibleAsLayer
        {
            get
            {
                return _isVisibleAsLayer;
            }
            set
            {
                if (_isVisibleAsLayer == value)
                {
                    return;
                }
                _isVisibleAsLayer = value;
                RaisePropertyChanged(() => ChangeLayerVisibility);
                RaisePropertyChanged(() => IsVisibleAsLayer);
            }
        }

        private bool _isAdding;
        public bool IsAdding
        {
            get { return _isAdding; }
            set
            {
                // Only a real change dispatches, so repeated sets with the same value do not send
                // duplicate start or stop messages.
                if (_isAdding != value)
                {
                    _isAdding = value;
                    RaisePropertyChanged(() => IsAdding);
                    if (IsAdding)
                    {
                        _dispatchAction.Invoke(new StartAnnotatingWithGroupMessage(_group, _boreholeId));
                    }
                    else
                    {
                        // Stopping names the project, borehole and group, whereas starting passes
                        // the whole group definition.
                        _dispatchAction.Invoke(new StopAnnotatingMessage(_group.ProjectId, _boreholeId, _group._id));
                    }
                }
            }
        }

        public bool CanAdd => _canAdd;

        /// <summary>
        /// Deleting is allowed only while nothing is published; the HasPublished setter raises this
        /// property.
        /// </summary>
        public bool CanDelete => !HasPublished;

        public System.Windows.Input.ICommand ChangeVisibility => new MvxCommand(() =>
        {
            // The flag is flipped first and the branch uses the new value: showing dispatches by
            // project id, hiding by group and borehole id.
            IsVisible = !IsVisible;
            if (IsVisible)
            {
                _dispatchAction.Invoke(new ShowCrossReportMessage(_group.ProjectId, new BoundaryViewConfig
                {
                    Opacity = 0.5,
                    ProviderId = _group._id,
                    ProviderType = BoundaryDataProviders.AnnotationZones,
                    Title = Name
                }));
            }
            else
            {
                _dispatchAction.Invoke(new RemoveCrossReportMessage(_group._id, _boreholeId));
            }
        });

        public System.Windows.Input.ICommand CreateBoundaryReportCommand => new MvxCommand(() =>
        {
            _dispatchAction.Invoke(new CreateBoundaryReportFromAnnogationCollectionAction(_group._id, Name));
        });


        public System.Windows.Input.ICommand ChangeLayerVisibility => new MvxCommand(() =>
        {
           
            // The message is dispatched before the flag is changed; Id equals the group's id, so
            // both branches target the same provider.
            if (IsVisibleAsLayer)
            {
                _dispatchAction.Invoke(new RemoveBoundaryLayerMessage(Id, _group.ProjectId));
                IsVisibleAsLayer = false;
            }
            else
            {
                _dispatchAction.Invoke(new ShowBoundaryLayerMessage(_group.ProjectId, new BoundaryViewConfig
                {
                    Opacity = 0.5,
                    ProviderId = Id,
                    ProviderType = BoundaryDataProviders.AnnotationZones,
                    Title = Name
                }));
                IsVisibleAsLayer = true;
            }
        });

        public System.Windows.Input.ICommand EditCommand => new MvxCommand(() =>
        {
            // Edit reuses the creation dialog, which is seeded with the existing group.
            _showDialog.Invoke(new CreateAnnotationTypeViewModel(_group, _group.ProjectId, _colorResolver, _store));
        });

        public System.Windows.Input.ICommand DeleteCommand => new MvxCommand(() =>
        {
            // As in the project-wide delete, the layer removal is dispatched before the user
            // confirms.
            _dispatchAction.Invoke(new RemoveBoundaryLayerMessage(Id, _group.ProjectId));
            var confirmDialogViewModel = new ConfirmDialogViewModel();
            confirmDialogViewModel.ConfigureAsMessageBox("Delete Boundary Data", $"Are you sure that you want to delete the boundary data for {_group.Name}?", new DialogConfiguration
            {
                AcceptText = "DELETE",
                RejectText = "CANCEL",
                OnAccepted = () =>
                {
                    // The borehole is read from the navigation state when the user accepts, not
                    // from the id given to the constructor.
                    _dispatchAction.Invoke(new DeleteAnnotationGroupInstanceAction(_group, _store.State.NavigationState.BoreholeId, null, exception =>
                    {
                        var commandExceptionViewModel = new ConfirmDialogViewModel();
                        commandExceptionViewModel.ConfigureAsMessageBox("Delete failed", exception.NiceMessage(), new DialogConfiguration
                        {
                            AcceptText = "OK",
                            ShowReject = false
                        });
                        _showDialog.Invoke(commandExceptionViewModel);
                    }));

                }
            });
            _showDialog.Invoke(confirmDialogViewModel);
        });
        /// <summary>
        /// Sharing and undo are not offered for annotation groups; their commands are null.
        /// </summary>
        public bool CanShare => false;
        public System.Windows.Input.ICommand ShareCommand => null;
        public bool CanUndo => false;
        public System.Windows.Input.ICommand UndoCommand => null;
        /// <summary>
        /// Report groups cannot produce another report.
        /// </summary>
        public bool CanCreateReport => !_group.IsReport();

        public System.Windows.Input.ICommand ChangeClassificationCommand => new MvxCommand(() =>
        {
            // The dialog model is resolved from the container, and its Config must be set before
            // it is shown so it targets this group's zones.
            var viewModel = Mvx.Resolve<ChangeSchemaForAllBoundariesViewModel>();
            viewModel.Config = new BoundaryViewConfig
            {
                ProviderId = Id,
                ProviderType = BoundaryDataProviders.AnnotationZones,
                Title = Name
            };
            _showDialog.Invoke(viewModel);
        });

        public System.Windows.Input.ICommand AutoMergeCommand => new MvxCommand(() =>
        {
            var viewModel = Mvx.Resolve<MergeNeighbouringBoundariesViewModel>();
            viewModel.Config = new BoundaryViewConfig
            {
                ProviderId = Id,
                ProviderType = BoundaryDataProviders.AnnotationZones,
                Title = Name
            };
            _showDialog.Invoke(viewModel);
        });

        public bool CanCopy => true;

        public System.Windows.Input.ICommand CopyCommand => new MvxCommand(() =>
        {
            // The copy dialog also gets the type label, so lithology, report and annotation data
            // are identified to it.
            var viewModel = new CopyBoundaryDataViewModel(_store, new BoundaryViewConfig
            {
                ProviderId = Id,
                ProviderType = BoundaryDataProviders.AnnotationZones,
                Title = Name
            }, ReportTypeString);
            _showDialog.Invoke(viewModel);
        });

        public System.Windows.Input.ICommand ViewDataCommand => new MvxCommand(() =>
        {
            var viewModel = new ShowBoundaryDataViewModel(_store, new BoundaryViewConfig
            {
                ProviderId = Id,
                ProviderType = BoundaryDataProviders.AnnotationZones,
                Title = Name
            });
            _showDialog.Invoke(viewModel);
        });
        public System.Windows.Input.ICommand ExportCommand => new MvxCommand(() =>
        {
            // Export runs immediately through the resolved exporter, with no dialog in between.
            Mvx.Resolve<IReportExporter>().Export(new BoundaryViewConfig
            {
                ProviderId = Id,
                ProviderType = BoundaryDataProviders.AnnotationZones,
                Title = Name
            });
        });
        public System.Windows.Input.ICommand PublishCommand => new MvxCommand(() =>
        {

            // Without unpublished edits the command does nothing, so a stale binding cannot send
            // an empty publish.
            if (!HasUnpublishedChanges)
            {
                return;
            }

            // The request covers only this borehole, although the request type takes a list.
            var boreholeIds = new List<string>
            {
                _boreholeId
            };
            _dispatchAction.Invoke(new PublishAnnogationGroupInstancesAction(new AnnotationGroupPublishChangeRequest
            {
                AnnotationGroupId = _group._id,
                ProjectId = _group.ProjectId,
                BoreholeIds = boreholeIds
            }, null));
        });

        public System.Windows.Input.ICommand UnpublishCommand => new MvxCommand(() =>
        {
            // Unpublishing is skipped when nothing is published; like publishing, it is limited to
            // this one borehole.
            if (!HasPublished)
            {
                return;
            }
            var boreholeIds = new List<string>
            {
                _boreholeId
            };
            _dispatchAction.Invoke(new UnpublishAnnogationGroupInstancesAction(new AnnotationGroupPublishChangeRequest
            {
                AnnotationGroupId = _group._id,
                ProjectId = _group.ProjectId,
                BoreholeIds = boreholeIds
            }, null));
        });
    }
}
