/*
 * Message raised when a report download job for a borehole finishes. It holds the borehole id used
 * for routing and the job itself, the same pair of fields that DownloadReportStarted holds.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using IXTADOR.Shared.Services.JobManager.Jobs;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages {
    public class DownloadReportCompleted : Message, IBoreholeSpecific {
        public const string Type = nameof(DownloadReportCompleted);

        public string BoreholeId { get; }
        public IJob Job { get; }

        public DownloadReportCompleted(string boreholeId, IJob job) : base(Type) {
            BoreholeId = boreholeId;
            Job = job;
        }
    }
}
