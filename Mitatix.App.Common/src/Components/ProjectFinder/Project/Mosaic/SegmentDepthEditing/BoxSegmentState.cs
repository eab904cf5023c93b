/*
 * Holds the editing state of one box's segments and updates it from messages. Reduce switches on
 * the message type name and drives three progress trackers: one for the segment list, and one each
 * for resetting segments and resetting box dimensions. Fetch, save, split, combine and delete
 * results land in the segment list. Fetch and save results are first turned into editable
 * segments, using the box state looked up from the app state by project, borehole and box id.
 * Reduce changes the given instance in place and returns it, and ClearExceptions wipes the
 * recorded errors of all three trackers.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Components.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class BoxSegmentState
    {
        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }

        /// <summary>
        /// Holds the box id passed to the constructor; together with ProjectId and BoreholeId it is
        /// the key Reduce uses to look up the matching box state.
        /// </summary>
        public string _id { get; set; }

        /// <summary>
        /// Kept out of JSON like the two trackers below, so a serialized state carries only the ids
        /// and Name; the list starts empty rather than null, so the first fetch is compared against
        /// an empty list.
        /// </summary>
        [JsonIgnore] public UpdateObject<List<EditableSegment>> EditableSegments { get; } = new UpdateObject<List<EditableSegment>>(new List<EditableSegment>());
        /// <summary>
        /// Reset progress is tracked with a placeholder object as its value: only the start,
        /// success or failure state matters, not a payload.
        /// </summary>
        [JsonIgnore] public UpdateObject<object> ResetSegments { get; } = new UpdateObject<object>();
        [JsonIgnore] public UpdateObject<object> ResetBoxDimensions { get; } = new UpdateObject<object>();

        public BoxSegmentState(string projectId, string boreholeId, string boxId, string name)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            _id = boxId;
            Name = name;
        }

        public string Name { get; set; }

        /// <summary>
        /// Unknown message types fall through the switch and leave the state untouched; each case
        /// maps a started, success or failed message onto Start, Success or Failure of the matching
        /// tracker.
        /// </summary>
        public static BoxSegmentState Reduce(BoxSegmentState inputState, Message message, AppState appState)
        {
            switch (message.MessageType)
            {
                case nameof(ResetBoxDimensionsStarted):
                    message.To<ResetBoxDimensionsStarted>();
                    inputState.ResetBoxDimensions.Start(UpdateActivity.Fetch);
                    break;
                case nameof(ResetBoxDimensionsSuccess):
                    inputState.ResetBoxDimensions.Success(new object(), null);
                    break;
                case nameof(ResetBoxDimensionsFailed):
                    var notBoundDimensionsFailed = message.To<ResetBoxDimensionsFailed>();
                    inputState.ResetBoxDimensions.Failure(notBoundDimensionsFailed.Exception);
                    break;
                case nameof(ResetBoxSegmentsToOriginalStarted):
                    inputState.ResetSegments.Start(UpdateActivity.Fetch);
                    break;
                case nameof(ResetBoxSegmentsToOriginalSuccess):
                    inputState.ResetSegments.Success(new object(), null);
                    break;
                case nameof(ResetBoxSegmentsToOriginalFailed):
                    var notBoundSegmentsFailed = message.To<ResetBoxSegmentsToOriginalFailed>();
                    inputState.ResetSegments.Failure(notBoundSegmentsFailed.Exception);
                    break;
                // A fetch opened here is closed by FetchBoxSegmentsDone, by a success message or
                // by FetchBoxSegmentsFailed.
                case nameof(FetchBoxSegmentsStarted):
                    inputState.EditableSegments.Start(UpdateActivity.Fetch);
                    break;
                case nameof(FetchBoxSegmentsDone):
                    inputState.EditableSegments.Stop();
                    break;
                // Fetched segments replace the list only when they differ from what is held (in
                // count or in one segment); otherwise the fetch is stopped without a Success, so
                // local state stays as it is.
                case nameof(FetchBoxDepthInfoSucceeded):
                    var depthInfo = message.To<FetchBoxDepthInfoSucceeded>();
                    var segments = depthInfo.Segments;

                    var boxState = appState.GetBoxState(inputState.ProjectId, inputState.BoreholeId, inputState._id);
                    if (!WasUpdated(inputState.EditableSegments.Object, segments))
                    {
                        inputState.EditableSegments.Stop();
                        break;
                    }

                    var orderedSegments = depthInfo.Segments.ConvertToEditableSegments(boxState);
                    inputState.EditableSegments.Success(orderedSegments);
                    break;
                // Follows the same path as FetchBoxDepthInfoSucceeded: an unchanged fetch result
                // is dropped, and a changed one is converted against the current box state before
                // being stored.
                case nameof(FetchBoxSegmentsSuccess):
                    var succeeded = message.To<FetchBoxSegmentsSuccess>();
                    var incomingSegments = succeeded.Segments;

                    var currentBox = appState.GetBoxState(inputState.ProjectId, inputState.BoreholeId, inputState._id);
                    if (!WasUpdated(inputState.EditableSegments.Object, incomingSegments))
                    {
                        inputState.EditableSegments.Stop();
                        break;
                    }

                    var segmentsWithOrder = succeeded.Segments.ConvertToEditableSegments(currentBox);
                    inputState.EditableSegments.Success(segmentsWithOrder);
                    break;
                case nameof(FetchBoxSegmentsFailed):
                    var failed = message.To<FetchBoxSegmentsFailed>();
                    inputState.EditableSegments.Failure(failed.Exception);
                    break;
                // Uses UpdateActivity.Save instead of Fetch, so the tracker can tell a running
                // save from a running fetch.
                case nameof(BoxSegmentsSaveStarted):
                    inputState.EditableSegments.Start(UpdateActivity.Save);
                    break;
                case nameof(BoxSegmentsSaveFailed):
                    var saveFailed = message.To<BoxSegmentsSaveFailed>();
                    inputState.EditableSegments.Failure(saveFailed.Exception);
                    break;
                // Saved segments are stored with no change check, unlike fetch results.
                case nameof(BoxSegmentsSaveSuccess):
                    var saveSuccess = message.To<BoxSegmentsSaveSuccess>();
                    var savedSegments = saveSuccess.Segments;

                    var currentSavedSegmentBoxState = appState.GetBoxState(inputState.ProjectId, inputState.BoreholeId, inputState._id);
                    var convertedSegments = savedSegments.ConvertToEditableSegments(currentSavedSegmentBoxState);

                    // Every saved segment is marked Unedited because, after a save, the stored
                    // list matches what was written, so no segment should still show local edits.
                    foreach (var segment in convertedSegments)
                        segment.Edited = EditState.Unedited;

                    inputState.EditableSegments.Success(convertedSegments);
                    break;
                // The three failures share one path: the exception is read through IFailure, and a
                // message that does not implement it is ignored.
                case nameof(CombineSegmentsFailed):
                case nameof(SplitSegmentFailed):
                case nameof(DeleteSegmentFailed):
                    if (!(message is IFailure updateFailed))
                        break;
                    inputState.EditableSegments.Failure(updateFailed.Exception);
                    break;
                // Split, combine and delete results are stored as sent in the message, without
                // conversion or a change check.
                case nameof(SplitSegmentSuccess):
                    var splitSegmentSuccess = message.To<SplitSegmentSuccess>();
                    inputState.EditableSegments.Success(splitSegmentSuccess.Segments);
                    break;
                case nameof(CombineSegmentsSuccess):
                    var combineSegmentsSuccess = message.To<CombineSegmentsSuccess>();
                    inputState.EditableSegments.Success(combineSegmentsSuccess.Segments);
                    break;
                case nameof(DeleteSegmentSuccess):
                    var deleteSegmentSuccess = message.To<DeleteSegmentSuccess>();
                    inputState.EditableSegments.Success(deleteSegmentSuccess.Segments);
                    break;
            }

            return inputState;
        }

        /// <summary>
        /// True when the count differs, or as soon as one incoming segment differs from the held
        /// segment with the same _id.
        /// </summary>
        private static bool WasUpdated(IEnumerable<ISegment> segmentsState, IEnumerable<ISegment> newSegments)
        {
            // Example: an empty held list and an empty incoming list both count 0 and the loop
            // never runs, so the result is false and the fetch is stopped.
            if (segmentsState.Count() != newSegments.Count())
                return true;

            foreach (var newSegment in newSegments)
            {
                if (segmentsState.FirstOrDefault(x => x._id == newSegment._id).DidPropertyChange(newSegment))
                    return true;
            }

            return false;
        }
        internal void ClearExceptions()
        {
            ResetSegments.ClearException();
            ResetBoxDimensions.ClearException();
            EditableSegments.ClearException();
        }
    }
}
