/*
 * Loads the annotation groups of one borehole from the borehole metadata service and reports
 * progress to the store as messages. The action dispatches a started message, calls the service,
 * then dispatches either a succeeded message with the groups or a failed message with the
 * exception. ExecuteAndReturn does the work and hands back the exception as a value instead of
 * rethrowing it. Execute awaits it and discards that value, so a failure reaches the store only as
 * the failed message. The three message types carry the project and borehole ids so that handlers
 * can tell which borehole a message belongs to.
 */
using System.Collections.Generic;
using System.Linq;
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
    public class FetchAnnotationGroupsForBoreholeAction : AsyncAction<AppState>
    {
        public const string Type = "FetchAnnotationGroupsForBoreholeAction";

        /// <summary>
        /// Both ids are fixed at construction, so one instance always fetches the same project and
        /// borehole each time it runs.
        /// </summary>
        private readonly string _projectId;
        private readonly string _boreholeId;

        public FetchAnnotationGroupsForBoreholeAction(string projectId, string boreholeId) 
            : base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        public override async Task Execute(System.Action<Message> dispatch, System.Func<AppState> getState, CancellationToken cancellationToken)
        {
            await ExecuteAndReturn(dispatch, getState, cancellationToken);
        }

        /// <summary>
        /// Returns null on success, or the caught exception once the failed message has been
        /// dispatched. An exception thrown while dispatching the started message also lands in the
        /// catch, so a failed message can follow without any succeeded message.
        /// </summary>
        public async Task<System.Exception> ExecuteAndReturn(System.Action<Message> dispatch, System.Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                dispatch(new FetchAnnotationGroupsForBoreholeStarted(_projectId, _boreholeId));
                // The service is looked up in the MvvmCross container on each run, not when the
                // action is built.
                var boreholeMetaDataManager = Mvx.Resolve<IBoreholeMetadataService>();
                var annotationGroups = await boreholeMetaDataManager.GetAnnotationGroupsForBorehole(_projectId, _boreholeId);
                // ToList builds the list once, so the message holds finished data rather than the
                // service's own sequence.
                dispatch(new FetchAnnotationGroupsForBoreholeSucceeded(_projectId, _boreholeId, annotationGroups.ToList()));
                return null;
            }
            catch (System.Exception ex)
            {
                dispatch(new FetchAnnotationGroupsForBoreholeFailed(_projectId, _boreholeId, ex));
                return ex;
            }
        }
    }

    public class FetchAnnotationGroupsForBoreholeStarted : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "FetchAnnotationGroupsForBoreholeStarted";

        public FetchAnnotationGroupsForBoreholeStarted(string projectId, string boreholeId)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }
        
    public class FetchAnnotationGroupsForBoreholeSucceeded : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "FetchAnnotationGroupsForBoreholeSucceeded";

        public FetchAnnotationGroupsForBoreholeSucceeded(string projectId, string boreholeId, IEnumerable<AnnotationGroupInstance> annotationGroups)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            AnnotationGroupInstances = annotationGroups;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public IEnumerable<AnnotationGroupInstance> AnnotationGroupInstances { get; }
    }

    /// <summary>
    /// This type carries BoreholeId but declares only IProjectSpecific, so code that tests for
    /// IBoreholeSpecific does not pick it up.
    /// </summary>
    public class FetchAnnotationGroupsForBoreholeFailed : Message, IProjectSpecific
    {
        public const string Type = "FetchAnnotationGroupsForBoreholeFailed";

        public FetchAnnotationGroupsForBoreholeFailed(string projectId, string boreholeId, System.Exception error)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Error = error;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }

        public System.Exception Error { get; }
    }
}
