/*
 * Mirrors the navigation part of a Redux-style app state into bindable properties for a navigation
 * bar. Each Update compares the state's project, editing mode, borehole and box ids with its own
 * copies, looks up display names through AppStateSelectors, and raises change notifications so
 * bound views refresh. The first Update also runs Initialize once, which fills the same fields and
 * checks whether the stored username is a public user whose launch argument becomes the URL query.
 * The navigation commands dispatch unselect actions, routed through the delegate's callback when a
 * delegate is set. CopyUrl builds a link from the ids and the user, puts it on the clipboard and
 * shows a toast that a dispatcher timer hides after two seconds.
 */
using IXTADOR.Shared.Services.Authentication;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;
    using System.Windows.Threading;
    using global::IXTADOR.Shared.Services.Clipboard;
    using global::Newtonsoft.Json;
    using Common.Redux;
    using Mosaic.Boxes;
    using Mosaic.Tasks.Share;
    using MvvmCross.Core.ViewModels;

    using ActionsCreator = Common.Components.ActionsCreator;

    /// <summary>
    /// Receives each AppState through the overridden Update. Every setter below returns early on an
    /// equal value, so notifications fire only on real changes.
    /// </summary>
    public class NavigationBarViewModel : MvxComponent<AppState>
    {
        /// <summary>
        /// Base of every link built by Url. The path and query are appended straight after it, so
        /// it carries no trailing slash.
        /// </summary>
        public const string Domain = "https://launch.sharedviews.example";

        private readonly IClipboardService _clipboardService;
        private readonly ICredentialStore _credentialStore;
        /// <summary>
        /// Built in the constructor, started by CopyUrl and stopped by the ToastDismiss handler, so
        /// each copy leads to a single tick that hides the toast.
        /// </summary>
        private DispatcherTimer _timer;
        private INavigationBarDelegate _delegate;
        private string _projectName;
        private NavigationState.EditingState _currentlyEditing;
        private string _editingProjectType;
        private string _boreholeName;
        private string _boxName;
        private bool _canShareView;
        /// <summary>
        /// A null value here means not yet determined: IsPublicUser, HasProject and HasBox keep
        /// null until code below assigns them.
        /// </summary>
        private bool? _isPublicUser;
        private bool? _hasProject;
        private bool _hasBorehole;
        private bool? _hasBox;
        /// <summary>
        /// Set when the state carries a borehole detail and the box id is unchanged, and it forces
        /// CanCopyUrl to false. Update resets it after Initialize and then recomputes it.
        /// </summary>
        private bool _unsupportedUrl;
        private string _user;
        private string _projectId;
        private string _boreholeId;
        private string _boxId;
        private bool _showLinkCopied;
        private string _shareHint;
        private bool _canGoToProjectSelection;
        private bool _isEditingProject;
        private bool _canGoToBoreholeSelection;
        private bool _canGoToBoxSelection;
        /// <summary>
        /// Makes Initialize run its body on the first call only. It is volatile, so a write on one
        /// thread is seen by reads on another.
        /// </summary>
        private volatile bool _initialized;

        #region Commands
        /// <summary>
        /// Each command getter returns a new MvxCommand around a private handler. The Delegate
        /// setter raises notifications for these properties so bindings pick up fresh instances.
        /// </summary>
        public ICommand GoToProjectSelectionCommand
        {
            get
            {
                return new MvxCommand(this.GoToProjectSelection);
            }
        }

        public ICommand GoToProjectEditCommand
        {
            get
            {
                return new MvxCommand(this.GoToProjectEditCommandHandler);
            }
        }

        public ICommand GoToBoreholeSelectionCommand
        {
            get
            {
                return new MvxCommand(this.GoToBoreholeSelection);
            }
        }

        public ICommand GoToBoxSelectionCommand
        {
            get
            {
                return new MvxCommand(this.GoToBoxSelection);
            }
        }

        public ICommand CopyUrlCommand
        {
            get
            {
                return new MvxCommand(this.CopyUrl);
            }
        }

        public ICommand PublishViewCommand
        {
            get
            {
                // Resolves the MvvmCross view model loader and loads a ShareBoreholeViewModel with
                // no parameters. The as-cast yields null for any other result type, and then no
                // dialog is shown.
                return new MvxCommand(() =>
                {
                    var shareVm = MvvmCross
                        .Platform.Mvx.Resolve<MvvmCross.Core.ViewModels.IMvxViewModelLoader>()
                        .LoadViewModel(
                            new MvvmCross.Core.ViewModels.MvxViewModelRequest(typeof(ShareBoreholeViewModel), null, null),
                            null) as ShareBoreholeViewModel;
                    if (shareVm != null)
                    {
                        this.ShowDialog(shareVm);
                    }
                });
            }
        }
        #endregion
        #region Properties

        public INavigationBarDelegate Delegate
        {
            get { return this._delegate; }
            set
            {
                // Besides Delegate itself, this raises notifications for the four navigation
                // commands, because their handlers check Delegate when they run.
                if (Equals(this._delegate, value)) return;
                this._delegate = value;
                this.RaisePropertyChanged(nameof(GoToProjectSelectionCommand));
                this.RaisePropertyChanged(nameof(GoToProjectEditCommand));
                this.RaisePropertyChanged(nameof(GoToBoreholeSelectionCommand));
                this.RaisePropertyChanged(nameof(GoToBoxSelectionCommand));
                this.RaisePropertyChanged(nameof(this.Delegate));
            }
        }

        public string ProjectName
        {
            get { return this._projectName; }
            private set
            {
                if (string.Equals(this._projectName, value, StringComparison.Ordinal)) return;
                this._projectName = value;
                this.RaisePropertyChanged(nameof(this.ProjectName));
            }
        }
        public NavigationState.EditingState CurrentlyEditing
        {
            get { return this._currentlyEditing; }
            private set
            {
                if (this._currentlyEditing == value) return;
                this._currentlyEditing = value;
                // CanCopyUrl is computed from CurrentlyEditing and has no setter, so its
                // notification is raised here.
                this.RaisePropertyChanged(nameof(this.CanCopyUrl));
                this.RaisePropertyChanged(nameof(this.CurrentlyEditing));
            }
        }
        public string EditingProjectType
        {
            get { return this._editingProjectType; }
            private set
            {
                if (string.Equals(this._editingProjectType, value, StringComparison.Ordinal)) return;
                this._editingProjectType = value;
                this.RaisePropertyChanged(nameof(this.EditingProjectType));
            }
        }
        public string BoreholeName
        {
            get { return this._boreholeName; }
            private set
            {
                if (string.Equals(this._boreholeName, value, StringComparison.Ordinal)) return;
                this._boreholeName = value;
                this.RaisePropertyChanged(nameof(this.BoreholeName));
            }
        }
        public string BoxName
        {
            get { return this._boxName; }
            private set
            {
                if (string.Equals(this._boxName, value, StringComparison.Ordinal)) return;
                this._boxName = value;
                this.RaisePropertyChanged(nameof(this.BoxName));
            }
        }

        public bool CanCopyUrl
        {
            // True when the URL is not flagged unsupported and either the mode is CoreMaskEditing
            // or a borehole id is set. For example, BoreholeId "b1" with no borehole detail gives
            // true, and the same ids with a borehole detail shown give false.
            get { return !_unsupportedUrl && (CurrentlyEditing == NavigationState.EditingState.CoreMaskEditing || BoreholeId != null); }
        }

        public bool CanShareView
        {
            get { return this._canShareView; }
            private set
            {
                if (this._canShareView == value) return;
                this._canShareView = value;
                this.RaisePropertyChanged(nameof(this.CanShareView));
            }
        }

        public bool? IsPublicUser
        {
            get { return this._isPublicUser; }
            private set
            {
                if (Equals(this._isPublicUser, value)) return;
                this._isPublicUser = value;
                this.RaisePropertyChanged(nameof(this.IsPublicUser));
            }
        }

        public bool? HasProject
        {
            get { return this._hasProject; }
            private set
            {
                if (Equals(this._hasProject, value)) return;
                this._hasProject = value;
                this.RaisePropertyChanged(nameof(this.HasProject));
            }
        }
        public bool HasBorehole
        {
            get { return this._hasBorehole; }
            private set
            {
                if (this._hasBorehole == value) return;
                this._hasBorehole = value;
                this.RaisePropertyChanged(nameof(this.HasBorehole));
            }
        }
        public bool? HasBox
        {
            get { return this._hasBox; }
            private set
            {
                if (Equals(this._hasBox, value)) return;
                this._hasBox = value;
                this.RaisePropertyChanged(nameof(this.HasBox));
            }
        }
        public string User
        {
            get { return this._user; }
            private set
            {
                if (string.Equals(this._user, value, StringComparison.Ordinal)) return;
                this._user = value;
                // Url appends User as its query, so Url and the copy command are re-announced
                // together with User.
                this.RaisePropertyChanged(nameof(this.Url));
                this.RaisePropertyChanged(nameof(this.CopyUrlCommand));
                this.RaisePropertyChanged(nameof(this.User));
            }
        }
        public string ProjectId
        {
            get { return this._projectId; }
            private set
            {
                if (string.Equals(this._projectId, value, StringComparison.Ordinal)) return;
                this._projectId = value;
                this.RaisePropertyChanged(nameof(this.Url));
                this.RaisePropertyChanged(nameof(this.CopyUrlCommand));
                this.RaisePropertyChanged(nameof(this.ProjectId));
            }
        }
        public string BoreholeId
        {
            get { return this._boreholeId; }
            private set
            {
                if (string.Equals(this._boreholeId, value, StringComparison.Ordinal)) return;
                this._boreholeId = value;
                // BoreholeId feeds both CanCopyUrl and the path of Url, so both are re-announced.
                this.RaisePropertyChanged(nameof(this.CanCopyUrl));
                this.RaisePropertyChanged(nameof(this.Url));
                this.RaisePropertyChanged(nameof(this.CopyUrlCommand));
                this.RaisePropertyChanged(nameof(this.BoreholeId));
            }
        }

        public string BoxId
        {
            get { return this._boxId; }
            private set
            {
                if (string.Equals(this._boxId, value, StringComparison.Ordinal)) return;
                this._boxId = value;
                this.RaisePropertyChanged(nameof(this.Url));
                this.RaisePropertyChanged(nameof(this.CopyUrlCommand));
                this.RaisePropertyChanged(nameof(this.BoxId));
            }
        }

        /// <summary>
        /// CopyUrl sets this to true after a successful copy, and the timer tick sets it back to
        /// false.
        /// </summary>
        public bool ShowLinkCopied
        {
            get { return this._showLinkCopied; }
            set
            {
                if (this._showLinkCopied == value) return;
                this._showLinkCopied = value;
                RaisePropertyChanged(nameof(ShowLinkCopied));
            }
        }

        public string ShareHint
        {
            get { return this._shareHint; }
            set
            {
                if (string.Equals(this._shareHint, value, StringComparison.Ordinal)) return;
                this._shareHint = value;
                this.RaisePropertyChanged(nameof(ShareHint));
            }
        }

        /// <summary>
        /// Each get builds a new handler. The constructor hands one to the timer, so every tick
        /// hides the toast and stops the timer until the next copy starts it.
        /// </summary>
        private EventHandler ToastDismiss
        {
            get
            {
                return (o, e) =>
                {
                    ShowLinkCopied = false;
                    this._timer.Stop();
                };
            }
        }
        #endregion

        public NavigationBarViewModel(
            IStore<AppState> store,
            IClipboardService clipboardService,
            ICredentialStore credentialStore
            ) : base(store)
        {
            this._clipboardService = clipboardService;
            this._credentialStore = credentialStore;

            // Ticks every two seconds on the dispatcher of the thread that constructs this view
            // model, so the tick handler sets ShowLinkCopied on that thread.
            this._timer = new DispatcherTimer(TimeSpan.FromSeconds(2),
                DispatcherPriority.Normal, ToastDismiss, System.Windows.Threading.Dispatcher.CurrentDispatcher);
        }

        #region Navigation Actions

        public bool CanGoToProjectSelection
        {
            get { return this._canGoToProjectSelection; }
            private set
            {
                if (this._canGoToProjectSelection == value) return;
                this._canGoToProjectSelection = value;
                this.RaisePropertyChanged(nameof(this.CanGoToProjectSelection));
            }
        }
        private void GoToProjectSelection()
        {
            // With a delegate set, UnselectProject is dispatched only when the delegate invokes
            // the callback passed to WillCloseProject. Without a delegate it is dispatched at
            // once.
            if (this.Delegate != null)
                this.Delegate.WillCloseProject(() =>
                {
                    Dispatch(ActionsCreator.UnselectProject());
                });
            else
                Dispatch(ActionsCreator.UnselectProject());
        }

        public bool IsEditingProject
        {
            get { return this._isEditingProject; }
            private set
            {
                if (this._isEditingProject == value) return;
                this._isEditingProject = value;
                this.RaisePropertyChanged(nameof(this.IsEditingProject));
            }
        }

        /// <summary>
        /// Goes through the project-closing hook of the delegate, but the action it dispatches
        /// clears the borehole while keeping the current editing mode.
        /// </summary>
        private void GoToProjectEditCommandHandler()
        {
            if (Delegate != null)
                Delegate.WillCloseProject(() =>
                {
                    Dispatch(ActionsCreator.UnselectBoreholeKeepCurrentlyEdited());
                });
            else
                Dispatch(ActionsCreator.UnselectBoreholeKeepCurrentlyEdited());
        }


        public bool CanGoToBoreholeSelection
        {
            get { return this._canGoToBoreholeSelection; }
            private set
            {
                if (this._canGoToBoreholeSelection == value) return;
                this._canGoToBoreholeSelection = value;
                this.RaisePropertyChanged(nameof(this.CanGoToBoreholeSelection));
            }
        }
        /// <summary>
        /// Same routing as GoToProjectSelection, using the delegate's borehole hook and the
        /// UnselectBorehole action.
        /// </summary>
        private void GoToBoreholeSelection()
        {
            if (this.Delegate != null)
                this.Delegate.WillCloseBorehole(() =>
                {
                    Dispatch(ActionsCreator.UnselectBorehole());
                });
            else
                Dispatch(ActionsCreator.UnselectBorehole());
        }

        public bool CanGoToBoxSelection
        {
            get { return this._canGoToBoxSelection; }
            private set
            {
                if (this._canGoToBoxSelection == value) return;
                this._canGoToBoxSelection = value;
                this.RaisePropertyChanged(nameof(this.CanGoToBoxSelection));
            }
        }
        /// <summary>
        /// Same routing as GoToProjectSelection, using the delegate's box hook and the UnselectBox
        /// action.
        /// </summary>
        private void GoToBoxSelection()
        {
            if (this.Delegate != null)
                this.Delegate.WillCloseBox(() =>
                {
                    Dispatch(ActionsCreator.UnselectBox());
                });
            else
                Dispatch(ActionsCreator.UnselectBox());
        }

        /// <summary>
        /// Any exception thrown while copying or setting the toast state is caught and reported
        /// through ShareHint instead of propagating. The toast and timer start only after SetText
        /// returns.
        /// </summary>
        private void CopyUrl()
        {
            try
            {
                if (string.IsNullOrEmpty(Url))
                {
                    ShareHint = "Error: No URL available to copy.";
                    return;
                }
                this._clipboardService.SetText(Url);
                ShareHint = "Link Copied";
                ShowLinkCopied = true;
                // The tick after two seconds hides the toast through ToastDismiss.
                this._timer.Start();
            }
            catch (Exception ex)
            {
                ShareHint = "Error: " + ex.Message + Environment.NewLine + "Failed to copy to clipboard. Are you using a clipboard manager? Try closing it and retrying.";
            }
        }

        public string Url
        {
            get
            {
                // Built fresh on each read. For example, ProjectId "p1", BoreholeId "b2", no box
                // and User "u" give Domain + "/projectId/p1/boreholeId/b2?user=u".
                return Domain + GetPath() + GetQuery();
            }
        }
        private string GetPath()
        {
            // Picks the deepest id that is set and always writes the full chain above it. A null
            // parent id turns into an empty segment, as string concatenation does with null.
            if (BoxId != null)
            {
                return "/projectId/" + ProjectId + "/boreholeId/" + BoreholeId + "/boxId/" + BoxId;
            }
            if (BoreholeId != null)
            {
                return "/projectId/" + ProjectId + "/boreholeId/" + BoreholeId;
            }
            if (ProjectId != null)
            {
                return "/projectId/" + ProjectId;
            }
            return "";
        }

        private string GetQuery()
        {
            // With no user the query is empty, so Url ends with the path.
            if (User != null)
            {
                return "?user=" + User;
            }
            return "";
        }

        #endregion

        /// <summary>
        /// Runs its body once, on the first Update. Unlike Update, it does not clear the Has flags
        /// before each lookup and has no default case for the editing mode. It is also the only
        /// place that resolves the public user and sets User.
        /// </summary>
        private void Initialize(AppState state)
        {
            if (this._initialized)
                return;
            this._initialized = true;

            this._unsupportedUrl = false;

            // On the first pass every id field is null, so any non-null id in the state counts as
            // a change. HasProject is set only on a successful lookup; until then it stays null.
            if (state.NavigationState.ProjectId != this.ProjectId)
            {
                this.ProjectId = state.NavigationState.ProjectId;
                if (this.ProjectId != null)
                {
                    // HasProject, CanGoToProjectSelection and ProjectName change only when the
                    // selector finds the project. A missing project leaves them as they were.
                    var project = AppStateSelectors.GetProject(state, ProjectId);
                    if (project != null)
                    {
                        this.HasProject = true;
                        this.CanGoToProjectSelection = true;
                        this.ProjectName = project.Name;
                    }

                }
            }

            // Only the two project editing modes set EditingProjectType and the navigation flags
            // here. Any other mode only updates CurrentlyEditing.
            if (state.NavigationState.CurrentlyEditing != this.CurrentlyEditing)
            {
                this.CurrentlyEditing = state.NavigationState.CurrentlyEditing;
                switch (CurrentlyEditing)
                {
                    case NavigationState.EditingState.ProjectSpectralClassification:
                        EditingProjectType = "Minerals";
                        CanGoToBoreholeSelection = true;
                        IsEditingProject = true;
                        break;
                    case NavigationState.EditingState.ProjectExploration:
                        EditingProjectType = "Explore Reports";
                        CanGoToBoreholeSelection = true;
                        IsEditingProject = true;
                        break;
                }
            }

            // Runs after ProjectId is set, so the borehole lookup uses the new project.
            // HasBorehole becomes true only when the lookup succeeds.
            if (state.NavigationState.BoreholeId != this.BoreholeId)
            {
                this.BoreholeId = state.NavigationState.BoreholeId;
                if (this.BoreholeId != null)
                {
                    var borehole = AppStateSelectors.GetBorehole(state, ProjectId, BoreholeId);
                    if (borehole != null)
                    {
                        this.HasBorehole = true;
                        this.CanGoToBoreholeSelection = true;
                        this.BoreholeName = borehole.Name;
                    }

                }
            }

            // The else branch runs when the box id matches the current one. A borehole detail
            // string then takes the box slot for display and marks the URL unsupported, which
            // turns CanCopyUrl false.
            if (state.NavigationState.BoxId != this.BoxId)
            {
                this.BoxId = state.NavigationState.BoxId;
                if (this.BoxId != null)
                {
                    // Looks up the box under the project and borehole ids set just above.
                    var box = AppStateSelectors.GetBoxState(state, ProjectId, BoreholeId, BoxId);
                    if (box != null)
                    {
                        this.HasBox = true;
                        this.CanGoToBoxSelection = true;
                        this.BoxName = box.Name;
                    }
                }
            }
            else if (state.NavigationState.BoreholeDetail != null)
            {
                this._unsupportedUrl = true;
                this.HasBox = true;
                this.CanGoToBoxSelection = true;
                this.BoxName = state.NavigationState.BoreholeDetail;
            }

            // Matches the stored username against the public user list and takes the first match,
            // or null when none matches.
            var publicUser = IXTADOR.Shared.Services.PublicAccess.PublicUser.AllPublicUsers.FirstOrDefault(x => x.Username == _credentialStore.Username);
            // The assignment to User happens only when a match exists, because && short-circuits.
            // IsPublicUser becomes true only when that launch argument is non-null, and otherwise
            // stays null.
            if (publicUser != null && (this.User = publicUser.LaunchArgument) != null)
            {
                this.IsPublicUser = true;
            }
        }

        /// <summary>
        /// Called by the base component with each new state. On the first call Initialize has
        /// already copied the ids, so the id comparisons below find them equal and only the box
        /// detail check can act.
        /// </summary>
        protected override void Update(AppState state)
        {
            Initialize(state);
            // Cleared after Initialize so the box check below decides the flag from the current
            // state alone.
            this._unsupportedUrl = false;
            // HasProject is cleared before the lookup, so a project that
            // cannot be found shows as false rather than keeping the old name.
            if (state.NavigationState.ProjectId != this.ProjectId)
            {
                this.ProjectId = state.NavigationState.ProjectId;
                this.HasProject = false;
                if (this.ProjectId != null)
                {
                    var project = AppStateSelectors.GetProject(state, ProjectId);
                    if (project != null)
                    {
                        this.HasProject = true;
                        this.CanGoToProjectSelection = true;
                        this.ProjectName = project.Name;
                    }

                }
            }

            if (state.NavigationState.CurrentlyEditing != this.CurrentlyEditing)
            {
                this.CurrentlyEditing = state.NavigationState.CurrentlyEditing;
                // The default case clears the editing type and IsEditingProject whenever the mode
                // leaves the two project modes.
                switch (CurrentlyEditing)
                {
                    case NavigationState.EditingState.ProjectSpectralClassification:
                        EditingProjectType = "Minerals";
                        CanGoToBoreholeSelection = true;
                        IsEditingProject = true;
                        break;
                    case NavigationState.EditingState.ProjectExploration:
                        EditingProjectType = "Explore Reports";
                        CanGoToBoreholeSelection = true;
                        IsEditingProject = true;
                        break;
                    default:
                        EditingProjectType = null;
                        IsEditingProject = false;
                        break;
                }
            }

            // Follows every borehole change. When the borehole is cleared,
            // HasBorehole turns false.
            if (state.NavigationState.BoreholeId != this.BoreholeId)
            {
                HasBorehole = false;
                this.BoreholeId = state.NavigationState.BoreholeId;
                if (this.BoreholeId != null)
                {
                    var borehole = AppStateSelectors.GetBorehole(state, ProjectId, BoreholeId);
                    if (borehole != null)
                    {
                        this.HasBorehole = true;
                        this.CanGoToBoreholeSelection = true;
                        this.BoreholeName = borehole.Name;
                    }

                }
            }

            // Box changes and borehole details are followed on every update.
            if (state.NavigationState.BoxId != this.BoxId)
            {
                // Cleared before the lookup, so a box the selector cannot find shows as false
                // rather than keeping its old name.
                this.HasBox = false;
                this.BoxId = state.NavigationState.BoxId;
                if (this.BoxId != null)
                {
                    var box = AppStateSelectors.GetBoxState(state, ProjectId, BoreholeId, BoxId);
                    if (box != null)
                    {
                        this.HasBox = true;
                        this.CanGoToBoxSelection = true;
                        this.BoxName = box.Name;
                    }
                }
            }
            else if (state.NavigationState.BoreholeDetail != null)
            {
                this._unsupportedUrl = true;
                this.HasBox = true;
                this.CanGoToBoxSelection = true;
                this.BoxName = state.NavigationState.BoreholeDetail;
            }

            // Raised on every update because _unsupportedUrl changes without a setter, and that
            // flag feeds CanCopyUrl.
            this.RaisePropertyChanged(() => CanCopyUrl);
            // CanShareView is recomputed only when a URL can be copied, a borehole was found and
            // no box is shown. HasBox != true covers both null and false. In every other case it
            // keeps its last value.
            if (CanCopyUrl && HasBorehole)
            {
                if (HasBox != true)
                {
                    var currentProject = AppStateSelectors.GetProject(state, ProjectId);
                    // A project whose PermissionSet is null gives false, and otherwise the
                    // project's CanManageShares value is used. For example, CanManageShares true
                    // makes the view shareable.
                    CanShareView = currentProject.PermissionSet?.CanManageShares ?? false;
                }
            }
            // Raised even when the value is unchanged, and in addition to the notification the
            // setter raises on a change.
            RaisePropertyChanged(() => CanShareView);
        }

    }
}
