/*
 * Message reporting that one box's download job finished; DownloadState.Reduce removes Job.Id from
 * the borehole's outstanding jobs and counts it once. CompletedAt falls back to the local
 * DateTime.Now when no time is passed.
 */
using System;
using IXTADOR.Shared.Services.JobManager.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class BoxDownloadJobCompleted : Message, IProjectSpecific, IBoreholeSpecific, IBoxSpecific
    {
        /// <summary>
        /// The reducer switches on this string, which nameof fixes to the class name.
        /// </summary>
        public const string Type = nameof(BoxDownloadJobCompleted);

        public BoxDownloadJobCompleted(string projectId, string boreholeId, string boxId, IJob job, DateTime? completedAt = null) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            Job = job;
            CompletedAt = completedAt ?? DateTime.Now;
        }

        public string ProjectId { get; }

        public string BoreholeId { get; }

        public string BoxId { get; }

        public IJob Job { get; }

        public DateTime CompletedAt { get; }
    }
}
