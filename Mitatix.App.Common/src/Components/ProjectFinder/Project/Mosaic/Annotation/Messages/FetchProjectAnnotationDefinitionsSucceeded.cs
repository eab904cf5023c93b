/*
 * Get-only message carrying a project id and its annotation group definitions, each already
 * holding its own AnnotationDefinitions list as built by the fetch action.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class FetchProjectAnnotationDefinitionsSucceeded : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectAnnotationDefinitionsSucceeded";
        public FetchProjectAnnotationDefinitionsSucceeded(
            string projectId,
            IEnumerable<AnnotationGroupDefinition> annotationGroupDefinitions
            )
            : base(Type)
        {
            // The sequence is stored as passed, with no copy, so it shares the group objects the
            // fetch action filled in.
            AnnotationGroupDefinitions = annotationGroupDefinitions;
            ProjectId = projectId;
        }
        public string ProjectId { get; }
        public IEnumerable<AnnotationGroupDefinition> AnnotationGroupDefinitions { get; }
    }
}
