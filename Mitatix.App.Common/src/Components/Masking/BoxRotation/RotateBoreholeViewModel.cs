/*
 * Backs the borehole rotation progress dialog by copying the store's borehole rotation state into
 * bindable properties. Update runs with each new app state, returns early when nothing changed,
 * and otherwise rebuilds the box list ordered by start depth. Each box gets a retry command that
 * dispatches a rotation of that box to its recorded angle. The dialog closes itself through Close,
 * either from CloseCommand or when the state no longer names a borehole.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.Masking.BoxRotation
{
    public class RotateBoreholeViewModel : MvxComponent<AppState>
    {
        /// <summary>
        /// Derived from BoreholeName, so the BoreholeName setter raises its change too.
        /// </summary>
        public string Title { get { return "Rotating boxes in " + this.BoreholeName; } }

        private string _boreholeName;
        public string BoreholeName
        {
            get { return this._boreholeName; }
            set
            {
                // Equal values return early, so bindings see a change only when the name actually
                // differs; the other setters follow the same rule.
                if (string.Equals(this._boreholeName, value))
                {
                    return;
                }

                this._boreholeName = value;
                this.RaisePropertyChanged(() => this.Title);
                this.RaisePropertyChanged(() => this.BoreholeName);
            }
        }

        private string _status;
        public string Status
        {
            get { return this._status; }
            set
            {
                if (string.Equals(this._status, value))
                {
                    return;
                }

                this._status = value;
                this.RaisePropertyChanged(() => this.Status);
            }
        }

        private bool _isDone;
        public bool IsDone
        {
            get { return this._isDone; }
            set
            {
                if (this._isDone == value)
                {
                    return;
                }

                this._isDone = value;
                this.RaisePropertyChanged(() => this.IsDone);
            }
        }

        private ObservableCollection<BoxRotationState> _boxRotations = new ObservableCollection<BoxRotationState>();
        public ObservableCollection<BoxRotationState> BoxRotations
        {
            get { return this._boxRotations; }
            set
            {
                if (Equals(this._boxRotations, value))
                {
                    return;
                }

                this._boxRotations = value;
                this.RaisePropertyChanged(() => this.BoxRotations);
            }
        }

        /// <summary>
        /// A new command object is built on each read of the property.
        /// </summary>
        public ICommand CloseCommand => new MvxCommand(() => this.Close(this));

        public RotateBoreholeViewModel(IStore<AppState> store) : base(store)
        {
        }

        protected override void Update(AppState state)
        {
            var s = state.BoreholeRotationState;

            // An empty borehole id means no rotation is under way, so a dialog that has shown its
            // rotation closes itself; one opened before the rotation's start is reduced waits for it.
            if (string.IsNullOrEmpty(s.BoreholeId))
            {
                if (this.BoreholeName != null)
                {
                    this.Close(this);
                }
                return;
            }

            // Only a new LastUpdated, as judged by DidChange, leads to a rebuild; otherwise the
            // properties keep their values.
            if (!this.DidChange(s.LastUpdated)) return;

            this.Status = s.Status;
            this.IsDone = s.IsDone;
            this.BoreholeName = s.BoreholeName;
            // The list is cleared and refilled rather than merged, so it always mirrors the
            // current dictionary and its order.
            this.BoxRotations.Clear();

            foreach (var boxState in from x in s.BoxRotationStates.Values orderby x.StartDepth select x)
            {
                // Retries with the stored absolute angle, so a retry sets the same target instead
                // of adding the rotation again; the loop variable is captured per iteration, so
                // each command targets its own box.
                boxState.RetryCommand = new MvxCommand(() => this.Dispatch(ActionCreator.RotateBox(boxState._id, boxState.Rotation)));
                this.BoxRotations.Add(boxState);
            }
        }
    }
}
