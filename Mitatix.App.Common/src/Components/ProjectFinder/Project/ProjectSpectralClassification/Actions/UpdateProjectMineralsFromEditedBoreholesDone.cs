/*
 * Message signalling that updating project minerals from edited boreholes finished; it carries
 * only the project id, supplied as an override of the base class property.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class UpdateProjectMineralsFromEditedBoreholesDone : EditableUsedMineralGroupModelDone, IProjectSpecific
    {
        public const string Type = "UpdateProjectMineralsFromEditedBoreholesDone";

        public override string ProjectId { get; }
        
        public UpdateProjectMineralsFromEditedBoreholesDone(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }
}
