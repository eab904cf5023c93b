/*
 * Message asking to show a cross report for a project, described by a BoundaryViewConfig;
 * ProjectId satisfies IProjectSpecific.
 */
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport.Messages
{
    public class ShowCrossReportMessage : Message, IProjectSpecific
    {
        /// <summary>
        /// Equals the class name via nameof, which MessageType switches compare against.
        /// </summary>
        public const string Type = nameof(ShowCrossReportMessage);
        public ShowCrossReportMessage(string projectId, BoundaryViewConfig crossReportConfig) : base(Type)
        {
            ProjectId = projectId;
            Config = crossReportConfig;
        }

        public string ProjectId { get; }
        public BoundaryViewConfig Config { get; }
    }
}
