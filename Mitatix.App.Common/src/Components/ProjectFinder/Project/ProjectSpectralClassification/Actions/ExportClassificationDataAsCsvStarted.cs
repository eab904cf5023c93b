/*
 * Message dispatched before the classification CSV export begins. It identifies the project
 * through IProjectSpecific by its project id.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class ExportClassificationDataAsCsvStarted : Message, IProjectSpecific
    {
        public const string Type = "ExportClassificationDataAsCsvStarted";

        public string ProjectId { get; }

        public ExportClassificationDataAsCsvStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }
}
