/*
 * Message carrying a project id and the BoundaryViewConfig of an annotation group to add to the
 * project's workspace; ProjectId satisfies IProjectSpecific.
 */
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport.Messages
{
    public class AddAnnotationGroupToWorkspaceMessage : Message, IProjectSpecific
    {
        /// <summary>
        /// Built with nameof, so it equals the class name, which is the string that MessageType
        /// switches compare against.
        /// </summary>
        public const string Type = nameof(AddAnnotationGroupToWorkspaceMessage);

        public AddAnnotationGroupToWorkspaceMessage(string projectId, BoundaryViewConfig boundaryViewConfig) : base(Type)
        {
            ProjectId = projectId;
            Config = boundaryViewConfig;
        }

        public string ProjectId { get; }
        public BoundaryViewConfig Config { get; }
    }
}
