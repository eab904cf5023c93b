/*
 * Dispatched after every annotation group of a borehole has been polled, whether or not each
 * provider got data within its wait. DownloadState.Reduce has no case for it, so the step stays
 * where it was until another message changes it.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class FetchBoreholeAnnotationInstancesSucceeded : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = nameof(FetchBoreholeAnnotationInstancesSucceeded);

        public FetchBoreholeAnnotationInstancesSucceeded(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }
}
