/*
 * Asks the box metadata write model to reset the stored dimensions of one box, and reports
 * progress through three messages. A Started message goes out first. The awaited write-model call
 * follows, then a Success message, or a Failed message that carries the exception. The action
 * reads nothing from state, so the outcome depends only on the three ids and the write model
 * supplied at construction.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    public class ResetBoxDimensions : AsyncAction<AppState>
    {
        public const string Type = nameof(ResetBoxDimensions);

        /// <summary>
        /// Ids identifying the box, used both for the call and for every message this action sends.
        /// </summary>
        private string projectId, boreholeId, boxId;

        private IBoxMetaDataWriteModel writeModel;
        public ResetBoxDimensions(string projectId, string boreholeId, string boxId, IBoxMetaDataWriteModel writeModel)
            : base(Type)
        {
            this.projectId = projectId;
            this.boreholeId = boreholeId;
            this.boxId = boxId;
            this.writeModel = writeModel;
        }
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            // Dispatched before the try, so listeners always see Started even when the call then
            // fails; Success or Failed follows it.
            dispatch(new ResetBoxDimensionsStarted(projectId, boreholeId, boxId));
            try
            {
                // The payload repeats the same ids that are also passed as separate arguments to
                // the write model.
                var payload = new ResetBoxDimensionsPayload
                {
                    ProjectId = projectId,
                    BoreholeId = boreholeId,
                    BoxId = boxId
                };
                // Awaiting the call means Success is only dispatched once the write model's task
                // has completed without throwing.
                await writeModel.ResetBoxDimensions(projectId,boreholeId,boxId, payload);

                dispatch(new ResetBoxDimensionsSuccess(projectId, boreholeId, boxId));
            }
            catch (Exception exception)
            {
                // A faulted or throwing call ends here, and the exception travels inside the
                // message.
                dispatch(new ResetBoxDimensionsFailed(projectId, boreholeId, boxId, exception));
            }
        }
    }

    /// <summary>
    /// Sent when the reset begins.
    /// </summary>
    public class ResetBoxDimensionsStarted : Message, IProjectSpecific, IBoreholeSpecific,IBoxSpecific , ISegmentDepthEditingMessage
    {
        public const string Type = nameof(ResetBoxDimensionsStarted);

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public string BoxId { get; }
        public ResetBoxDimensionsStarted(string projectId, string boreholeId, string boxId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
        }
    }
    /// <summary>
    /// Sent after the write model's reset completed; it carries only the ids, no new dimensions.
    /// </summary>
    public class ResetBoxDimensionsSuccess : Message, IProjectSpecific, IBoreholeSpecific,IBoxSpecific,ISegmentDepthEditingMessage
    {
        public const string Type = nameof(ResetBoxDimensionsSuccess);

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public string BoxId { get; }
        public ResetBoxDimensionsSuccess(string projectId, string boreholeId, string boxId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
        }
    }
    /// <summary>
    /// Sent when the reset threw; it keeps the exception for whoever handles the failure.
    /// </summary>
    public class ResetBoxDimensionsFailed : Message, IProjectSpecific, IBoreholeSpecific,IBoxSpecific,ISegmentDepthEditingMessage
    {
        public const string Type = nameof(ResetBoxDimensionsFailed);

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public string BoxId { get; }
        public Exception Exception { get; }
        public ResetBoxDimensionsFailed(string projectId, string boreholeId, string boxId, Exception exception) :
            base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            Exception = exception;
        }
    }
}
