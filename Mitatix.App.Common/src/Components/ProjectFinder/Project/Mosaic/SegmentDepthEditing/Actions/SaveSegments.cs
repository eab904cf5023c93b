/*
 * Saves a box's edited segments through the write model, then rebuilds the box's segment list
 * locally. It splits the input by EditState and dispatches BoxSegmentsSaveStarted. It then awaits
 * delete, create and update calls in that order, each finishing before the next starts. It reads
 * the current box segments from state, removes the deleted ones, replaces the updated ones in
 * place and appends the created ones. It dispatches BoxSegmentsSaveSuccess with the result sorted
 * by StartDepth plus EndDepth. Any exception dispatches BoxSegmentsSaveFailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    public class SaveSegments :
        AsyncAction<AppState>
    {
        public const string Type = nameof(SaveSegments);

        private readonly ISegmentWriteModel _segmentWriteModel;
        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly string _boxId;
        private readonly IEnumerable<IEditableSegment> _segments;

        public SaveSegments(
            ISegmentWriteModel segmentWriteModel,
            string projectId,
            string boreholeId,
            string boxId,
            IEnumerable<IEditableSegment> segments) :
            base(Type)
        {
            _segmentWriteModel = segmentWriteModel;
            _projectId = projectId;
            _boreholeId = boreholeId;
            _boxId = boxId;
            _segments = segments;
        }

        public override async Task Execute(
            Action<Message> dispatch,
            Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            var boxId = _boxId;
            var segments = _segments;

            try
            {
                // Segments whose state is not Changed, Deleted or New fall into none of the three
                // lists and are not sent. Each filter enumerates the input again.
                var edited = segments.Where(x => x.Edited == EditState.Changed).ToList();

                var deleted = segments.Where(x => x.Edited == EditState.Deleted).ToList();

                var created = segments.Where(x => x.Edited == EditState.New).ToList();

                // Dispatched after partitioning, so an exception while filtering leads straight to
                // BoxSegmentsSaveFailed with no Started message.
                dispatch(new BoxSegmentsSaveStarted(_projectId, _boreholeId, boxId));

                // The cancellation token is not passed to the write model, so these calls run to
                // completion once started.
                var deleteSegments = await _segmentWriteModel.DeleteSegmentsForBox(boxId, deleted);

                var createdSegments = await _segmentWriteModel.CreateSegmentsForBox(boxId, created);
                
                var updatedSegments = await _segmentWriteModel.UpdateSegmentsForBox(boxId, edited);

                // State is read after all three writes, so the list reflects the box as it is at
                // that time and not as it was when the action was created.
                var boxSegments = getState()
                    .GetBoxState(_projectId, _boreholeId, boxId)
                    .SegmentsState
                    .Select(x => (ISegment)x)
                    .ToList();

                foreach (var delete in deleteSegments)
                {
                    // First throws if no segment in state has the returned id. That exception
                    // reaches the catch and dispatches BoxSegmentsSaveFailed, even though the
                    // writes above have already completed.
                    var segment = boxSegments.First(x => x._id == delete._id);
                    boxSegments.Remove(segment);
                }

                foreach (var update in updatedSegments)
                {
                    var segment = boxSegments.First(x => x._id == update._id);
                    // The index is captured before removal so the updated segment takes the old
                    // one's position.
                    var index = boxSegments.IndexOf(segment);
                    boxSegments.Remove(segment);
                    boxSegments.Insert(index, update);
                }

                foreach (var create in createdSegments)
                {
                    boxSegments.Add(create);
                }

                // Sorting by the sum of the two depths orders segments by their midpoints. For
                // example, 10–12 (sum 22) comes before 11–14 (sum 25).
                dispatch(new BoxSegmentsSaveSuccess(_projectId, _boreholeId, _boxId, boxSegments.OrderBy(x => x.StartDepth + x.EndDepth)));
            }
            catch (Exception e)
            {
                dispatch(new BoxSegmentsSaveFailed(_projectId, _boreholeId, _boxId, e));
            }
        }
    }
}
