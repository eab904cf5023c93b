/*
 * Marks the start of a project-wide pixel-size update. It holds only the project id and is tagged
 * project-specific.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class UpdatePixelSizeStarted : Message, IProjectSpecific
    {
        public const string Type = "UpdatePixelSizeStarted";

        public UpdatePixelSizeStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
