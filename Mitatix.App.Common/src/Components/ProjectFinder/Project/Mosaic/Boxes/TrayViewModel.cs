/*
 * Screen model for a single box, driven by the app store. Each Update reads the navigation state:
 * it closes the screen when no box is selected and rebuilds the tray image child whenever the
 * selected box id differs from the one last loaded. Commands only dispatch store actions, so
 * moving between boxes, boreholes and the project comes back here through Update. Init stores the
 * ids that LoadTray reads, so it must run first. A side panel, created once, hosts an optional
 * spectral viewer that is offered only for boxes with class groups while classification is not
 * shown.
 */
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services;
using MvvmCross.Core.ViewModels;

using System;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;
using Mitatix.App.Common.Services;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes
{
    public class TrayViewModel : MvxComponent<AppState>
    {
        // ReSharper disable once ClassNeverInstantiated.Global
        public class Navigation
        {
            public string ProjectName { get; set; }
            public string BoreholeName { get; set; }
            public string BoxName { get; set; }
            public string ProjectId { get; set; }
            public string BoreholeId { get; set; }
            public string BoxId { get; set; }
            public string EditingProjectType { get; internal set; }
            public bool IsEditingProject { get; internal set; }
        }

        /// <summary>
        /// Each getter builds a new command instance; none of them changes state directly apart
        /// from AddCommand.
        /// </summary>
        public ICommand AddCommand => new MvxCommand(AddSpectralViewer);

        public ICommand BackCommand => new MvxCommand(() => Dispatch(Components.ActionsCreator.UnselectBox()));

        public ICommand BackToBoreholesCommand => new MvxCommand(() => Dispatch(Components.ActionsCreator.UnselectBorehole()));

        public ICommand GoToProjectEditCommand => new MvxCommand(() => Dispatch(Components.ActionsCreator.UnselectBoreholeKeepCurrentlyEdited()));

        public ICommand BackToRootCommand => new MvxCommand(() => Dispatch(Components.ActionsCreator.UnselectProject()));

        public ICommand LoadNextCommand => new MvxCommand(LoadNext);
        public ICommand LoadPreviousCommand => new MvxCommand(LoadPrevious);

        public ICommand ViewAuditHistoryCommand => new MvxCommand(ViewAuditHistory);

        private string _projectId;
        private string _boreholeId;
        private string _boxId;
        private readonly IMvxViewModelLoader _loader;
        public SidePanelViewModel SidePanel { get; private set; }
        public TrayOverlayImageViewModel TrayImage { get; private set; }

        private bool _canAdd;
        /// <summary>
        /// Mirrors the borehole's ShowClassification flag; while true, CanAdd reads false.
        /// </summary>
        private bool _showingClassification = false;

        public string BoxName { get; private set; }

        public string BoreholeName { get; private set; }

        public string ProjectName { get; private set; }

        public string EditingProjectType { get; private set; }
        public bool IsEditingProject { get; private set; }
        /// <summary>
        /// Both ids are computed in Update from the borehole's boxes ordered by BoxStart; null
        /// means there is no neighbour.
        /// </summary>
        public bool HasNext => _nextBoxId != null;
        public bool HasPrevious => _previousBoxId != null;


        public bool CanAdd
        {
            // The stored flag is masked, so setting true does not make CanAdd true while
            // classification is shown. The setter raises a change every time, even for an
            // unchanged value.
            get { return _canAdd && !_showingClassification; }
            set
            {
                _canAdd = value;
                RaisePropertyChanged(() => CanAdd);
            }
        }

        private SpectralGraphViewModel _spectralViewModel;
        private string _nextBoxId;
        private string _previousBoxId;
        /// <summary>
        /// Built only when null, by whichever of GetBoxBefore or GetBoxAfter runs first, and then
        /// shared by both.
        /// </summary>
        private BoxState[] _boxesInBorehole;

        public TrayViewModel(IStore<AppState> store, IMvxViewModelLoader loader)
            : base(store)
        {
            _loader = loader;
        }

        public override void Start()
        {
            base.Start();
            // Paired with the StopScene dispatched in OnClose under the same scene name.
            Dispatch(Telemetry.Messages.TelemetryActionCreator.StartScene("Box View"));
        }

        public override void OnClose()
        {
            // Attaches the current project, borehole and box names to the stopped scene.
            Dispatch(Telemetry.Messages.TelemetryActionCreator.StopScene("Box View",
                new Dictionary<string, IComparable>()
                {
                    ["Project"] = ProjectName,
                    ["Borehole"] = BoreholeName,
                    ["Box"] = BoxName
                }));

            base.OnClose();
        }

        /// <summary>
        /// Only stores ids; nothing is loaded until Update calls LoadTray.
        /// </summary>
        public void Init(string projectId, string boreholeId, string boxId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
            _boxId = boxId;
        }

        // ReSharper disable once UnusedMember.Global
        public void Init(Navigation navigation)
        {
            // The navigation overload also copies display names and editing flags; Update later
            // overwrites only BoxName.
            Init(navigation.ProjectId, navigation.BoreholeId, navigation.BoxId);
            this.ProjectName = navigation.ProjectName;
            this.BoreholeName = navigation.BoreholeName;
            this.BoxName = navigation.BoxName;
            this.EditingProjectType = navigation.EditingProjectType;
            this.IsEditingProject = navigation.IsEditingProject;
        }

        private void LoadTray()
        {
            // The previous tray child is detached before a new one is loaded for the current ids.
            if (TrayImage != null)
            {
                RemoveChild(TrayImage);
            }


            TrayImage = _loader.LoadViewModel(
                new MvxViewModelRequest<TrayOverlayImageViewModel>(
                    new MvxBundle(new Dictionary<string, string>
                    {
                        ["projectId"] = this._projectId,
                        ["boreholeId"] = this._boreholeId,
                        ["boxId"] = this._boxId
                    }), null), null) as TrayOverlayImageViewModel;

            // Throwing here happens before AddChild, so the side panel is not created on that
            // pass.
            if (TrayImage == null) throw new Exception("TrayOverlayImageViewModel could not be loaded.");

            AddChild(TrayImage);
            // The side panel is created once and kept across box changes, so an open spectral
            // viewer stays unless Update removes it.
            if (SidePanel == null)
            {
                SidePanel = _loader.LoadViewModel(
                new MvxViewModelRequest<SidePanelViewModel>(null, null)
                , null) as SidePanelViewModel;

                AddChild(SidePanel);
            }

            // Every property is re-raised because TrayImage, SidePanel and the names may all have
            // changed.
            RaiseAllPropertiesChanged();
        }


        private void AddSpectralViewer()
        {
            // The viewer is bound to the box id current at creation time.
            _spectralViewModel = _loader.LoadViewModel(new MvxViewModelRequest<SpectralGraphViewModel>(
                    new MvxBundle(new Dictionary<string, string>
                    {
                        ["boxId"] = _boxId
                    }), null),
                    null) as SpectralGraphViewModel;

            // Cleared so only one viewer can be added; Update sets it again when the box or its
            // ChangedDate changes.
            CanAdd = false;
            // Relies on LoadTray having already created SidePanel.
            SidePanel.AddViewModel(_spectralViewModel, "Hyperspectral Viewer");
        }

        private void RemoveSpectralViewer()
        {
            // Does nothing when no viewer is open, so Update can call it unconditionally.
            if (_spectralViewModel == null)
            {
                return;
            }

            // CanAdd is not touched here; callers set it themselves.
            SidePanel.RemoveViewModel(_spectralViewModel);

            _spectralViewModel = null;
        }

        private void LoadNext()
        {
            // A null id means the box is last in BoxStart order, so the command does nothing;
            // otherwise the store selection changes and Update reloads.
            if (_nextBoxId != null)
            {
                Dispatch(Components.ActionsCreator.SelectBox(_nextBoxId));
            }
        }

        private void LoadPrevious()
        {
            if (_previousBoxId != null)
            {
                Dispatch(Components.ActionsCreator.SelectBox(_previousBoxId));
            }
        }


        public bool CanViewAuditHistory { get; set; }

        public void ViewAuditHistory()
        {
            // Does not check CanViewAuditHistory itself.
            Dispatch(Components.ActionsCreator.ViewAuditHistory<AppState>(this, _boxId));
        }

        protected override void Update(AppState appState)
        {
            // A cleared box selection, e.g. after BackCommand, closes this screen before any
            // selector runs.
            if (appState.NavigationState.BoxId == null)
            {
                Close(this);
                return;
            }

            // The box and borehole state must exist in state, and on a reload also the borehole
            // and project, since they are dereferenced without null checks.
            var box = AppStateSelectors.GetBox(appState, appState.NavigationState.BoxId);
            var borehole = AppStateSelectors.GetBorehole(appState, appState.NavigationState.BoreholeId);
            var boreholeState = AppStateSelectors.GetBoreholeState(appState, appState.NavigationState.BoreholeId);
            var project = AppStateSelectors.GetProject(appState, appState.NavigationState.ProjectId);

            // Only a change of the classification flag re-raises CanAdd, because its getter
            // depends on it.
            if (boreholeState.SpectralClassification.ShowClassification != _showingClassification)
            {
                _showingClassification = boreholeState.SpectralClassification.ShowClassification;
                RaisePropertyChanged(() => CanAdd);
            }


            // Full reload on the first update or when the selected box changed, e.g. after
            // LoadNext dispatches SelectBox.
            if (TrayImage == null || appState.NavigationState.BoxId != _boxId)
            {
                Init(project._id, borehole._id, box._id);
                this.BoxName = box.Name;

                // The spectral viewer is offered only for boxes with class groups; otherwise any
                // open viewer is closed.
                if (box.ClassGroups.Count > 0)
                {
                    CanAdd = _spectralViewModel == null;
                }
                else
                {
                    CanAdd = false;
                    RemoveSpectralViewer();
                }

                // Runs after Init so the new tray child receives the new ids.
                LoadTray();

                // With boxes A, B, C in BoxStart order and B selected, previous is A and next is
                // C; selecting A gives a null previous and HasPrevious becomes false.
                _previousBoxId = GetBoxBefore(appState, box)?._id;
                RaisePropertyChanged(() => HasPrevious);
                _nextBoxId = GetBoxAfter(appState, box)?._id;
                RaisePropertyChanged(() => HasNext);
            }
            else if (DidChange(box.ChangedDate, nameof(Update)))
            {
                // Same box, but DidChange reported a new ChangedDate: availability is recomputed
                // without reloading the tray.
                if (box.ClassGroups.Count > 0)
                {
                    CanAdd = _spectralViewModel == null;
                }
                else
                {
                    CanAdd = false;
                    RemoveSpectralViewer();
                }
            }

            if (TrayImage != null && project != null)
            {
                // The borehole's pixel size wins, and the project's is used when the borehole or
                // its value is null.
                TrayImage.PixelSize = borehole?.PixelSize ?? project.PixelSize;
            }

            var permissionSet = AppStateSelectors.GetProject(appState, appState.NavigationState.ProjectId)?.PermissionSet;
            if (permissionSet != null)
            {
                // Audit history follows CanEditBoxMask, and a change is raised only when it flips.
                // Without a permission set the previous value stays.
                var newValue = permissionSet.CanEditBoxMask;
                var oldValue = this.CanViewAuditHistory;
                this.CanViewAuditHistory = permissionSet.CanEditBoxMask;
                if (oldValue != newValue)
                {
                    this.RaisePropertyChanged(() => this.CanViewAuditHistory);
                }
            }
        }

        private BoxState GetBoxBefore(AppState state, BoxState box)
        {
            if (_boxesInBorehole == null)
            {
                var borehole = AppStateSelectors.GetBoreholeState(state, state.NavigationState.BoreholeId);
                if (borehole == null) return null;
                // Boxes are ordered by BoxStart; this order drives both previous and next.
                _boxesInBorehole = borehole.Boxes.Values.OrderBy(x => x.BoxStart).ToArray();
            }

            for (var i = 0; i < _boxesInBorehole.Length; i++)
            {
                // Matching uses the box id, so a cached instance still matches an updated box in
                // state.
                if (_boxesInBorehole[i]._id == box._id)
                {
                    // The first box has no predecessor.
                    if (i == 0) return null;
                    return _boxesInBorehole[i-1];
                }
            }

            // A box missing from the cached list yields null, which disables the command.
            return null;
        }


        private BoxState GetBoxAfter(AppState state, BoxState box)
        {
            if (_boxesInBorehole == null)
            {
                var borehole = AppStateSelectors.GetBoreholeState(state, state.NavigationState.BoreholeId);
                if (borehole == null) return null;
                _boxesInBorehole = borehole.Boxes.Values.OrderBy(x => x.BoxStart).ToArray();
            }

            for (var i = 0; i < _boxesInBorehole.Length; i++)
            {
                if (_boxesInBorehole[i]._id == box._id)
                {
                    // The last box has no successor.
                    if (i + 1 >= _boxesInBorehole.Length) return null;
                    return _boxesInBorehole[i + 1];
                }
            }

            return null;
        }
    }
}
