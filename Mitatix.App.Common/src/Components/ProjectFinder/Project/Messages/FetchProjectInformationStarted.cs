/*
 * Marks the start of a project-information fetch for one project. It holds only the project id and
 * is tagged project-specific.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class FetchProjectInformationStarted : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectInformationStarted";

        public FetchProjectInformationStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
