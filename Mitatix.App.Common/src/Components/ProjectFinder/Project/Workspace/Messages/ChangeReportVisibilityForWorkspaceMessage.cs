/*
 * Message showing or hiding a workspace report, identified by project, borehole and unique id;
 * IsVisible holds the requested state. Implementing IProjectSpecific exposes ProjectId, and the
 * Type constant passed to the base constructor tags the message kind.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class ChangeReportVisibilityForWorkspaceMessage : Message, IProjectSpecific
    {
        public new const string Type = "ChangeReportVisibilityForWorkspaceMessage";

        public ChangeReportVisibilityForWorkspaceMessage(string projectId, string boreholeId, string uniqueId, bool visible) : base(Type)
        {
            UniqueId = uniqueId;
            IsVisible = visible;
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
        public string ProjectId { get; }
        public string BoreholeId { get; }

        public string UniqueId { get; }
        public bool IsVisible { get; }
    }
}
