/*
 * Loads a box's segments from the segment read model unless the copy already in state is fresh.
 * Execute dispatches Started, then checks the box's EditableSegments in state. When IsFresh
 * reports true, it dispatches Done and returns without calling the service. Otherwise it requests
 * the segments for the box id and dispatches Success with the result, or Failed with any exception
 * the request throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.MetaData;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    public class FetchBoxSegments : AsyncAction<AppState>
    {
        public const string Type = "FetchBoxSegments";

        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly string _boxId;
        private readonly ISegmentReadModel _metadataReadModel;

        public FetchBoxSegments(string projectId, string boreholeId, string boxId, ISegmentReadModel metadataReadModel)
            : base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
            _boxId = boxId;
            _metadataReadModel = metadataReadModel;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                dispatch(new FetchBoxSegmentsStarted(_projectId, _boreholeId, _boxId));

                // The freshness check runs outside the inner try, so an exception from reading
                // state here is not turned into a Failed message and propagates to the caller.
                if (getState().SegmentDepthEditingState.GetBoxWithId(_boreholeId, _boxId).EditableSegments.IsFresh())
                {
                    // Exit, it's all up to date
                    dispatch(new FetchBoxSegmentsDone(_projectId, _boreholeId, _boxId));
                    return;
                }

                try
                {
                    // Only the box id goes to the read model; the project and borehole ids are
                    // just echoed into the messages. The cancellation token is not passed to this
                    // request.
                    var segments = await _metadataReadModel.GetSegmentsForBox(_boxId, true);
                    dispatch(new FetchBoxSegmentsSuccess(_projectId, _boreholeId, _boxId, segments));
                }
                catch (Exception e)
                {
                    dispatch(new FetchBoxSegmentsFailed(_projectId, _boreholeId, _boxId, e));
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }
    }
}
