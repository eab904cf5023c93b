/*
 * Async store action that asks the borehole metadata export endpoint to generate an annotation
 * group report for one project. It posts a Request holding the annotation group id to a path built
 * from the project id. It dispatches no messages and reports only through the optional callback:
 * null once the post completes, or the caught exception if it throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    public class GenerateProjectAnnotationAction : AsyncAction<AppState>
    {
        public const string Type = "GenerateProjectAnnotationAction";
        readonly string _projectId;
        readonly string _annotationGroupId;
        readonly Action<Exception> _callback;

        /// <summary>
        /// Resolved from the MvvmCross container in the field initializer, so the request interface
        /// has to be registered before any instance of this action is constructed.
        /// </summary>
        readonly IMicroServiceRequestInterface _requestInterface = Mvx.Resolve<IMicroServiceRequestInterface>();

        /// <summary>
        /// Body of the POST, holding only the annotation group id.
        /// </summary>
        public class Request
        {
            public string AnnotationGroupId { get; set; }
        }

        public GenerateProjectAnnotationAction(string projectId, string annotationGroupId, Action<Exception> callback) : base(Type)
        {
            _projectId = projectId;
            _annotationGroupId = annotationGroupId;
            _callback = callback;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            _ = getState().Projects?.ProjectsById?[_projectId];

            try
            {
                await _requestInterface.Post<Request>($"boreholemetadata/v1/export/project/{_projectId}/generateAnnotationGroupReport", new Request
                {
                    AnnotationGroupId = _annotationGroupId
                });

                _callback?.Invoke(null);

            }
            catch (Exception exception)
            {
                _callback?.Invoke(exception);
            }
        }
    }
}
