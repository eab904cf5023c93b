/*
 * Message replacing the override graph colour settings of the report with the given unique id in a
 * project. The constructor assigns through this, which behaves the same as the plain assignments
 * in the other messages; every property is read-only afterwards.
 */
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class UpdateOverrideGraphColoursSettingsForReportMessage : Message, IProjectSpecific
    {
        public new const string Type = "UpdateOverrideGraphColoursSettingsForReportMessage";

        public UpdateOverrideGraphColoursSettingsForReportMessage(
            string projectId, 
            string uniqueId, 
            OverrideGraphColorsSettings settings) : base(Type)
        {
            this.ProjectId = projectId;
            this.UniqueId = uniqueId;
            this.Settings = settings;
        }

        public string ProjectId { get; }
        public string UniqueId { get; }
        public OverrideGraphColorsSettings Settings { get; }
    }
}
