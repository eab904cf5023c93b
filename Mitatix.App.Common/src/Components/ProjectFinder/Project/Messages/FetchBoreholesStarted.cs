/*
 * Marks the start of a borehole fetch for one project. It holds only the project id and is tagged
 * project-specific through IProjectSpecific.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class FetchBoreholesStarted : Message, IProjectSpecific
    {
        public const string Type = "FetchBoreholesStarted";

        public FetchBoreholesStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
