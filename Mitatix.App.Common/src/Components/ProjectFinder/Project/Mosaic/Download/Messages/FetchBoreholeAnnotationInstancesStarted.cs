/*
 * Dispatched before any annotation provider is polled. DownloadState.Reduce moves a tracked
 * borehole's step to DownloadingAnnotations and ignores it for untracked ids. ProjectId travels
 * with it, but the reducer keys only on BoreholeId.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class FetchBoreholeAnnotationInstancesStarted : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = nameof(FetchBoreholeAnnotationInstancesStarted);

        public FetchBoreholeAnnotationInstancesStarted(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }
}
