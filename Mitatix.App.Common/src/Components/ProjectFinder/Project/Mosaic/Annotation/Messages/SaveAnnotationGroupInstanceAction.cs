/*
 * Creates the annotation collection for a group instance through the borehole metadata service,
 * puts the returned annotations into state, then passes the returned instance to the success
 * callback. Both callbacks are optional.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class SaveAnnotationGroupInstanceAction: AsyncAction<AppState>
    {
        public const string Type = "SaveAnnotationGroupInstanceAction";
        private readonly AnnotationGroupInstance _groupInstance;
        private readonly Action<Exception> _failureAction;
        private readonly Action<AnnotationGroupInstance> _successAction;

        
        public SaveAnnotationGroupInstanceAction(AnnotationGroupInstance groupInstance, Action<AnnotationGroupInstance> successAction = null, Action<Exception> failureAction = null) : base(Type)
        {
            _groupInstance = groupInstance;
            _successAction = successAction;
            _failureAction = failureAction;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                var groupInstance = await Mvx.Resolve<IBoreholeMetadataService>()
                    .CreateAnnotationCollection(_groupInstance);

                // The state entry is keyed by the ids of the instance passed in, while its
                // annotations come from the instance the service returns.
                dispatch(new FetchAnnotationInstancesForGroupSucceeded(
                    new AnnotationGroupInstanceRequest
                    {
                        BoreholeId = _groupInstance.BoreholeId,
                        ProjectId = _groupInstance.ProjectId,
                        AnnotationGroupId = _groupInstance.AnnotationGroupId
                    }, new AnnotationGroupInstanceVersion { Annotations = groupInstance.Annotations }));

                _successAction?.Invoke(groupInstance);
            }
            catch (Exception e)
            {
                // An exception from the success callback also ends up here, and with no failure
                // callback any exception is swallowed.
                _failureAction?.Invoke(e);
            }
        }
    }
}
