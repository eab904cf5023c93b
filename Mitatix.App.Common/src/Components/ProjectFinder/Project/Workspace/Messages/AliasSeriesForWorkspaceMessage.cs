/*
 * Two messages about series aliases in a project's workspace. The first gives a series key an
 * alias and carries the extended series state both after and before the change. The second removes
 * the alias for one series. Each tags itself with its own Type string and exposes ProjectId
 * through IProjectSpecific.
 */
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class AliasSeriesForWorkspaceMessage : Message, IProjectSpecific
    {
        public new const string Type = "AliasSeriesForWorkspaceMessage";

        public AliasSeriesForWorkspaceMessage(string projectId, string series, string originalSeriesName, WorkspaceSeriesExtended workspaceSeries, WorkspaceSeriesExtended previousWorkspaceSeries) : base(Type)
        {
            ProjectId = projectId;
            // The constructor's series argument is stored under the name SeriesKey.
            SeriesKey = series;
            OriginalSeriesName = originalSeriesName;
            WorkspaceSeries = workspaceSeries;
            PreviousWorkspaceSeries = previousWorkspaceSeries;
        }
        public string ProjectId { get; }

        public WorkspaceSeriesExtended WorkspaceSeries { get; }
        /// <summary>
        /// The prior series state travels alongside the new one, so a handler has both values at
        /// hand.
        /// </summary>
        public WorkspaceSeriesExtended PreviousWorkspaceSeries { get; }
        public string SeriesKey { get; }
        public string OriginalSeriesName { get; }
    }

    public class RemoveSeriesAliasFromWorkspaceMessage : Message, IProjectSpecific
    {
        public new const string Type = "RemoveSeriesAliasFromWorkspaceMessage";

        public RemoveSeriesAliasFromWorkspaceMessage(string projectId, string series) : base(Type)
        {
            ProjectId = projectId;
            Series = series;
        }
        public string ProjectId { get; }

        public string Series { get; }
    }
}
