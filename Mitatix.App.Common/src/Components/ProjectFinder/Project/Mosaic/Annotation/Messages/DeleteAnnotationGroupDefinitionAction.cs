/*
 * Deletes one annotation group definition through the borehole metadata service and reports the
 * result in two ways: through the caller's callbacks, and to the store as a succeeded message
 * carrying the project and group ids. The store hears only of success. A failure, whether returned
 * or thrown, goes only to the failure callback.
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
    public class DeleteAnnotationGroupDefinitionAction : AsyncAction<AppState>
    {
        public const string Type = "DeleteAnnotationGroupDefinitionAction";

        private readonly AnnotationGroupDefinition _toDelete;
        private readonly Action<string> _successAction;
        private readonly Action<Exception> _failAction;

        public DeleteAnnotationGroupDefinitionAction(AnnotationGroupDefinition annotationGroupToDelete, Action<string> successAction, Action<Exception> failureAction)
            :base(Type)
        {
            _toDelete = annotationGroupToDelete;
            _successAction = successAction;
            _failAction = failureAction;
        }

        public async override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                // The service reports failure by returning an exception rather than throwing; null
                // means the delete went through.
                var exception = await Mvx.Resolve<IBoreholeMetadataService>().DeleteAnnotationGroupDefinition(_toDelete);
                if (exception != null)
                {
                    _failAction?.Invoke(exception);
                    return;
                }
                // The success callback runs before the dispatch and gets the deleted group's id.
                _successAction?.Invoke(_toDelete._id);

                dispatch(new DeleteAnnotationGroupDefinitionSucceededMessage(_toDelete.ProjectId, _toDelete._id));

            }
            catch (Exception e)
            {
                _failAction?.Invoke(e);
            }
        }
    }
}
