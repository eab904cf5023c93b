/*
 * Holds the depth-point editing selection and server status, and Reduce folds one message into it.
 * Reduce changes the given instance in place and returns that same object, and message types it
 * does not handle leave it untouched. Selecting a borehole sets the borehole and project. An add
 * or edit fills in the box, position and point. Save, delete, cancel and completion messages each
 * clear part of that selection again.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing
{
    public class DepthEditingState
    {
        /// <summary>
        /// Set only by SelectPointDepthEditing and cleared only by the two completion messages;
        /// save, delete and cancel leave the borehole selected across several point edits.
        /// </summary>
        public string BoreholeId { get; set; }
        public string BoreholeName { get; set; }

        /// <summary>
        /// True between a save or delete Started message and its Success or Failed message; Cancel
        /// does not reset it.
        /// </summary>
        public bool WaitingForServerResponse { get; set; }

        /// <summary>
        /// Set from the exception of a failed save or delete; within Reduce only
        /// CancelDepthPointSpecification clears it, so it stays set through later save or delete
        /// messages.
        /// </summary>
        public string ErrorMessage { get; set; }

        public bool HasError => ErrorMessage != null;

        /// <summary>
        /// Every handled message stamps this with the local time, whatever else it changes.
        /// </summary>
        public DateTime LastChange { get; set; }

        public string ProjectId { get; set; }

        public string BoxId { get; set; }

        /// <summary>
        /// NaN marks "no position" after a selection, save, delete or cancel; NaN never equals
        /// itself, so test it with double.IsNaN rather than ==.
        /// </summary>
        public double BoxX { get; set; }
        public double BoxY { get; set; }

        /// <summary>
        /// Null before a point is chosen and while a new point is added; only an edit message gives
        /// it a value.
        /// </summary>
        public string DepthPointId { get; set; }
        public string DepthPointValue { get; set; }

        /// <summary>
        /// Replaced by add and edit messages and not cleared by any other case, so it keeps the
        /// last list after a save or cancel.
        /// </summary>
        public IReadOnlyList<Sensor> Sensors { get; set; }

        /// <summary>
        /// Both arguments must be non-null for any handled message type, because each handled case
        /// writes to inputState.
        /// </summary>
        public static DepthEditingState Reduce(DepthEditingState inputState, Message message)
        {
            switch (message.MessageType)
            {
                case AddDepthPointMessage.Type:
                {
                    var addDepthPoint = message.To<AddDepthPointMessage>();
                    inputState.ProjectId = addDepthPoint.ProjectId;
                    inputState.BoxId = addDepthPoint.BoxId;
                    inputState.BoxX = addDepthPoint.PointX;
                    inputState.BoxY = addDepthPoint.PointY;
                    // The null id sets an add apart from an edit, which fills in the existing
                    // point's id.
                    inputState.DepthPointId = null;
                    inputState.Sensors = addDepthPoint.Sensors;
                    inputState.LastChange = DateTime.Now;
                    break;
                }
                case EditDepthPointMessage.Type:
                {
                    var editDepthPoint = message.To<EditDepthPointMessage>();
                    inputState.ProjectId = editDepthPoint.ProjectId;
                    inputState.BoxId = editDepthPoint.BoxId;
                    inputState.BoxX = editDepthPoint.PointX;
                    inputState.BoxY = editDepthPoint.PointY;
                    inputState.DepthPointId = editDepthPoint.Id;
                    inputState.DepthPointValue = editDepthPoint.Value;
                    inputState.Sensors = editDepthPoint.Sensors;
                    inputState.LastChange = DateTime.Now;
                    break;
                }
                // Completion clears only borehole and project; box, position and point keep their
                // values.
                case CompleteDepthEditing.Type:
                    inputState.BoreholeId = null;
                    inputState.BoreholeName = null;
                    inputState.ProjectId = null;
                    inputState.LastChange = DateTime.Now;
                    break;
                case CompleteDepthEditingSuccess.Type:
                    inputState.BoreholeId = null;
                    inputState.BoreholeName = null;
                    inputState.ProjectId = null;
                    inputState.LastChange = DateTime.Now;
                    break;
                // Choosing a borehole starts a fresh selection, so box, position and point from an
                // earlier box do not carry over.
                case SelectPointDepthEditing.Type:
                {
                    SelectPointDepthEditing selectPointDepthEditing = message.To<SelectPointDepthEditing>();
                    inputState.BoreholeId = selectPointDepthEditing.BoreholeId;
                    inputState.BoreholeName = selectPointDepthEditing.BoreholeName;
                    inputState.ProjectId = selectPointDepthEditing.ProjectId;
                    inputState.BoxId = null;
                    inputState.BoxX = double.NaN;
                    inputState.BoxY = double.NaN;
                    inputState.DepthPointValue = null;
                    inputState.DepthPointId = null;
                    inputState.DepthPointId = null;
                    inputState.LastChange = DateTime.Now;
                    break;
                }
                case SaveDepthPointStarted.Type:
                {
                    inputState.WaitingForServerResponse = true;
                    inputState.LastChange = DateTime.Now;
                    break;
                }
                // A successful save ends the point edit, but the borehole stays selected.
                case SaveDepthPointSuccess.Type:
                    inputState.WaitingForServerResponse = false;
                    inputState.ProjectId = null;
                    inputState.BoxId = null;
                    inputState.BoxX = double.NaN;
                    inputState.BoxY = double.NaN;
                    inputState.DepthPointValue = null;
                    inputState.DepthPointId = null;
                    inputState.DepthPointId = null;
                    inputState.LastChange = DateTime.Now;
                    break;
                // A failure keeps the box and point fields, so the point being edited is still
                // held; only the flag and the error change.
                case SaveDepthPointFailed.Type:
                    inputState.WaitingForServerResponse = false;
                    inputState.ErrorMessage = message.To<SaveDepthPointFailed>().Exception.NiceMessage();
                    inputState.LastChange = DateTime.Now;
                    break;
                case DeleteDepthPointStarted.Type:
                    inputState.WaitingForServerResponse = true;
                    inputState.LastChange = DateTime.Now;
                    break;
                case DeleteDepthPointSuccess.Type:
                    inputState.WaitingForServerResponse = false;
                    inputState.LastChange = DateTime.Now;
                    inputState.ProjectId = null;
                    inputState.BoxId = null;
                    inputState.BoxX = double.NaN;
                    inputState.BoxY = double.NaN;
                    inputState.DepthPointValue = null;
                    inputState.DepthPointId = null;
                    inputState.DepthPointId = null;
                    break;
                case DeleteDepthPointFailed.Type:
                    inputState.WaitingForServerResponse = false;
                    inputState.ErrorMessage = message.To<DeleteDepthPointFailed>().Exception.NiceMessage();
                    inputState.LastChange = DateTime.Now;
                    break;
                // Cancelling also drops the error, which makes HasError false;
                // WaitingForServerResponse is not touched here.
                case CancelDepthPointSpecification.Type:
                    inputState.ErrorMessage = null;
                    inputState.LastChange = DateTime.Now;
                    inputState.ProjectId = null;
                    inputState.BoxId = null;
                    inputState.BoxX = double.NaN;
                    inputState.BoxY = double.NaN;
                    inputState.DepthPointValue = null;
                    inputState.DepthPointId = null;
                    inputState.DepthPointId = null;
                    inputState.LastChange = DateTime.Now;
                    break;
            }

            return inputState;
        }
    }
}
