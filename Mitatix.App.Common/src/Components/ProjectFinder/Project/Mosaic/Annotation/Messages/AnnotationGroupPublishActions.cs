/*
 * Asks the borehole metadata service to publish or unpublish annotation group instances for a
 * request, and broadcasts the service's answer to the store. Both actions take the same path. They
 * call the service, dispatch AnnotationGroupPublishedInstancesChanged with the project and group
 * ids read from the request, and then pass the response to the optional callback with a null
 * error. On failure no message is dispatched. The callback gets a null response and the exception,
 * and nothing is rethrown. No started message is sent, so the store changes only after the service
 * has answered.
 */
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class UnpublishAnnogationGroupInstancesAction : AsyncAction<AppState>
    {
        public const string Type = "UnpublishAnnogationGroupInstancesAction";

        private readonly AnnotationGroupPublishChangeRequest _request;
        /// <summary>
        /// Optional, since it is invoked with ?. . On success the error argument is null, and on
        /// failure the response argument is null.
        /// </summary>
        private readonly System.Action<AnnotationGroupPublishChangeResponse, System.Exception> _resultCallback;


        public UnpublishAnnogationGroupInstancesAction(AnnotationGroupPublishChangeRequest request, System.Action<AnnotationGroupPublishChangeResponse, System.Exception> callback)
            : base(Type)
        {
            _request = request;
            _resultCallback = callback;
        }

        public override async Task Execute(System.Action<Message> dispatch, System.Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                var result = await Mvx.Resolve<IBoreholeMetadataService>().UnpublishAnnotationGroupInstances(_request);
                // Dispatched before the callback, so the callback runs after the store has seen
                // the change. If this dispatch or the success callback throws, the catch runs and
                // the callback is invoked again, with null and that exception.
                dispatch(new AnnotationGroupPublishedInstancesChanged(_request.ProjectId, _request.AnnotationGroupId, result));
                _resultCallback?.Invoke(result, null);
            }
            catch (System.Exception e)
            {
                _resultCallback?.Invoke(null, e);
            }
        }
    }

    /// <summary>
    /// Same as the unpublish action except that it calls PublishAnnotationGroupInstances.
    /// </summary>
    public class PublishAnnogationGroupInstancesAction : AsyncAction<AppState>
    {
        public const string Type = "PublishAnnogationGroupInstancesAction";

        private readonly AnnotationGroupPublishChangeRequest _request;
        private readonly System.Action<AnnotationGroupPublishChangeResponse, System.Exception> _resultCallback;


        public PublishAnnogationGroupInstancesAction(AnnotationGroupPublishChangeRequest request, System.Action<AnnotationGroupPublishChangeResponse, System.Exception> callback)
            : base(Type)
        {
            _request = request;
            _resultCallback = callback;
        }

        public override async Task Execute(System.Action<Message> dispatch, System.Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                var result = await Mvx.Resolve<IBoreholeMetadataService>().PublishAnnotationGroupInstances(_request);
                dispatch(new AnnotationGroupPublishedInstancesChanged(_request.ProjectId, _request.AnnotationGroupId, result));
                _resultCallback?.Invoke(result, null);
            }
            catch (System.Exception e)
            {
                _resultCallback?.Invoke(null, e);
            }
        }
    }

    /// <summary>
    /// Changes holds the service response as received, while AnnotationGroupId comes from the
    /// request and not from the response.
    /// </summary>
    public class AnnotationGroupPublishedInstancesChanged : Message, IProjectSpecific
    {
        public const string Type = "AnnotationGroupPublishedInstancesChanged";

        public AnnotationGroupPublishedInstancesChanged(string projectId, string annotationGroupId, AnnotationGroupPublishChangeResponse publishChangeResponse)
            : base(Type)
        {
            Changes = publishChangeResponse;
            ProjectId = projectId;
            AnnotationGroupId = annotationGroupId;
        }

        public AnnotationGroupPublishChangeResponse Changes { get; }

        public string ProjectId { get; }

        public string AnnotationGroupId { get; }
    }
}
