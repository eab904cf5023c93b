/*
 * Backs the dialog where a depth value is entered for a point on a box. Update copies the point
 * and box from DepthEditingState whenever the box changes, loads the box's depth bounds, and
 * mirrors the busy and error flags. Accept parses the value, warns once if it lies outside the
 * box, and dispatches a save. Delete and cancel dispatch their own messages. All three set
 * _closeWhenDoneAndNoError, so the dialog closes on the next state change that has no pending
 * request and no error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.MetaData;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using static Mitatix.App.Common.Annotations.PropertyExpressionConstants;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing
{
    public class SpecifyDepthPointValueViewModel : MvxComponent<AppState>
    {
        public SpecifyDepthPointValueViewModel(IStore<AppState> store) : base(store)
        {
        }

        /// <summary>
        /// Any edit clears the warning flag and the error, so the new value is checked against the
        /// box bounds again.
        /// </summary>
        public string DepthPointValue
        {
            get { return _depthPointValue; }
            set
            {
                _depthPointValue = value;
                RaisePropertyChanged(() => DepthPointValue);
                _warned = false;
                ErrorMessage = null;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        public string BoxId { get; set; }
        public double PointX { get; set; }
        public double PointY { get; set; }
        public string DepthPointId { get; set; }
        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }
        public IReadOnlyList<Sensor> Sensors { get; set; }
        public bool IsBusy { get; set; }
        public string ErrorMessage { get; set; }
        public double? BoxStartDepth { get; set; }
        public double? BoxEndDepth { get; set; }

        public ICommand CancelCommand => new MvxCommand(DepthPointCanceled);
        public ICommand AcceptCommand => new MvxCommand(DepthPointAccepted);
        public ICommand DeleteCommand => new MvxCommand(DepthPointDeleted);

        private string _depthPointValue;
        private bool _closeWhenDoneAndNoError;
        private bool _warned;

        protected override void Update(AppState state)
        {
            var depthEditState = state.DepthEditingState;
            // Does nothing unless DidChange treats the state's LastChange as new.
            if (!DidChange(depthEditState.LastChange))
            {
                return;
            }

            if (_closeWhenDoneAndNoError && (!depthEditState.WaitingForServerResponse) && (!depthEditState.HasError))
            {
                Close(this);
                return;
            }


            // A different box means a new point was chosen, so every field is reloaded. The start
            // depth is reset to force the bounds to be read again below.
            if (depthEditState.BoxId != BoxId)
            {
                ProjectId = state.DepthEditingState.ProjectId;
                BoreholeId = state.DepthEditingState.BoreholeId;
                BoxId = state.DepthEditingState.BoxId;
                PointY = state.DepthEditingState.BoxY;
                PointX = state.DepthEditingState.BoxX;
                DepthPointId = state.DepthEditingState.DepthPointId;
                DepthPointValue = state.DepthEditingState.DepthPointValue;
                Sensors = state.DepthEditingState.Sensors;

                BoxStartDepth = null;
            }

            if (!BoxStartDepth.HasValue && BoxId != null)
            {
                var boxState = state.GetBoxState(BoxId);
                BoxStartDepth = boxState.BoxStart;
                BoxEndDepth = boxState.BoxEnd;
            }

            // The flag follows the busy state. While waiting it stays set, which blocks a second
            // Accept or Delete.
            IsBusy = depthEditState.WaitingForServerResponse;
            _closeWhenDoneAndNoError = IsBusy;
            ErrorMessage = depthEditState.ErrorMessage;


            RaisePropertyChanged(() => IsBusy);
            RaisePropertyChanged(() => ErrorMessage);
        }

        private void DepthPointAccepted()
        {
            if (DepthPointValue == null)
            {
                return;
            }

            if (_closeWhenDoneAndNoError)
            {
                // We have already pushed the button
                return;
            }
            try
            {
                // Parsing uses the invariant culture, so "12.5" is read the same in every locale.
                // Text that is not a number, such as "abc", throws, and the exception message is
                // shown as the error.
                var parsedDepthPointValue = double.Parse(
                    DepthPointValue,
                    CultureInfo.InvariantCulture);

                // The warning is given once. For a box from 10 to 12, entering 13 shows it, and
                // pressing save again sends 13 unless the value was edited in between.
                if (!_warned && OutsideBoxBounds(parsedDepthPointValue))
                {
                    _warned = true;
                    ErrorMessage = "Depth is out of bounds of box. Please save again to confirm.";
                    RaisePropertyChanged(() => ErrorMessage);
                    return;
                }

                _closeWhenDoneAndNoError = true;
                Dispatch(ActionCreator.AddDepthPoint(DepthPointId, ProjectId, BoreholeId, BoxId, PointX, PointY,
                                                     parsedDepthPointValue, Sensors));
                // We don't need to close yet, we wait to do so until we get confirmation from the model.
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        private bool OutsideBoxBounds(double depthValue)
        {
            // Both bounds must be known, and the limits themselves count as inside. Without
            // bounds, no value is out of bounds.
            return BoxStartDepth.HasValue && BoxEndDepth.HasValue &&
                (depthValue < BoxStartDepth || depthValue > BoxEndDepth);
        }

        private void DepthPointDeleted()
        {
            // Ignored while a save or delete is already in flight.
            if (_closeWhenDoneAndNoError)
            {
                return;
            }

            _closeWhenDoneAndNoError = true;
            Dispatch(ActionCreator.DeleteDepthPoint(ProjectId, BoxId, DepthPointId));
        }

        private void DepthPointCanceled()
        {
            // The flag is set without checking, so the dialog closes on the next state change that
            // has no pending request and no error.
            _closeWhenDoneAndNoError = true;
            Dispatch(new CancelDepthPointSpecification(ProjectId, BoreholeId, BoxId));
        }
    }
}
