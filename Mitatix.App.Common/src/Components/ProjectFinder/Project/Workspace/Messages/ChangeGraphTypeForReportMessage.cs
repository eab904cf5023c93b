/*
 * Message asking to switch the display type of the report with the given unique id; GraphType has
 * a setter and can be replaced after construction, unlike UniqueId.
 */
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class ChangeGraphTypeForReportMessage : Message
    {
        public new const string Type = "ChangeGraphTypeForReportMessage";

        public ChangeGraphTypeForReportMessage(string uniqueId, ReportDisplayType reportGraphType) : base(Type)
        {
            UniqueId = uniqueId;
            GraphType = reportGraphType;
        }
        public string UniqueId { get; }
        public ReportDisplayType GraphType { get; set; }
    }
}
