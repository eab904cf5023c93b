/*
 * Message replacing the categorization settings of the report with the given unique id in a
 * project. ProjectId is exposed through IProjectSpecific, and all three values are fixed once the
 * constructor has copied them.
 */
using IXTADOR.Shared.Services.Report.Settings;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class UpdateCategorizationSettingsForReportMessage : Message, IProjectSpecific
    {
        public new const string Type = "UpdateCategorizationSettingsForReportMessage";

        public UpdateCategorizationSettingsForReportMessage(string projectId, string uniqueId, CategorizationSettings settings) : base(Type)
        {
            ProjectId = projectId;
            UniqueId = uniqueId;
            Settings = settings;
        }
        public string ProjectId { get; }

        public string UniqueId { get; }
        public CategorizationSettings Settings { get; }
    }
}
