/*
 * Get-only message whose Type constant identifies it when dispatched; it carries a single project
 * id, exposed through IProjectSpecific, and no other data.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class CopyBoundaryDataStatusUpdatedMessage : Message, IProjectSpecific
    {
        public const string Type = "CopyBoundaryDataStatusUpdatedMessage";

        public CopyBoundaryDataStatusUpdatedMessage(string projectId)
            : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
