/*
 * Holds the segment-depth editing state of one borehole and folds messages into it. Reduce changes
 * the passed instance in place and returns it, picking a branch by the message type name.
 * Box-specific messages go through ReduceBoxState, which creates the matching BoxSegmentState
 * entry on first use and hands the message to that box's own reducer. The selection (a list of
 * segments plus a depth point) lives in two UpdateObject wrappers and is cleared after structural
 * edits. The extension class adds null-tolerant getters, a search for depth-joined neighbour
 * segments, and a comparison of edited boxes against the originals that yields unsaved changes.
 */
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using MetaData = IXTADOR.Shared.Services.MetaData;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class BoreholeSegmentState
    {
        public String ProjectId { get; }
        /// <summary>
        /// Backed by the private _id, which is set only in the constructor; Reduce reads _id
        /// directly when loading the borehole from the app state.
        /// </summary>
        public String BoreholeId { get { return _id; } }
        private string _id { get; set; }



        /// <summary>
        /// Members marked JsonIgnore are skipped by Newtonsoft serialization, so the serialized
        /// form carries only the ids, Boxes and the four size statistics.
        /// </summary>
        [JsonIgnore]
        public UpdateObject<SegmentDepthPoint> SelectedSegmentDeptPoint { get; } = new UpdateObject<SegmentDepthPoint>();

        [JsonIgnore]
        public UpdateObject<List<SelectedSegment>> SelectedSegments { get; } = new UpdateObject<List<SelectedSegment>>(new List<SelectedSegment>());

        [JsonIgnore]
        public SegmentDepthConfiguration Configuration { get; } = new SegmentDepthConfiguration();

        /// <summary>
        /// Set to DateTime.Now by every branch of Reduce that changes the segments, the selection
        /// source or the lock, except the four selection branches, the Started branches, the
        /// failure branches and the default branch.
        /// </summary>
        [JsonIgnore]
        public DateTime? EditableSegmentsLastUpdated { get; private set; }

        [JsonIgnore]
        public DateTime? SegmentEditingLockLastUpdated { get; internal set; }

        /// <summary>
        /// Progress text set by the three Started messages and reset to null by the matching
        /// success or failure messages.
        /// </summary>
        [JsonIgnore]
        public string BoreholeMessage { get; internal set; }

        [JsonIgnore]
        public Exception BoreholeException { get; internal set; }

        /// <summary>
        /// Keyed by box id; entries are added lazily, either when depth editing is selected or by
        /// ReduceBoxState, and are never removed in this file.
        /// </summary>
        public Dictionary<String, BoxSegmentState> Boxes { get; } = new Dictionary<String, BoxSegmentState>();

        public double AveragePixelSize { get; set; }

        public double StandardDeviationPixelSize { get; set; }

        public double AverageBoxHeight { get; set; }

        public double AverageBoxWidth { get; set; }

        [JsonIgnore]
        public IBoreholeLockData BoreholeLock { get; set; }

        public BoreholeSegmentState(String projectId, String boreholeId)
        {
            this.ProjectId = projectId;
            _id = boreholeId;
        }

        /// <summary>
        /// Returns the same instance it was given, possibly modified. Unlisted message types fall
        /// to the default branch, where only messages implementing IBoxSpecific have any effect.
        /// </summary>
        public static BoreholeSegmentState Reduce(BoreholeSegmentState inputState, Message message, AppState appState)
        {
            switch (message.MessageType)
            {
                // Each selection branch lets the message's static Create compute the new selection
                // from the current state, then replaces both the list and the depth point, so the
                // two never come from different results.
                case nameof(SelectSegmentMessage):
                    {
                        SelectSegmentResult result = SelectSegmentMessage.Create(message.To<SelectSegmentMessage>(), inputState);
                        inputState.SelectedSegments.Success(result.SelectedSegments);
                        inputState.SelectedSegmentDeptPoint.Success(result.SelectedSegmentDeptPoint);
                        break;
                    }

                case nameof(AddSelectedSegmentMessage):
                    {
                        SelectSegmentResult result = AddSelectedSegmentMessage.Create(message.To<AddSelectedSegmentMessage>(), inputState);
                        inputState.SelectedSegments.Success(result.SelectedSegments);
                        inputState.SelectedSegmentDeptPoint.Success(result.SelectedSegmentDeptPoint);
                        break;
                    }
                case nameof(SelectConcurrentSegmentsMessage):
                    {
                        SelectSegmentResult result = SelectConcurrentSegmentsMessage.Create(message.To<SelectConcurrentSegmentsMessage>(), inputState);
                        inputState.SelectedSegments.Success(result.SelectedSegments);
                        inputState.SelectedSegmentDeptPoint.Success(result.SelectedSegmentDeptPoint);
                        break;
                    }
                case nameof(AddConcurrentSegmentsMessage):
                    {
                        SelectSegmentResult result = AddConcurrentSegmentsMessage.Create(message.To<AddConcurrentSegmentsMessage>(), inputState);
                        inputState.SelectedSegments.Success(result.SelectedSegments);
                        inputState.SelectedSegmentDeptPoint.Success(result.SelectedSegmentDeptPoint);
                        break;
                    }
                // The message is first applied to its box, and only then is the selection dropped,
                // so a selection made before a split, combine, delete or save does not outlive it.
                case nameof(SplitSegmentSuccess):
                    inputState = ReduceBoxState(inputState, message, appState);
                    inputState.EditableSegmentsLastUpdated = DateTime.Now;
                    ClearSelection(inputState);
                    break;

                case nameof(CombineSegmentsSuccess):
                    inputState = ReduceBoxState(inputState, message, appState);
                    inputState.EditableSegmentsLastUpdated = DateTime.Now;
                    ClearSelection(inputState);
                    break;

                case nameof(DeleteSegmentSuccess):
                    inputState = ReduceBoxState(inputState, message, appState);
                    inputState.EditableSegmentsLastUpdated = DateTime.Now;
                    ClearSelection(inputState);
                    break;

                case nameof(BoxSegmentsSaveSuccess):
                    inputState = ReduceBoxState(inputState, message, appState);
                    inputState.EditableSegmentsLastUpdated = DateTime.Now;
                    ClearSelection(inputState);
                    break;

                case nameof(ClearSelectedSegmentsMessage):
                    {
                        ClearSelection(inputState);
                        break;
                    }

                // Entering depth editing starts from an empty selection and seeds every box of the
                // borehole by feeding its current segments to the box reducer as a
                // FetchBoxSegmentsSuccess.
                case nameof(SelectSegmentDepthEditing):
                    {
                        ClearSelection(inputState);
                        message.To<SelectSegmentDepthEditing>();
                        var boreHole = AppStateSelectors.GetBorehole(appState, inputState.ProjectId, inputState._id);
                        foreach (KeyValuePair<string, Boxes.BoxState> boxPair in boreHole.Boxes)
                        {
                            List<Boxes.Segments.SegmentState> boxStates = boxPair.Value.SegmentsState;
                            BoxSegmentState box;
                            // A box seen for the first time gets a new entry named after the
                            // app-state box, before its segments are reduced into it.
                            if (!inputState.Boxes.TryGetValue(boxPair.Key, out box))
                            {
                                box = new BoxSegmentState(inputState.ProjectId, 
                                                          inputState.BoreholeId,
                                                          boxPair.Key,
                                                          boxPair.Value.Name);
                                inputState.Boxes.Add(boxPair.Key, box);
                            }

                            box = BoxSegmentState.Reduce(box,
                                                         new FetchBoxSegmentsSuccess(inputState.ProjectId,
                                                                                     inputState.BoreholeId,
                                                                                     boxPair.Key,
                                                                                     boxStates.Select(x => (MetaData.DataTransferObject.ISegment)x)),
                                                         appState);


                        }

                        foreach (var box in boreHole.Boxes.Values)
                        {
                            // A missing image size is estimated from the first segment by dividing
                            // its pixel end by its percent end. For example PixelEndY 600 and
                            // PercentEndY 0.5 give Height 1200, and PixelEndX 300 plus half of
                            // SegmentWidth 100 over PercentEndX 0.35 gives 350 / 0.35 = Width
                            // 1000.
                            if (box.Dimensions == null)
                            {
                                // Only the first segment in SegmentsState order is used, and a box
                                // with no segments is left without dimensions here.
                                var segmentStates = box.SegmentsState.ToList();
                                if (segmentStates.Count > 0)
                                {
                                    // This writes onto the BoxState objects reachable from the app
                                    // state, not onto a copy.
                                    box.Dimensions = new MetaData.DataTransferObject.ImageDimensions()
                                    {
                                        Width = (int)Math.Floor((segmentStates[0].PixelEndX + segmentStates[0].SegmentWidth / 2) / (segmentStates[0].PercentEndX)),
                                        Height = (int)Math.Floor((segmentStates[0].PixelEndY) / (segmentStates[0].PercentEndY))
                                    };
                                }
                                
                            }
                        }

                        // The averages are taken over boxes with dimensions, either from before or
                        // from the loop above. When no box has dimensions, both averages are 0.
                        inputState.AverageBoxHeight = boreHole.Boxes.Values
                                                                    .Where(x => x.Dimensions != null)
                                                                    .Select(x => x.Dimensions.Height)
                                                                    .DefaultIfEmpty()
                                                                    .Average();
                        // Average over int values yields a double, so heights 1000 and 1201 give
                        // 1100.5; DefaultIfEmpty makes an empty set average to 0 instead of
                        // throwing.
                        inputState.AverageBoxWidth = boreHole.Boxes.Values
                                                                   .Where(x => x.Dimensions != null)
                                                                   .Select(x => x.Dimensions.Width)
                                                                   .DefaultIfEmpty()
                                                                   .Average();
                        // Boxes still lacking a size, those with no segments, get the averages
                        // truncated to int, so 1100.5 becomes 1100; if no box had a size they
                        // receive 0 by 0.
                        foreach (BoxState box in boreHole.Boxes.Values.Where(x => x.Dimensions == null))
                        {
                            box.Dimensions = new MetaData.DataTransferObject.ImageDimensions()
                            {
                                Width = (int)inputState.AverageBoxWidth,
                                Height = (int)inputState.AverageBoxHeight
                            };
                        }
                        inputState.EditableSegmentsLastUpdated = DateTime.Now;
                        break;
                    }

                // These messages are not forwarded to any box; they only drop the selection and
                // mark the segments as updated.
                case nameof(Mosaic.Messages.FetchBoreholeDepthInfoSucceeded):
                case nameof(UpdateContinuousSegmentsSuccess):
                    {
                        ClearSelection(inputState);
                        inputState.EditableSegmentsLastUpdated = DateTime.Now;
                        break;
                    }

                // Unlike the other update branches, the selection is kept here and only the
                // timestamp changes.
                case nameof(UpdateAllSelectedSegmentsPropertiesSuccess):
                    {
                        inputState.EditableSegmentsLastUpdated = DateTime.Now;
                        break;
                    }
                // Clears errors at both levels: every box's exceptions and the borehole-level
                // exception.
                case nameof(ClearBoreholeSegmentsException):
                    {
                        message.To<ClearBoreholeSegmentsException>();
                        inputState.Boxes.Values.ForEach(x => x.ClearExceptions());
                        inputState.BoreholeException = null;
                        break;
                    }
                // Started messages only set progress text; the current lock and any exception stay
                // as they are.
                case nameof(FetchSegmentEditingBoreholeLockStarted):
                    inputState.BoreholeMessage = "Fetching segment editing Lock.";
                    break;
                case nameof(CompleteBoreholeSegmentEditingStarted):
                    inputState.BoreholeMessage = "Completing segment editing.";
                    break;
                case nameof(UnlockBoreholeForSegmentEditingStarted):
                    inputState.BoreholeMessage = "Unlocking borehole for segment editing.";
                    break;
                // The three success messages share one handler, so each must implement
                // ISegmentEditingBoreholeLockRetrievalSuccess or the cast throws. The lock is
                // replaced by whatever the message carries, and both timestamps move.
                case nameof(FetchSegmentEditingBoreholeLockSuccess):
                case nameof(UnlockBoreholeForSegmentEditingSuccess):
                case nameof(CompleteBoreholeSegmentEditingSuccess):
                    {
                        inputState.BoreholeMessage = null;
                        var x = ((ISegmentEditingBoreholeLockRetrievalSuccess)message);
                        inputState.BoreholeLock = x.SegmentEditingLock;
                        inputState.SegmentEditingLockLastUpdated = DateTime.Now;
                        inputState.EditableSegmentsLastUpdated = DateTime.Now;
                        
                        break;
                    }
                // Failures record the exception but leave the previously held BoreholeLock in
                // place.
                case nameof(FetchSegmentEditingBoreholeLockFailed):
                case nameof(UnlockBoreholeForSegmentEditingFailed):
                case nameof(CompleteBoreholeSegmentEditingFailed):
                    {
                        var x = ((ISegmentEditingBoreholeLockRetrievalFailed)message);
                        inputState.BoreholeMessage = null;
                        inputState.BoreholeException = x.Exception;
                        
                        break;
                    }
                // After the box reducer has taken the new segments, selected entries whose segment
                // ids appear in the refreshed list are rebuilt from the new segment objects. Only
                // the list is written back; the selected depth point is kept as is.
                case nameof(Mosaic.Messages.FetchBoxDepthInfoSucceeded):
                case nameof(FetchBoxSegmentsSuccess):
                    {
                        inputState = ReduceBoxState(inputState, message, appState);
                        // Both message types are cast to IBoxSpecific, which throws if a message
                        // does not implement it.
                        IBoxSpecific specific = (IBoxSpecific)message;
                        BoxSegmentState boxState;
                        if (inputState.Boxes.TryGetValue(specific.BoxId, out boxState))
                        {
                            // When ReduceBoxState dropped the message because the app state lacks
                            // the box, TryGetValue fails here and the selection stays unchanged.
                            SelectSegmentResult results = UpdateSelectedSegments(inputState, boxState.EditableSegments.Object);
                            inputState.SelectedSegments.Success(results.SelectedSegments);
                        }

                        break;
                    }
                default:
                    inputState = ReduceBoxState(inputState, message, appState);
                    break;
            }

            return inputState;
        }

        /// <summary>
        /// Non-box-specific messages come back untouched. A box unknown both here and in the app
        /// state makes the message a no-op.
        /// </summary>
        private static BoreholeSegmentState ReduceBoxState(BoreholeSegmentState inputState,
                                                           Message message,
                                                           AppState appState)
        {
            if (message is IBoxSpecific specific)
            {
                //only add if we have the box in our index

                BoxSegmentState boxState;
                if (!inputState.Boxes.TryGetValue(specific.BoxId, out boxState))
                {
                    var box = AppStateSelectors.GetBoxState(appState,
                                                                      inputState.ProjectId,
                                                                      inputState.BoreholeId,
                                                                      specific.BoxId);
                    if (box == null)
                        return inputState;

                    boxState = new BoxSegmentState(inputState.ProjectId,
                                                   inputState.BoreholeId,
                                                   specific.BoxId,
                                                   box?.Name);
                    inputState.Boxes.Add(specific.BoxId, boxState);
                }

                // The box reducer's return value is stored back, so it may either change the box
                // in place or return a new instance.
                inputState.Boxes[specific.BoxId] = BoxSegmentState.Reduce(inputState.Boxes[specific.BoxId],
                                                                          message,
                                                                          appState);
            }

            return inputState;
        }

        /// <summary>
        /// Works on a copy of the selected list, so the list held in SelectedSegments is not
        /// modified. A matched entry is removed and its fresh wrapper appended, which moves it to
        /// the end: selected [A, B] with a refreshed A becomes [B, A'].
        /// </summary>
        private static SelectSegmentResult UpdateSelectedSegments(BoreholeSegmentState inputState, IEnumerable<IEditableSegment> editableSegments)
        {
            var result = new SelectSegmentResult()
            {
                SelectedSegments = new List<SelectedSegment>(inputState.SelectedSegments.Object),
                SelectedSegmentDeptPoint = inputState.SelectedSegmentDeptPoint.Object
            };

            foreach (IEditableSegment segment in editableSegments)
            {
                // Matching is by _id, and for each editable segment only the first selected entry
                // with that id is replaced.
                var currentSelected = result.SelectedSegments.FirstOrDefault(x => x.Segment._id == segment._id);
                if (currentSelected != null)
                {
                    result.SelectedSegments.Remove(currentSelected);
                    result.SelectedSegments.Add(new SelectedSegment(inputState.ProjectId,
                                                                               inputState.BoreholeId,
                                                                               segment.BoxId,
                                                                               segment));
                }
            }

            return result;
        }

        /// <summary>
        /// Installs a new empty list rather than clearing the old one, so anyone still holding the
        /// previous list sees it unchanged.
        /// </summary>
        private static void ClearSelection(BoreholeSegmentState inputState)
        {
            inputState.SelectedSegmentDeptPoint.Success(null);
            inputState.SelectedSegments.Success(new List<SelectedSegment>());
        }
    }

    /// <summary>
    /// Carries a complete selection, produced by the messages' Create methods and by
    /// UpdateSelectedSegments.
    /// </summary>
    public class SelectSegmentResult
    {
        public List<SelectedSegment> SelectedSegments { get; set; }
        public SegmentDepthPoint SelectedSegmentDeptPoint { get; set; }
    }

    public static class BoreholeSegmentStateExtensions
    {
        /// <summary>
        /// Treats a boundary whose depth has DecimalPlaces() above 2 as joined to its neighbour and
        /// collects the chain of such joined segments around the given one. The result starts with
        /// the found segment, then the right neighbours in ascending index order, then the left
        /// ones in descending order. It is empty when the box or the segment id is not found.
        /// </summary>
        internal static List<IEditableSegment> GetConcurrentSegments(this BoreholeSegmentState borehole,
                                                                     string boxId,
                                                                     IEditableSegment selectedsegment)
        {
            BoxSegmentState box = null;
            if (borehole.Boxes.TryGetValue(boxId, out box))
            {
                var found = box.EditableSegments.Object.FirstOrDefault(x => x._id == selectedsegment._id);
                if (found != null)
                {
                    var list = new List<IEditableSegment>();
                    list.Add(found);
                    var leftSearch = found.ActualStartDepth.DecimalPlaces() > 2;
                    var rightSearch = found.ActualEndDepth.DecimalPlaces() > 2;

                    var foundIndex = box.EditableSegments.Object.IndexOf(found);
                    // Walking right, a neighbour is added only if its start depth qualifies, and
                    // the walk continues only if its end depth qualifies too. With the found end
                    // qualifying and the next segment's start qualifying but its end not, exactly
                    // that one neighbour is added.
                    for (int i = foundIndex + 1; (i < box.EditableSegments.Object.Count) & rightSearch; i++)
                    {
                        var toAdd = box.EditableSegments.Object[i];
                        rightSearch = toAdd.ActualStartDepth.DecimalPlaces() > 2;
                        if (rightSearch)
                            list.Add(toAdd);

                        rightSearch = rightSearch && toAdd.ActualEndDepth.DecimalPlaces() > 2;
                    }

                    // The left walk mirrors the right one: a neighbour's end depth decides whether
                    // it is added, and its start depth decides whether to keep going.
                    for (int i = foundIndex - 1; (i >= 0) & leftSearch; i--)
                    {
                        var toAdd = box.EditableSegments.Object[i];
                        leftSearch = toAdd.ActualEndDepth.DecimalPlaces() > 2;
                        if (leftSearch)
                            list.Add(toAdd);

                        leftSearch = leftSearch && toAdd.ActualStartDepth.DecimalPlaces() > 2;
                    }
                    return list;
                }
            }

            return new List<IEditableSegment>();
        }

        /// <summary>
        /// Returns the box entry for the id, or null when there is none; GetBoxWithId below gives
        /// the same result.
        /// </summary>
        internal static BoxSegmentState GetBoxSegmentState(this BoreholeSegmentState borehole, string boxId)
        {
            BoxSegmentState state = null;
            if (borehole.Boxes.TryGetValue(boxId, out state))
            {
                return state;
            }
            return null;
        }

        /// <summary>
        /// True while any box's editable segments are busy; false for a borehole with no boxes.
        /// </summary>
        public static bool IsDownloading(this BoreholeSegmentState borehole)
        {
            return borehole.Boxes.Values
                                 .Any(x => x.EditableSegments.IsBusy);
        }

        internal static BoxSegmentState GetBoxWithId(this BoreholeSegmentState borehole, string boxId)
        {
            if (borehole.Boxes.ContainsKey(boxId))
            {
                return borehole.Boxes[boxId];
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// These getters return 0 for a null borehole, so callers need not check for null first.
        /// </summary>
        public static double GetAverageSegmentPixelSize(this BoreholeSegmentState borehole)
        {
            if (borehole != null)
            {
                return borehole.AveragePixelSize;
            }
            return 0;
        }

        public static double GetAverageBoxHeight(this BoreholeSegmentState borehole)
        {
            if (borehole != null)
            {
                return borehole.AverageBoxHeight;
            }
            return 0;
        }

        public static double GetStandardDeviationSegmentPixelSize(this BoreholeSegmentState borehole)
        {
            if (borehole != null)
            {
                return borehole.StandardDeviationPixelSize;
            }
            return 0;
        }


        /// <summary>
        /// Compares the app-state boxes of the borehole with the editable boxes held for it under
        /// the same borehole id.
        /// </summary>
        public static IEnumerable<UnsavedBox> GetUnsavedBoxes(this AppState appState, string boreholeId)
        {
            Dictionary<string, BoxSegmentState> editableBoxes = appState.SegmentDepthEditingState.BoreholeSegmentState[boreholeId].Boxes;
            var borehole = AppStateSelectors.GetBorehole(appState, boreholeId);
            return GetUnsavedBoxes(borehole.Boxes, editableBoxes);
        }

        /// <summary>
        /// Only boxes present in both dictionaries are compared; a box found on one side only never
        /// appears in the result.
        /// </summary>
        private static IEnumerable<UnsavedBox> GetUnsavedBoxes(Dictionary<string, Boxes.BoxState> originals,
                                                               Dictionary<string, BoxSegmentState> editables)
        {
            List<UnsavedBox> unsavedBoxes = new List<UnsavedBox>();
            foreach (var pair in originals)
            {
                if (editables.ContainsKey(pair.Key))
                {
                    var unsaved = Compare(pair.Value, editables[pair.Key]);
                    if (unsaved != null)
                    {
                        unsavedBoxes.Add(unsaved);
                    }
                }
            }

            return unsavedBoxes;
        }

        /// <summary>
        /// Produces a removal entry for each original with no edited counterpart, a change entry
        /// for each edited segment that differs, and an addition entry for each edited id absent
        /// from the originals. For example originals {1, 2} against edits {2', 3} with 2' changed
        /// give three entries: 1 removed, 2 changed, 3 added. The result is null when nothing
        /// differs.
        /// </summary>
        private static UnsavedBox Compare(Boxes.BoxState box, BoxSegmentState editableBox)
        {
            var editableSegments = editableBox.EditableSegments.Object;
            List<UnsavedSegment> unsavedSegments = new List<UnsavedSegment>();
            var originalSegments = box.SegmentsState;
            foreach (var original in originalSegments)
            {
                var edited = editableSegments.FirstOrDefault(x => x._id == original._id);
                if (edited == null)
                {
                    unsavedSegments.Add(new UnsavedSegment(box, original));
                    continue;
                }

                var changed = Compare(original, edited);
                if (changed != null)
                    unsavedSegments.Add(changed);
            }

            foreach (var added in editableSegments.Where(x => !originalSegments.Any(y => y._id == x._id)))
            {
                unsavedSegments.Add(new UnsavedSegment(added));
            }

            if (unsavedSegments.Count == 0)
                return null;
            else
                return new UnsavedBox(box, unsavedSegments);
        }

        /// <summary>
        /// Returns null when ChangedProperties reports no differences, which lets the caller skip
        /// unchanged segments.
        /// </summary>
        private static UnsavedSegment Compare(Boxes.Segments.SegmentState original, IEditableSegment editableSegment)
        {
            var changedProps = editableSegment.ChangedProperties((MetaData.DataTransferObject.ISegment)original);
            if (changedProps.Count == 0)
            {
                return null;
            }
            return new UnsavedSegment(editableSegment, changedProps);
        }
    }
}
