/*
 * Counterpart of the add message: it carries a project id and the BoundaryViewConfig of an
 * annotation group to remove from the workspace.
 */
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport.Messages
{
    public class RemoveAnnotationGroupFromWorkspaceMessage : Message, IProjectSpecific
    {
        public const string Type = nameof(RemoveAnnotationGroupFromWorkspaceMessage);

        /// <summary>
        /// ProjectId satisfies IProjectSpecific; Config identifies which group is removed.
        /// </summary>
        public RemoveAnnotationGroupFromWorkspaceMessage(string projectId, BoundaryViewConfig config) : base(Type)
        {
            ProjectId = projectId;
            Config = config;
        }

        public string ProjectId { get; }
        public BoundaryViewConfig Config { get; }
    }
}
