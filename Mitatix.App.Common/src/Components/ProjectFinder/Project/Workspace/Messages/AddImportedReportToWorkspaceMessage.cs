/*
 * Message announcing that an imported report, known only by its name, is to be added to a
 * project's workspace. The Type constant passed to the base constructor tags the message kind, and
 * IProjectSpecific exposes the project.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class AddImportedReportToWorkspaceMessage : Message, IProjectSpecific
    {
        public const string Type = "AddImportedReportToWorkspaceMessage";

        public AddImportedReportToWorkspaceMessage(string projectId, string reportname) : base(Type)
        {
            ProjectId = projectId;
            ReportName = reportname;
        }
        public string ProjectId { get; }
        public string ReportName { get; }
    }
}
