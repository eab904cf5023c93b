/*
 * Asks the segment write model to restore one box's segments to their original state, bracketing
 * the awaited call with lifecycle messages. ResetBoxSegmentsToOriginalStarted is dispatched first
 * and unconditionally. ResetBoxSegmentsToOriginalSuccess follows only after the call completes,
 * and ResetBoxSegmentsToOriginalFailed is sent with the caught exception if it throws. The action
 * class is internal while its three messages are public, so code outside the assembly can react to
 * the messages but cannot create the action.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using IXTADOR.Shared.Services.MetaData;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    internal class ResetBoxSegmentsToOriginal : AsyncAction<AppState>
    {
        public const string Type = nameof(ResetBoxSegmentsToOriginal);
        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly string _boxId;
        /// <summary>
        /// Receives the constructor's requestInterface argument; it is the only collaborator the
        /// action calls.
        /// </summary>
        private readonly ISegmentWriteModel _writeModel;

        public ResetBoxSegmentsToOriginal(string projectId, string boreholeId,string boxId,ISegmentWriteModel requestInterface) : base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
            _boxId = boxId;
            _writeModel = requestInterface;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            // Sent outside the try, so it precedes any Success or Failed message even when the
            // reset fails.
            dispatch(new ResetBoxSegmentsToOriginalStarted(_projectId,_boreholeId,_boxId));
            try
            {
                // The payload duplicates the ids that are also passed directly to
                // ResetSegmentsForBoxToOriginal.
                var payload = new ResetSegmentsForBoxToOriginalPayload
                {
                    ProjectId = _projectId,
                    BoreholeId = _boreholeId,
                    BoxId = _boxId
                };
                await _writeModel.ResetSegmentsForBoxToOriginal(_projectId,_boreholeId, _boxId, payload);
                // No segment data comes back here; the success message only names the box that was
                // reset.
                dispatch(new ResetBoxSegmentsToOriginalSuccess(_projectId,_boreholeId,_boxId));

            }
            catch (Exception exception)
            {
                // Exceptions are reported rather than rethrown, so Execute itself completes
                // normally either way.
                dispatch(new ResetBoxSegmentsToOriginalFailed(_projectId,_boreholeId,_boxId, exception));

            }
        }
    }
    public class ResetBoxSegmentsToOriginalStarted : Message, IProjectSpecific, IBoreholeSpecific,IBoxSpecific,ISegmentDepthEditingMessage
    {
        public const string Type = nameof(ResetBoxSegmentsToOriginalStarted);

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public string BoxId { get; }
        public ResetBoxSegmentsToOriginalStarted(string projectId, string boreholeId,string boxId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
        }
    }

    /// <summary>
    /// Carries only the ids of the box whose segments were reset.
    /// </summary>
    public class ResetBoxSegmentsToOriginalSuccess : Message,IProjectSpecific, IBoreholeSpecific,IBoxSpecific,ISegmentDepthEditingMessage
    {
        public const string Type = nameof(ResetBoxSegmentsToOriginalSuccess);

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public string BoxId { get; }
        public ResetBoxSegmentsToOriginalSuccess(string projectId, string boreholeId,string boxId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
        }
    }

    /// <summary>
    /// Carries the ids plus the exception thrown by the write model.
    /// </summary>
    public class ResetBoxSegmentsToOriginalFailed : Message, IProjectSpecific,IBoreholeSpecific,IBoxSpecific,ISegmentDepthEditingMessage
    {
        public const string Type = nameof(ResetBoxSegmentsToOriginalFailed);

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public string BoxId { get; }
        public Exception Exception { get; }
        public ResetBoxSegmentsToOriginalFailed(string projectId, string boreholeId,string boxId, Exception exception) :
            base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            Exception = exception;
        }
    }
}
