/*
 * Marks the start of a borehole-group fetch for one project. It holds only the project id and is
 * tagged project-specific through IProjectSpecific.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class FetchBoreholeGroupsStarted : Message, IProjectSpecific
    {
        public const string Type = "FetchBoreholeGroupsStarted";

        public FetchBoreholeGroupsStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
