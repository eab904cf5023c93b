/*
 * Get-only message dispatched before the group instances are requested, carrying only the project
 * id. A Succeeded or Failed message for the same project always follows it.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class FetchProjectAnnotationGroupInstancesStarted : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectAnnotationGroupInstancesStarted";
        public FetchProjectAnnotationGroupInstancesStarted(
            string projectId
            )
            : base(Type)
        {
            ProjectId = projectId;
        }
        public string ProjectId { get; }
    }
}
