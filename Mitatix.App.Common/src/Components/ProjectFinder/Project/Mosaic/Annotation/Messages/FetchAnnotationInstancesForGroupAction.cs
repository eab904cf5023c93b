/*
 * Fetches the annotation instances of one annotation group through
 * GetAnnotationsInstancesForCollection. The outcome goes two ways: to the store as started,
 * succeeded or failed messages, and to an optional callback. Each message keeps the whole request
 * and copies ProjectId and BoreholeId from it. Because of that the request must not be null. A
 * null request makes the started message's constructor throw, and the failed message built in the
 * catch would throw again, so the exception would leave Execute. Exceptions from the service are
 * caught, dispatched and passed to the callback, never rethrown.
 */
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class FetchAnnotationInstancesForGroupAction : AsyncAction<AppState>
    {
        public const string Type = "FetchAnnotationInstancesForGroupAction";

        private readonly AnnotationGroupInstanceRequest _request;
        /// <summary>
        /// On success the callback gets the instance version and a null error. On failure it gets
        /// null and the exception.
        /// </summary>
        private readonly System.Action<AnnotationGroupInstanceVersion, System.Exception> _resultCallback;

        public FetchAnnotationInstancesForGroupAction(AnnotationGroupInstanceRequest reqest, System.Action<AnnotationGroupInstanceVersion, System.Exception> callback) 
            : base(Type)
        {
            _request = reqest;
            _resultCallback = callback;
        }

        public override async Task Execute(System.Action<Message> dispatch, System.Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                // Sent before the service lookup, so handlers see the started message even when
                // resolving the service fails.
                dispatch(new FetchAnnotationInstancesForGroupStarted(_request));

                var boreholeMetaDataManager = Mvx.Resolve<IBoreholeMetadataService>();
                var instanceVersion = await boreholeMetaDataManager.GetAnnotationsInstancesForCollection(_request);
                // The succeeded message is dispatched before the callback runs, so the callback
                // can rely on the store already holding the result. If the callback throws,
                // control moves to the catch, which dispatches a failed message and calls the
                // callback a second time.
                dispatch(new FetchAnnotationInstancesForGroupSucceeded(_request, instanceVersion));
                _resultCallback?.Invoke(instanceVersion, null);
            }
            catch (System.Exception ex)
            {
                // Dispatched before the callback so that store state and callback agree on the
                // failure.
                dispatch(new FetchAnnotationInstancesForGroupFailed(_request, ex));
                _resultCallback?.Invoke(null, ex);
            }
        }

    }

    public class FetchAnnotationInstancesForGroupStarted : Message, IProjectSpecific, IBoreholeSpecific 
    {
        public const string Type = "FetchAnnotationInstancesForGroupStarted";

        public FetchAnnotationInstancesForGroupStarted(AnnotationGroupInstanceRequest request) 
            : base(Type)
        {
            Request = request;
            ProjectId = request.ProjectId;
            BoreholeId = request.BoreholeId;
        }

        /// <summary>
        /// The full request travels with each message next to the ids copied from it, so handlers
        /// can read its other fields too.
        /// </summary>
        public AnnotationGroupInstanceRequest Request { get; }
        public string ProjectId { get; }
        public string BoreholeId { get; }
    }

    public class FetchAnnotationInstancesForGroupSucceeded : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "FetchAnnotationInstancesForGroupSucceeded";

        public FetchAnnotationInstancesForGroupSucceeded(AnnotationGroupInstanceRequest request, AnnotationGroupInstanceVersion instanceVersion)
            : base(Type)
        {
            Request = request;
            ProjectId = request.ProjectId;
            BoreholeId = request.BoreholeId;
            AnnotationGroupInstanceVersion = instanceVersion;
        }

        public AnnotationGroupInstanceRequest Request { get; }
        public AnnotationGroupInstanceVersion AnnotationGroupInstanceVersion { get; }
        public string ProjectId { get; }
        public string BoreholeId { get; }
    }

    public class FetchAnnotationInstancesForGroupFailed : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "FetchAnnotationInstancesForGroupFailed";

        public FetchAnnotationInstancesForGroupFailed(AnnotationGroupInstanceRequest request, System.Exception error)
            : base(Type)
        {
            Request = request;
            ProjectId = request.ProjectId;
            BoreholeId = request.BoreholeId;
            Error = error;
        }

        public AnnotationGroupInstanceRequest Request { get; }
        public string ProjectId { get; }
        public string BoreholeId { get; }

        public System.Exception Error { get; }
    }
}
