/*
 * Deletes one depth point from a box through the box metadata service, dispatching Started and
 * then either Success or Failed. Failed is sent in three cases: the service returns false, it
 * answers 403, or it throws anything else. Started and Failed carry only the box id, while Success
 * also carries the deleted point's id.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.MetaData;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages
{
    public class DeleteDepthPoint : AsyncAction<AppState>
    {
        public const string Type = "DeleteDepthPoint";

        private readonly IBoxMetaDataReadModel _boxMetaDataReadModel;

        public string ProjectId { get; }

        public string BoxId { get; }

        public string DepthPointId { get; }

        public DeleteDepthPoint(
            string projectId, 
            string boxId, 
            string depthPointId,
            IBoxMetaDataReadModel boxMetaDataReadModel) : base(Type)
        {
            ProjectId = projectId;
            BoxId = boxId;
            DepthPointId = depthPointId;
            _boxMetaDataReadModel = boxMetaDataReadModel;
        }

        public override async Task Execute(
            Action<Message> dispatch, 
            Func<AppState> getState, 
            CancellationToken cancellationToken)
        {
            dispatch(new DeleteDepthPointStarted(BoxId));

            try
            {
                bool success = await _boxMetaDataReadModel.BoxDepthPointDelete(
                    ProjectId,
                    BoxId,
                    DepthPointId);

                // A false result with no exception is still a failure, and it is reported with a
                // generic message.
                if (success)
                {
                    dispatch(new DeleteDepthPointSuccess(BoxId, DepthPointId));
                }
                else
                {
                    dispatch(new DeleteDepthPointFailed(
                        BoxId,
                        new Exception("Failed to delete depth point.")));
                }
            }
            catch (HttpFailureResponse e)
            {
                // A 403 means the box does not allow deletion, so the HTTP error is swapped for
                // readable text. Other HTTP errors are passed on unchanged.
                if (e.Code == HttpStatusCode.Forbidden)
                {
                    dispatch(new DeleteDepthPointFailed(
                        BoxId,
                        new Exception("Depth points cannot be deleted from this box.")));
                }
                else
                {
                    dispatch(new DeleteDepthPointFailed(BoxId, e));
                }
            }
            catch (Exception e)
            {
                // Catching all remaining exceptions keeps every failure inside the message flow
                // instead of letting it surface from Execute.
                dispatch(new DeleteDepthPointFailed(BoxId, e));
            }
        }
    }
}
