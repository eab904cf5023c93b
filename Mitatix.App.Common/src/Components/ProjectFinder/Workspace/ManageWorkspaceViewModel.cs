/*
 * Backs a dialog that edits the workspace selected on the current project. On each store Update it
 * keeps the project id. The first time both the project and its selected workspace are present, it
 * copies title, description, published and default flags into editable properties, builds one row
 * per layer whose show, hide and delete actions dispatch messages, and dispatches
 * StartWorkspaceEditMessage. Later updates follow the workspace save state to set IsBusy and
 * Error, and close the view once a save is done. Accept checks the title and dispatches
 * SaveWorkspace with an edited copy; Cancel dispatches a cancel message and closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using IXTADOR.Shared.Services.Workspace;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Workspace
{
    public class ManageWorkspaceViewModel : MvxComponent<AppState>
    {
        /// <summary>
        /// One row of the layers list: its identity, its title, whether it loads visibly when the
        /// workspace opens, and callbacks set by the owner that the row's commands run.
        /// </summary>
        public class WorkspaceLayerInfo : MvxNotifyPropertyChanged
        {
            public WorkspaceLayerInfo(string id, string title)
            {
                UniqueId = id;
                Title = title;
            }

            private string _uniqueId;

            public string UniqueId
            {
                get => _uniqueId;
                set
                {
                    if (string.Equals(_uniqueId, value, StringComparison.Ordinal))
                    {
                        return;
                    }

                    _uniqueId = value;
                    RaisePropertyChanged(() => UniqueId);
                }
            }

            private string _title;

            public string Title
            {
                get => _title;
                set
                {
                    if (string.Equals(_title, value, StringComparison.Ordinal))
                    {
                        return;
                    }

                    _title = value;
                    RaisePropertyChanged(() => Title);
                }
            }

            private bool _isVisible;

            public bool IsVisible
            {
                get => _isVisible;
                set
                {
                    if (_isVisible == value)
                    {
                        return;
                    }

                    _isVisible = value;
                    // The tooltip and both commands are raised with IsVisible, so bound views
                    // refresh them together.
                    RaisePropertyChanged(() => VisibilityToolTip);
                    RaisePropertyChanged(() => ShowLayerCommand);
                    RaisePropertyChanged(() => HideLayerCommand);
                    RaisePropertyChanged(() => IsVisible);
                }
            }

            public string VisibilityToolTip
            {
                get
                {
                    if (!IsVisible)
                    {
                        return "This layer is selectable when the workspace is opened, but it is not loaded automatically.";
                    }
                    return "This layer is loaded and visible when the workspace is opened.";
                }
            }


            private Action _deleteAction;
            public Action DeleteAction
            {
                get => _deleteAction;
                set
                {
                    if (Equals(_deleteAction, value))
                    {
                        return;
                    }

                    _deleteAction = value;
                    RaisePropertyChanged(() => DeleteCommand);
                    RaisePropertyChanged(() => DeleteAction);
                }
            }

            /// <summary>
            /// A new command is built on each read; with no DeleteAction set it does nothing.
            /// </summary>
            public ICommand DeleteCommand => new MvxCommand(() => DeleteAction?.Invoke());



            private Action _showLayerAction;
            public Action ShowLayerAction
            {
                get => _showLayerAction;
                set
                {
                    if (Equals(_showLayerAction, value))
                    {
                        return;
                    }

                    _showLayerAction = value;
                    RaisePropertyChanged(() => ShowLayerCommand);
                    RaisePropertyChanged(() => ShowLayerAction);
                }
            }

            /// <summary>
            /// Runs the show callback, then flips IsVisible instead of setting it, so the row's
            /// state toggles from whatever it was.
            /// </summary>
            public ICommand ShowLayerCommand => new MvxCommand(() =>
            {
                ShowLayerAction?.Invoke();
                IsVisible = !IsVisible;
            });

            private Action _hideLayerAction;
            public Action HideLayerAction
            {
                get => _hideLayerAction;
                set
                {
                    if (Equals(_hideLayerAction, value))
                    {
                        return;
                    }

                    _hideLayerAction = value;
                    RaisePropertyChanged(() => HideLayerCommand);
                    RaisePropertyChanged(() => HideLayerAction);
                }
            }

            /// <summary>
            /// Runs the hide callback, then flips IsVisible, the same way ShowLayerCommand does.
            /// </summary>
            public ICommand HideLayerCommand => new MvxCommand(() =>
            {
                HideLayerAction?.Invoke();
                IsVisible = !IsVisible;
            });
        }

        private readonly IWorkspaceWriteModel _writeModel;
        /// <summary>
        /// Stays null until the first update that finds a selected workspace; that update fills the
        /// editable properties once, and later updates skip that block.
        /// </summary>
        private WorkspaceDTO _workspace;
        /// <summary>
        /// Taken from navigation state at the first update where it is non-empty and then kept, so
        /// later navigation changes do not alter the id that messages carry.
        /// </summary>
        private string _projectId;  

        private enum ManageWorkspaceViewState
        {
            Information,
            Layers
        }

        /// <summary>Backing field for ViewState.</summary>
        private ManageWorkspaceViewState _viewState;

        /// <summary>
        /// Picks the information pane or the layers pane; IsViewingLayers and IsViewingInformation
        /// derive from it and are raised on every change.
        /// </summary>
        private ManageWorkspaceViewState ViewState
        {
            get => _viewState;
            set
            {
                if (_viewState == value)
                {
                    return;
                }

                _viewState = value;
                RaisePropertyChanged(() => IsViewingLayers);
                RaisePropertyChanged(() => IsViewingInformation);
                RaisePropertyChanged(() => ViewState);
            }
        }

        /// <summary>Backing field for IsBusy.</summary>
        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>Backing field for Error.</summary>
        private string _error;

        public string Error
        {
            get => _error;
            private set
            {
                if (string.Equals(_error, value, StringComparison.Ordinal))
                {
                    return;
                }

                _error = value;
                RaisePropertyChanged(() => Error);
            }
        }

        public ICommand ViewInformationCommand => new MvxCommand(() => ViewState = ManageWorkspaceViewState.Information);

        public ICommand ViewLayersCommand => new MvxCommand(() => ViewState = ManageWorkspaceViewState.Layers);

        public bool IsViewingLayers => ViewState == ManageWorkspaceViewState.Layers;

        public bool IsViewingInformation => ViewState == ManageWorkspaceViewState.Information;

        /// <summary>
        /// Stays true until the first save-state change is seen; that first change only syncs
        /// IsBusy and Error and cannot close the view.
        /// </summary>
        private bool _firstUpdate = true;
        public ManageWorkspaceViewModel(IStore<AppState> store, IWorkspaceWriteModel writeModel) : base(store)
        {
            _writeModel = writeModel;
        }

        /// <summary>
        /// Uses the product's alias name if set, else its name, followed by the sensor name; when
        /// no product matches, it falls back to sensor and product id, e.g. sensor "X" and id 7
        /// give "X: Product 7".
        /// </summary>
        private string FindProductTitle(ProjectState project,WorkspaceLayer workspaceLayer)
        {
            var product = FindProduct(project, workspaceLayer);

            if (product != null)
            {
                return $"{product.AliasName ?? product.Name} ({product.SensorName})";
            }

            return $"{workspaceLayer.Sensor}: Product {workspaceLayer.ProductId}";
        }

        /// <summary>
        /// Flattens every borehole's image product sensors, sections and subsections, treating null
        /// boreholes and null collections as empty, and returns the first subsection whose UniqueId
        /// equals the layer's, or null.
        /// </summary>
        private IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSubSection FindProduct(ProjectState project, WorkspaceLayer workspaceLayer)
        {
            var boreholesWithProducts = project.Boreholes.Values;
            var allSensors = boreholesWithProducts.SelectMany(x => x?.ImageProducts?.Sensors ??
                             Enumerable.Empty<IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSensor>());

            var allSections = allSensors.SelectMany(x => x.Sections ??
                              Enumerable.Empty<IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSection>());

            var allSubSections = allSections.SelectMany(x => x.SubSections ??
                                 Enumerable.Empty<IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSubSection>());

            return allSubSections.FirstOrDefault(x => x.UniqueId == workspaceLayer.UniqueId);
        }

        /// <summary>
        /// Prefers the matching entry among the default layer config's visible layers. Otherwise it
        /// builds a new ConfiguredLayer from FindProduct's result, which may be null, with fixed
        /// arguments 0.5 and 0.
        /// </summary>
        private Mitatix.App.Common.Services.Image.ConfiguredLayer FindConfiguredLayer(AppState state,
            ProjectState project,
            WorkspaceLayer workspaceLayer)
        {
            var layerConfig = Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Selectors.GetDefaultLayerConfig(state);

            var visibleLayer = layerConfig?.VisibleLayers?.FirstOrDefault(x => x.Product.UniqueId == workspaceLayer.UniqueId);

            if (visibleLayer != null)
            {
                return visibleLayer;
            }

            return new Mitatix.App.Common.Services.Image.ConfiguredLayer(FindProduct(project, workspaceLayer), 0.5, 0,
                workspaceLayer);
        }

        protected override void Update(AppState state)
        {
            // The id is captured once and reused by every later message, including the cancel
            // message.
            if (string.IsNullOrEmpty(_projectId))
            {
                _projectId = state.NavigationState.ProjectId;
            }

            //Loading workspace
            if (_workspace == null)
            {
                // Get the selected workspace details
                var project = AppStateSelectors.GetProject(state, state.NavigationState.ProjectId);

                // Wait for the project to load
                if (project == null)
                {
                    // Because _workspace stays null, the next Update runs this whole block again.
                    return; // Don't update because project is not loaded
                }

                // A null selected workspace leaves _workspace null, so the next Update retries
                // from the start.
                _workspace = project.SelectedWorkspace;

                //something is wrong we can't manage if we don't have a workspace selected
                if (_workspace == null)
                {
                    return; // Don't update because no workspace
                }

                // Fill in properties of main information pane
                Title = _workspace.Title; 
                Description = _workspace.Description;
                IsPublished = _workspace.AccessControl.Everyone == "View";
                // Must come after IsPublished, because the IsPublished setter resets IsDefault to
                // false; in the other order a default workspace would load as not default.
                IsDefault = _workspace.IsDefault;

                // Create layer info
                Layers = _workspace.Layers.OrderByDescending(x => x.Order).Select(x =>
                {
                    // Rows come in descending Order, and an untitled layer takes its title from
                    // FindProductTitle. The show action uses the borehole id from the state seen
                    // during this first update and looks up the product when clicked. The hide
                    // action sends the configured layer's product id, falling back to the layer's
                    // own id.
                    var info = new WorkspaceLayerInfo(x.UniqueId,
                        x.Title ?? FindProductTitle(project, x))
                    {
                        IsVisible = x.Visible,
                        ShowLayerAction = () => Dispatch(new ShowLayerMessage(_projectId,
                            state.NavigationState.BoreholeId,
                            FindProduct(project, x),
                            x)),
                        HideLayerAction = () =>
                            Dispatch(new HideLayerMessage(FindConfiguredLayer(state, project, x).Product?.UniqueId ?? x.UniqueId))
                    };
                    // Set after the initializer because the lambda refers to info itself.
                    info.DeleteAction = () =>
                    {
                        Dispatch(new RemoveLayerFromWorkspaceMessage(x.UniqueId));
                        // The rows are built once into a list, so each delete produces a new list
                        // without this row.
                        Layers = Layers.Where(y => y != info).ToList();
                    };
                    return info;
                }).ToList();

                     

                // Dispatched once, after the properties are filled; ActionCanceled later
                // dispatches CancelWorkspaceEditMessage for the same project.
                Dispatch(new StartWorkspaceEditMessage(project._id));

                // DialogTitle reads _workspace, so it is raised only now that the workspace is
                // set.
                RaisePropertyChanged(() => DialogTitle);
            }

            //Monitor the dispatch activity so we can tell the user that something is going on
            if (DidChange(state.NavigationState.WorkspaceSaveState.ChangedDate))
            {
                // This runs only when DidChange reports a new ChangedDate, so repeated updates
                // without save activity leave IsBusy and Error alone.
                IsBusy = state.NavigationState.WorkspaceSaveState.IsBusy;
                Error = state.NavigationState.WorkspaceSaveState.Error;

                //if we did anything that caused a save and it finished close this view
                if (!_firstUpdate && state.NavigationState.WorkspaceSaveState.Done)
                {
                    Close(this);
                }

                // Cleared only inside this block, so a save state already marked Done when the
                // dialog opens cannot close it.
                _firstUpdate = false;
            }
        }

        /// <summary>
        /// Reads _workspace, which Update sets before raising this property.
        /// </summary>
        public string DialogTitle => $"Manage workspace: {_workspace.Title}";

        /// <summary>Backing field for Title.</summary>
        private string _title;

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                // Title, Description, IsDefault and IsPublished each raise AcceptCommand too, so
                // bindings pick up a new command instance.
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>Backing field for Description.</summary>
        private string _description;

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                _description = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => Description);
            }
        }

        /// <summary>Backing field for IsDefault.</summary>
        private bool _isDefault;

        public bool IsDefault
        {
            get => _isDefault;
            set
            {
                if (_isDefault == value)
                {
                    return;
                }

                _isDefault = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => IsDefault);
            }
        }

        /// <summary>Backing field for Layers.</summary>
        private IEnumerable<WorkspaceLayerInfo> _layers;

        /// <summary>
        /// Rows are replaced as a whole list, never changed in place; each new list is a new
        /// reference, so every replacement raises Layers.
        /// </summary>
        public IEnumerable<WorkspaceLayerInfo> Layers
        {
            get => _layers;
            set
            {
                if (Equals(_layers, value))
                {
                    return;
                }

                _layers = value;
                RaisePropertyChanged(() => Layers);
            }
        }

        /// <summary>Backing field for CanDelete.</summary>
        private bool _canDelete;

        public bool CanDelete
        {
            get => _canDelete;
            set
            {
                if (_canDelete == value)
                {
                    return;
                }
                _canDelete = value;
                RaisePropertyChanged(() => CanDelete);
            }
        }

        /// <summary>Backing field for IsPublished.</summary>
        private bool _isPublished;

        public bool IsPublished
        {
            get => _isPublished;
            set
            {
                if (_isPublished == value)
                {
                    return;
                }

                // Any change, in either direction, is followed by clearing IsDefault below.
                _isPublished = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => IsPublished);

                //Published workspaces can't be default!
                IsDefault = false;

                // Publishing forces CanDelete off; unpublishing leaves CanDelete as it was.
                if (_isPublished)
                {
                    CanDelete = false;
                }
            }
        }

        /// <summary>
        /// Like the other commands here, a new instance is built on each read.
        /// </summary>
        public ICommand CancelCommand => new MvxCommand(ActionCanceled);

        public ICommand AcceptCommand => new MvxCommand(ActionAccepted);

        /// <summary>
        /// Dispatches deletion of the workspace as loaded, using the write model; this command
        /// neither closes the view nor asks for confirmation.
        /// </summary>
        public ICommand DeleteCommand => new MvxCommand(() => Dispatch(new DeleteWorkspace(_writeModel, _workspace)));


        private void ActionAccepted()
        {
            // A null, empty or whitespace title sets Error and dispatches nothing.
            if (string.IsNullOrWhiteSpace(Title))
            {
                Error = "Please enter a title for your workspace.";
                return;
            }

            // The edits go onto the copy, and Everyone access is written as "View" when published
            // or "None" otherwise, the same test Update uses when loading.
            var workspace = _workspace.Copy();
            workspace.AccessControl.Everyone = IsPublished ? "View" : "None";
            workspace.Title = Title;
            workspace.Description = Description;
            workspace.IsDefault = IsDefault;

            // True only when switching a workspace from not default to default; e.g. loaded false
            // and now true gives true, while loaded true and still true gives false.
            var updatingAsDefault = !_workspace.IsDefault && IsDefault;

            // The read model is resolved from the container at accept time; the view closes later,
            // when Update sees the save state finish.
            Dispatch(new SaveWorkspace(_writeModel, Mvx.Resolve<IWorkspaceReadModel>(), workspace, updatingAsDefault));
        }

        private void ActionCanceled()
        {
            // Dispatches with the captured project id, then closes at once without waiting on any
            // save state.
            Dispatch(new CancelWorkspaceEditMessage(_projectId));
            Close(this);
        }
    }
}
