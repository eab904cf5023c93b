/*
 * Get-only message that delivers the annotation group instances loaded for one project, along with
 * its id, as the successful end of a group instance fetch.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class FetchProjectAnnotationGroupInstancesSucceeded : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectAnnotationGroupInstancesSucceeded";
        public FetchProjectAnnotationGroupInstancesSucceeded(
            string projectId,
            IEnumerable<AnnotationGroupInstance> annotationGroupDefinitions
            )
            : base(Type)
        {
            // The sequence is stored as passed, with no copy, so it is exactly what the service
            // call returned.
            AnnotationGroupInstances = annotationGroupDefinitions;
            ProjectId = projectId;
        }
        public string ProjectId { get; }
        public IEnumerable<AnnotationGroupInstance> AnnotationGroupInstances { get; }
    }
}
