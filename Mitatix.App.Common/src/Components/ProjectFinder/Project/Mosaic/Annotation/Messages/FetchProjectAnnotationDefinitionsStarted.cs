/*
 * Get-only message dispatched before either annotation definition request is made, carrying only
 * the project id. Exactly one Succeeded or Failed message for the same project follows it.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class FetchProjectAnnotationDefinitionsStarted : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectAnnotationDefinitionsStarted";
        public FetchProjectAnnotationDefinitionsStarted(
            string projectId
            )
            : base(Type)
        {
            ProjectId = projectId;
        }
        public string ProjectId { get; }
    }
}
