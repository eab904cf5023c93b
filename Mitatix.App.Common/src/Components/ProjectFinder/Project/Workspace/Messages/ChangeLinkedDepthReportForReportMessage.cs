/*
 * Message changing the linked depth report of the report instance identified by InstanceId,
 * carrying the linked instance's id and name alongside it. The constructor copies its four
 * arguments; only DepthReport stays settable afterwards.
 */
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class ChangeLinkedDepthReportForReportMessage : Message
    {
        public new const string Type = "ChangeLinkedDepthReportForReportMessage";

        public ChangeLinkedDepthReportForReportMessage(string instanceId, DefaultDepthReport depthReport, string linkedInstanceId, string linkedName) : base(Type)
        {
            InstanceId = instanceId;
            DepthReport = depthReport;
            LinkedInstanceId = linkedInstanceId;
            LinkedName = linkedName;
        }
        public string InstanceId { get; }
        public DefaultDepthReport DepthReport { get; set; }
        public string LinkedInstanceId { get; }
        public string LinkedName { get; }
    }
}
