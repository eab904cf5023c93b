/*
 * Message dispatched just before a project's external report collections are requested. It carries
 * only the project id, through IProjectSpecific.
 */
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    public class FetchProjectExternalReportCollectionsStarted: Message, IProjectSpecific
    {
        public const string Type = "FetchProjectExternalReportCollectionsStarted";

        public FetchProjectExternalReportCollectionsStarted(string projectId) : base(Type) 
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
