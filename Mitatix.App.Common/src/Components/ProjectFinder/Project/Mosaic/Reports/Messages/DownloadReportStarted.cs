/*
 * Message raised when a report download job for a borehole begins. It pairs the borehole id used
 * for routing with the job, so handlers can track that job until DownloadReportCompleted arrives.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using IXTADOR.Shared.Services.JobManager.Jobs;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages {
    public class DownloadReportStarted : Message, IBoreholeSpecific {
        public const string Type = nameof(DownloadReportStarted);

        public string BoreholeId { get; }
        public IJob Job { get; }

        public DownloadReportStarted(string boreholeId, IJob job) : base(Type) {
            BoreholeId = boreholeId;
            Job = job;
        }
    }
}
