/*
 * Message removing an imported report from the workspace by its unique id alone; it carries no
 * project id.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class RemoveImportedReportFromWorkspace : Message
    {
        public new const string Type = "RemoveImportedReportFromWorkspace";

        public RemoveImportedReportFromWorkspace(string uniqueId) : base(Type)
        {
            UniqueId = uniqueId;
        }
        public string UniqueId { get; }
    }
}
