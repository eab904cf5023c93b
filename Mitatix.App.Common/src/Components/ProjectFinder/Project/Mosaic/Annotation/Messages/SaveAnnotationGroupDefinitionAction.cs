/*
 * Saves one annotation group definition through the borehole metadata service. A group with no id
 * is created; otherwise flagged annotation definitions are deleted first and then the group is
 * updated. The store sees Started, then Succeeded, which records whether the group was newly
 * created, or Failed when something throws. The caller's callbacks run alongside: the success
 * callback gets the group returned by the service, and the failure callback gets the error.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class SaveAnnotationGroupDefinitionAction : AsyncAction<AppState>
    {
        public const string Type = "SaveAnnotationGroupDefinitionAction";
        private readonly string _projectId;
        private readonly AnnotationGroupDefinition _toSave;
        /// <summary>
        /// Never null, because a null list from the caller becomes an empty sequence in the
        /// constructor.
        /// </summary>
        private readonly IEnumerable<AnnotationDefinition> _annotationsToDelete;
        private readonly Action<AnnotationGroupDefinition> _successAction;
        private readonly Action<Exception> _failAction;


        public SaveAnnotationGroupDefinitionAction(
            AnnotationGroupDefinition annotationGroupDefinition,
            List<AnnotationDefinition> annotationsToDelete,
            Action<AnnotationGroupDefinition> successAction,
            Action<Exception> failureAction
            )
            : base(Type)
        {
            _toSave = annotationGroupDefinition;
            // The definition must not be null, since its ProjectId is read here.
            _projectId = annotationGroupDefinition.ProjectId;
            _annotationsToDelete = annotationsToDelete ?? Enumerable.Empty<AnnotationDefinition>();
            _successAction = successAction;
            _failAction = failureAction;
        }

        public async override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                dispatch(new SaveAnnotationGroupDefinitionStarted(_projectId));
                var boreholeMetadataService = Mvx.Resolve<IBoreholeMetadataService>();

                var wasCreated = false;
                AnnotationGroupDefinition result = null;

                //If this is a new version of the group def, create it
                if (string.IsNullOrWhiteSpace(_toSave._id))
                {
                    result = await boreholeMetadataService.CreateAnnotationGroupDefinition(_toSave);
                    // A null from create ends the save with only the failure callback, and no
                    // Succeeded or Failed message follows Started.
                    if (result == null)
                    {   //Stop everything
                        _failAction?.Invoke(new Exception("Sorry something went wrong. The annotation group could not be saved."));
                        return;
                    }
                    wasCreated = true;
                }
                else
                {
                    //There is a possiblity of some annotations having been deleted since we last updated but before
                    //we attempted a save. In that case they're flagged to be deleted
                    foreach (var ad in _annotationsToDelete)
                    {
                        // Deletions run one at a time in list order. The first one that returns an
                        // exception stops the save before the group update, and deletions already
                        // made are not undone here.
                        var ex = await boreholeMetadataService.DeleteAnnotationDefinition(ad);
                        if (ex != null)
                        {
                            _failAction?.Invoke(ex);
                            return;
                        }
                    }
                    result = await boreholeMetadataService.UpdateAnnotationGroupDefinition(_toSave);
                }

                _successAction?.Invoke(result);
                // wasCreated is true only when the group had no id and create returned a result.
                dispatch(new SaveAnnotationGroupDefinitionSucceeded(result, wasCreated));
            }
            catch (Exception e)
            {
                _failAction?.Invoke(e);
                dispatch(new SaveAnnotationGroupDefinitionFailed(_projectId, e));
            }
        }
    }
}
