/*
 * Loads all annotation group instances of one project from the borehole metadata service and
 * reports progress to the store. Started comes first. Then comes either Succeeded with the
 * instances as returned, or Failed with whatever exception the lookup or a dispatch raised.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;
using System;
using System.Threading;
using System.Threading.Tasks;
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class FetchProjectAnnotationGroupInstancesAction : AsyncAction<AppState>
    {
        public const string Type = "FetchProjectAnnotationGroupInstancesAction";
        private readonly string _projectId;
        public FetchProjectAnnotationGroupInstancesAction(
            string projectId
            )
            : base(Type)
        {
            _projectId = projectId;
        }

        public async override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                dispatch(new FetchProjectAnnotationGroupInstancesStarted(_projectId));
                var boreholeMetadataService = Mvx.Resolve<IBoreholeMetadataService>();
                // Unlike the definitions fetch, nothing is regrouped or attached here; the service
                // result goes to the store as is.
                var groupInstances = await boreholeMetadataService.GetAnnotationGroupInstancesForProject(_projectId);
                dispatch(new FetchProjectAnnotationGroupInstancesSucceeded(_projectId, groupInstances));
            }
            catch (Exception e)
            {
                dispatch(new FetchProjectAnnotationGroupInstancesFailed(_projectId, e));
            }
        }
    }
}
