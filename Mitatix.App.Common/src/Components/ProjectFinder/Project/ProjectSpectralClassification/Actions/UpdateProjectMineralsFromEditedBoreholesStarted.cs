/*
 * Message sent when the update of a project's minerals from edited boreholes begins, carrying the
 * project id through the IProjectSpecific ProjectId override.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class UpdateProjectMineralsFromEditedBoreholesStarted : EditableUsedMineralGroupModelStarted, IProjectSpecific
    {
        public const string Type = "UpdateProjectMineralsFromEditedBoreholesStarted";

        public UpdateProjectMineralsFromEditedBoreholesStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public override string ProjectId { get; }
    }
}
