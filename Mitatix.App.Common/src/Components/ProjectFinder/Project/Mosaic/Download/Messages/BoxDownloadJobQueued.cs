/*
 * Message carrying a queued job for one box in one borehole, with CompletedAt set to the given
 * time or local DateTime.Now. DownloadState.Reduce has no case for it, so download progress is
 * unchanged by it.
 */
using System;
using IXTADOR.Shared.Services.JobManager.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class BoxDownloadJobQueued : Message, IBoreholeSpecific, IBoxSpecific
    {
        /// <summary>
        /// Matched by string; nameof makes it the class name.
        /// </summary>
        public const string Type = nameof(BoxDownloadJobQueued);

        public BoxDownloadJobQueued(string boreholeId, string boxId, IJob job, DateTime? completedAt = null) : base(Type)
        {
            BoreholeId = boreholeId;
            BoxId = boxId;
            Job = job;
            CompletedAt = completedAt ?? DateTime.Now;
        }

        public string BoreholeId { get; }

        public string BoxId { get; }

        public IJob Job { get; }

        public DateTime CompletedAt { get; }
    }
}
