/*
 * Message dispatched after a successful classification CSV export. Path holds the destination
 * folder that was written to and opened, not the full name of the CSV file.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class ExportClassificationDataAsCsvSuccess : Message, IProjectSpecific
    {
        public const string Type = "ExportClassificationDataAsCsvSuccess";

        public string ProjectId { get; }
        public string Path { get; }

        public ExportClassificationDataAsCsvSuccess(string projectId, string path) : base(Type)
        {
            ProjectId = projectId;
            Path = path;
        }
    }
}
