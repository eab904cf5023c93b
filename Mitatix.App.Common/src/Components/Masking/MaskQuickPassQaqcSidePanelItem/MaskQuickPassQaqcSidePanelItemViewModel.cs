/*
 * View model for a Quick Pass side panel that lists the quality-control override entries for the
 * current borehole and editing state, and lets the user undo each one or submit them all.
 * Initialize copies the project, borehole and editing state from navigation once. Update rebuilds
 * the list only when the override state's change date moves. Each undo or submit is a store
 * dispatch, not a local edit, so the list changes only after the store's state changes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.Masking.QualityAssurance;
using Mitatix.App.Common.Components.Masking.QualityAssurance.Actions;
using ActionCreator = Mitatix.App.Common.Components.Masking.QualityAssurance.Actions.ActionCreator;
using Mitatix.App.Common.Components.Masking.QualityAssurance.Dtos;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Mitatix.App.Common.Components.Masking.MaskQuickPassQaqcSidePanelItem
{
    public class MaskQuickPassQaqcSidePanelItemViewModel : MvxComponent<AppState>, IActionableViewModel
    {
        private readonly IStore<AppState> _store;
        /// <summary>
        /// These three are captured once in Initialize, and Submit and the item filter keep using
        /// them even if navigation later changes.
        /// </summary>
        private string _projectId;
        private string _boreholeId;
        private NavigationState.EditingState _editingState;

        public string Title => "Quick Pass";
        public ObservableCollection<PassItem> PassItems { get; } =
            new ObservableCollection<PassItem>();

        public ObservableCollection<object> MainActions { get; } =
            new ObservableCollection<object>();

        public ObservableCollection<object> CollapsedActions { get; } =
            new ObservableCollection<object>();

        public MaskQuickPassQaqcSidePanelItemViewModel(IStore<AppState> store) : base(store)
        {
            _store = store;
        }

        /// <summary>
        /// A new command is built on each read, and each one calls Submit.
        /// </summary>
        public ICommand SubmitCommand => new MvxCommand(Submit);

        public bool StaysOpen => true;

        private Action _actionsChanged;


        public Action ActionsChanged
        {
            get => _actionsChanged;
            set
            {
                // Setting the same delegate again raises no change notification.
                if (Equals(_actionsChanged, value))
                {
                    return;
                }
                _actionsChanged = value;
                RaisePropertyChanged(() => ActionsChanged);
            }
        }

        private void Submit()
        {
            _store.Dispatch(ActionCreator.SubmitQaqcOverrideItems(_projectId, _boreholeId, _editingState));
        }

        public override Task Initialize()
        {
            this._projectId = _store.State.NavigationState.ProjectId;
            this._boreholeId = _store.State.NavigationState.BoreholeId;
            this._editingState = _store.State.NavigationState.CurrentlyEditing;
            return base.Initialize();
        }

        protected override void Update(AppState state)
        {
            // Rebuilding is gated on the override state's change date, so other state changes
            // leave the list untouched.
            if (DidChange(state.MaskingState.QualityAssurance.TrayMaskOverride.ChangedDate, nameof(Update)))
            {
                UpdateItems(state);
            }
        }

        private void UpdateItems(AppState appState)
        {
            var state = appState.MaskingState.QualityAssurance.TrayMaskOverride;

            // The list is rebuilt from scratch each time, so entries no longer in the store
            // disappear from it.
            this.PassItems.Clear();
            foreach (var value in QualityAssurance.Selectors.GetOverrideValues(state, _boreholeId).Where(x => x.EditingState == _editingState))
            {
                var box = AppStateSelectors.GetBox(appState, value.BoxId);
                // Falls back to the raw box id when the box is not found in state.
                var name = box != null ? box.Name : value.BoxId;

                // Each item captures its own override entry, so its undo command targets only that
                // box, sensor and editing state.
                var item = new PassItem(() => Undo(value))
                {
                    BoxName = name,
                    SensorName = value.Sensor.GetDescription()
                };

                PassItems.Add(item);
            }

            RaisePropertyChanged(() => PassItems);
        }

        private void Undo(TrayQaqcIdentifier tray)
        {
            // Undo dispatches the create action for the same project, borehole, box, sensor and
            // editing state, with false as the last argument.
            _store.Dispatch(ActionCreator.CreateQaqcOverrideItem(tray.ProjectId, tray.BoreholeId, tray.BoxId, tray.Sensor, tray.EditingState, false));
        }
    }

    public class PassItem
    {
        public string BoxName { get; set; }
        public string SensorName { get; set; }
        public ICommand UndoCommand { get; }

        public PassItem(Action undo)
        {
            UndoCommand = new MvxCommand(undo);
        }
    }
}
