/*
 * Deletes the annotation group instance that ties a group to one borehole through the borehole
 * metadata service, as an asynchronous Redux-style action given dispatch and state accessors. The
 * constructor builds the instance to delete from the group's id and project id plus the borehole
 * id; Execute sends it and then either calls the success callback and dispatches
 * DeleteAnnotationGroupInstanceSucceededMessage, or reports the failure through the failure
 * callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class DeleteAnnotationGroupInstanceAction : AsyncAction<AppState>
    {
        public const string Type = "DeleteAnnotationGroupInstanceAction";

        readonly AnnotationGroupInstance _toDelete;
        readonly Action<string> _successAction;
        readonly Action<Exception> _failAction;

        public DeleteAnnotationGroupInstanceAction(
            AnnotationGroupDefinition group,
            string boreholeId,
            Action<string> successAction,
            Action<Exception> failureAction) : base(Type)
        {
            // Only the three ids are filled in, as the service call needs nothing else.
            _toDelete = new AnnotationGroupInstance
            {
                AnnotationGroupId = group._id,
                BoreholeId = boreholeId,
                ProjectId = group.ProjectId
            };
            _successAction = successAction;
            _failAction = failureAction;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                // The service returns an exception instead of throwing; null means the delete
                // succeeded.
                var exception = await Mvx.Resolve<IBoreholeMetadataService>().DeleteAnnotationCollection(_toDelete);
                if (exception != null)
                {
                    // An HTTP 400 reply is reported as the group being in use, replacing the
                    // service's exception.
                    if (exception is HttpFailureResponse fr && (int)fr.Code == 400)
                    {
                        _failAction?.Invoke(new Exception("Cannot delete annotation group that is in use."));
                    }
                    else
                    {
                        _failAction?.Invoke(exception);
                    }
                }
                else
                {
                    // The success callback runs before the message is dispatched and receives the
                    // group id.
                    _successAction?.Invoke(_toDelete.AnnotationGroupId);
                    dispatch(new DeleteAnnotationGroupInstanceSucceededMessage(
                        _toDelete.ProjectId, 
                        _toDelete.AnnotationGroupId, 
                        _toDelete.BoreholeId));
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown while resolving the service or awaiting the call also reach
                // the failure callback; no message is dispatched on any failure path.
                _failAction?.Invoke(e);
            }
        }
    }
}
