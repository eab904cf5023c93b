/*
 * Get-only message dispatched after a group definition is deleted, naming the project and the
 * removed group's id.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class DeleteAnnotationGroupDefinitionSucceededMessage: Message, IProjectSpecific
    {
        /// <summary>
        /// Handlers must match on this constant, whose text is not the class name.
        /// </summary>
        public const string Type = "DeleteAnnotatingWithGroupMessage";

        public DeleteAnnotationGroupDefinitionSucceededMessage(string projectId, string groupId)
             : base(Type)
        {
            AnnotationDefinitionGroupId = groupId;
            ProjectId = projectId;
        }

        public string ProjectId { get; }
        public string AnnotationDefinitionGroupId { get; }

    }
}
