/*
 * Message carrying everything needed to place a report in a project's workspace: the report's
 * unique id, product, sensor, interval name, selected series, settings and report type. The
 * constructor only copies its arguments, and the Type constant passed to the base constructor tags
 * the message kind.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class AddReportToWorkspaceMessage : Message, IProjectSpecific
    {
        public const string Type = "AddReportToWorkspaceMessage";

        public AddReportToWorkspaceMessage(string projectId, string uniqueId, string productId, Sensor sensor, string intervalName, string selectedSeries, WorkspaceReportSettings settings, ReportType reportType) : base(Type)
        {
            UniqueId = uniqueId;
            ProjectId = projectId;
            SelectedSeries = selectedSeries;
            ProductId = productId;
            IntervalName = intervalName;
            Sensor = sensor;
            Settings = settings;
            ReportType = reportType;
        }

        public string UniqueId { get; }
        public string ProjectId { get; }
        public string ProductId { get; }
        public string SelectedSeries { get; }
        public string IntervalName { get; }
        public Sensor Sensor { get; }
        /// <summary>
        /// Settings alone has a setter, so a receiver can replace it after the message is built;
        /// every other value is fixed at construction.
        /// </summary>
        public WorkspaceReportSettings Settings { get; set; }
        public ReportType ReportType { get; }
    }
}
