/*
 * Message dispatched before a project's report request is sent, holding only the project id. Type
 * follows the class name through nameof.
 */
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    public class FetchProjectReportsStarted: Message, IProjectSpecific
    {
        public const string Type = nameof(FetchProjectReportsStarted);

        public FetchProjectReportsStarted(string projectId) : base(Type) 
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
