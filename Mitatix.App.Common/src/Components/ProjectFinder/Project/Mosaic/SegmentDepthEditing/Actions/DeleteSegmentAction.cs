/*
 * Removes one segment from a box's editable segment list without calling any service, producing a
 * new list for state to take. Execute dispatches Started and copies the box's current editable
 * segments from state. It then drops the segment whose _id matches, reassigns box values to the
 * remaining segments and dispatches Success with that list. Any exception along the way, such as a
 * segment id with no match, becomes a Failed message.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    public class DeleteSegmentAction : AsyncAction<AppState>
    {
        public const string Type = "DeleteSegmentAction";

        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly string _boxId;
        private readonly string _segmentId;

        public DeleteSegmentAction(string projectId, string boreholeId, string boxId, string segmentId)
            : base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
            _boxId = boxId;
            _segmentId = segmentId;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                dispatch(new DeleteSegmentStarted(_projectId, _boreholeId, _boxId));

                try
                {
                    var state = getState();
                    // Copying into a new list keeps the list held in state from being changed in
                    // place; the copy is what Success carries.
                    var list = new List<EditableSegment>(state.SegmentDepthEditingState.GetBoxWithId(_boreholeId, _boxId).EditableSegments.Object);
                    // First throws when no segment has the id, which lands in the catch and
                    // dispatches Failed. When ids repeat, only the first match is removed.
                    var removeThis = list.First(x => x._id == _segmentId);
                    list.Remove(removeThis);

                    var box = state.GetBoxState(_projectId, _boreholeId, _boxId);
                    // Box values from the project's box state are assigned to the segments left
                    // after the removal, so the removed segment is not touched.
                    list.AssignBoxValues(box);
                    
                    dispatch(new DeleteSegmentSuccess(_projectId, _boreholeId, _boxId, list));
                }
                catch (Exception e)
                {
                    dispatch(new DeleteSegmentFailed(_projectId, _boreholeId, _boxId, e));
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }
    }
}
