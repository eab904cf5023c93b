/*
 * Get-only message whose Type constant identifies it when dispatched; its one value is a project
 * id, exposed through IProjectSpecific.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class StartCopyBoundaryDataMessage : Message, IProjectSpecific
    {
        public const string Type = "StartCopyBoundaryDataMessage";

        public StartCopyBoundaryDataMessage(string projectId)
            : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
