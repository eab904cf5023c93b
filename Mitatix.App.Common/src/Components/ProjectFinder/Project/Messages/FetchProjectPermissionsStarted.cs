/*
 * Marks the start of a permissions fetch. It holds the project id but is not tagged through
 * IProjectSpecific.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class FetchProjectPermissionsStarted : Message
    {
        public const string Type = "FetchProjectPermissionsStarted";

        public FetchProjectPermissionsStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
