/*
 * Message removing a report from the workspace, identified only by its unique id, with no project
 * id.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class RemoveReportFromWorkspace : Message
    {
        public new const string Type = "RemoveReportFromWorkspace";

        public RemoveReportFromWorkspace(string uniqueId) : base(Type)
        {
            UniqueId = uniqueId;
        }
        public string UniqueId { get; }
    }
}
