/*
 * Asks the borehole QA/QC service to mark depth point editing as complete for one borehole and
 * reports progress through dispatched messages. Execute always dispatches a Started message first,
 * then exactly one Success or Failed message. All three messages are keyed by borehole id alone,
 * even though the service call also takes the project id. Failed also carries an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.MetaData;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages
{
    public class CompleteDepthEditingState : AsyncAction<AppState>
    {
        public const string Type = "CompleteDepthEditingState";

        private readonly IBoreholeQAQCStateReadWriteModel _boreholeQAQCStateReadWriteModel;

        public string ProjectId { get; }

        public string BoreholeId { get; }

        public CompleteDepthEditingState(
            string projectId,
            string boreholeId,
            IBoreholeQAQCStateReadWriteModel boreholeQAQCStateReadWriteModel) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            _boreholeQAQCStateReadWriteModel = boreholeQAQCStateReadWriteModel;
        }

        public override async Task Execute(
            Action<Message> dispatch, 
            Func<AppState> getState, 
            CancellationToken cancellationToken)
        {
            // Started goes out before the awaited call, so listeners see the pending state even if
            // the call fails immediately.
            dispatch(new CompleteDepthEditingStarted(BoreholeId));

            // HttpFailureResponse is caught before the general Exception clause, which C# requires
            // for the more specific type.
            try
            {
                await _boreholeQAQCStateReadWriteModel.CompleteBoreholeDepthPointEditing(ProjectId, BoreholeId);

                dispatch(new CompleteDepthEditingSuccess(BoreholeId));
            }
            catch (HttpFailureResponse e)
            {
                // A 403 response is replaced by a readable message. Any other HTTP failure is
                // passed on unchanged.
                if (e.Code == System.Net.HttpStatusCode.Forbidden)
                {
                    dispatch(new CompleteDepthEditingFailed(
                        BoreholeId,
                        new Exception("Borehole Depth point editing cannot be completed at this time.")));
                }
                else
                {
                    dispatch(new CompleteDepthEditingFailed(BoreholeId, e));
                }
            }
            catch (Exception e)
            {
                // Every other exception becomes a Failed message instead of escaping from Execute.
                dispatch(new CompleteDepthEditingFailed(BoreholeId, e));
            }
        }
    }

    public class CompleteDepthEditingStarted : Message, IBoreholeSpecific
    {
        public const string Type = "CompleteDepthEditingStarted";

        public CompleteDepthEditingStarted(string boreholeId) : base(Type)
        {
            BoreholeId = boreholeId;
        }

        public string BoreholeId { get; }
    }

    public class CompleteDepthEditingSuccess : Message, IBoreholeSpecific
    {
        public const string Type = "CompleteDepthEditingSuccess";

        public CompleteDepthEditingSuccess(string boreholeId) : base(Type)
        {
            BoreholeId = boreholeId;
        }

        public string BoreholeId { get; }
    }

    /// <summary>
    /// Exception holds either the original error or, for a 403, a new exception with user-facing
    /// text.
    /// </summary>
    public class CompleteDepthEditingFailed : Message, IBoreholeSpecific
    {
        public const string Type = "CompleteDepthEditingFailed";

        public CompleteDepthEditingFailed(string boreholeId, Exception exception) : base(Type)
        {
            BoreholeId = boreholeId;
            Exception = exception;
        }

        public string BoreholeId { get; }

        public Exception Exception { get; }
    }
}
