/*
 * Loads a project's annotation group definitions and annotation definitions, nests each definition
 * inside its group, and dispatches the groups. The store sees Started first. It then sees either
 * Succeeded with the nested groups, or Failed with the exception thrown by either service call or
 * by the grouping.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class FetchProjectAnnotationDefinitionsAction : AsyncAction<AppState>
    {
        public const string Type = "FetchProjectAnnotationDefinitionsAction";
        private readonly string _projectId;
        public FetchProjectAnnotationDefinitionsAction(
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
                dispatch(new FetchProjectAnnotationDefinitionsStarted(_projectId));

                var boreholeMetadataService = Mvx.Resolve<IBoreholeMetadataService>();
                var annotationGroupDefinitions = await boreholeMetadataService.GetProjectAnnotationGroupDefinitions(_projectId);
                // The two requests run one after the other, not in parallel. If either throws,
                // control goes straight to the failed message.
                var annotationDefinitions = await boreholeMetadataService.GetProjectAnnotationDefinitions(_projectId);

                //Sort the annotation definitions into groups they belong to
                //And attach them to their groups

                var lookup = annotationDefinitions.GroupBy(x => x.AnnotationGroupId).ToDictionary(x => x.Key);

                // Groups are changed in place. For example, groups A and B with definitions d1 and
                // d2 in A and d3 in C leave A with [d1, d2], B with an empty list, and d3 attached
                // nowhere.
                foreach (var def in annotationGroupDefinitions)
                {
                    if (lookup.ContainsKey(def._id))
                    {
                        def.AnnotationDefinitions = lookup[def._id].ToList();
                    }
                    else
                    {
                        // A group with no definitions gets an empty list, never null.
                        def.AnnotationDefinitions = new System.Collections.Generic.List<AnnotationDefinition>();
                    }
                }

                dispatch(new FetchProjectAnnotationDefinitionsSucceeded(_projectId, annotationGroupDefinitions));
            }
            catch (Exception e)
            {
                dispatch(new FetchProjectAnnotationDefinitionsFailed(_projectId, e));
            }
        }
    }
}
