/*
 * Runs as a job that fetches the CSV report file for one file key and records where it was stored.
 * The static Execute delegate handed to the base Job casts the job back to this type and calls
 * Run. Run asks the retriever for the file, then awaits its path.
 */
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.JobManager.Jobs;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class DownloadReportJob : Job
    {
        private readonly ICsvReportRetriever _reportRetriever;

        public DownloadReportJob(ICsvReportRetriever reportRetriever, IFileKey fileKey)
            : base(Execute)
        {
            _reportRetriever = reportRetriever;
            FileKey = fileKey;
        }

        public string FilePath { get; protected set; }
        public IFileKey FileKey { get; }


        private static async Task Execute(IJob job, CancellationToken cancellationToken)
        {
            // Any other job type is ignored, so Execute then completes without doing anything.
            if (job is DownloadReportJob downloadJob)
            {
                await downloadJob.Run(cancellationToken);
            }
        }

        protected async Task Run(CancellationToken cancellationToken)
        {
            var csvFile = await _reportRetriever.ReportFileFor(FileKey) ;
            // FilePath is only set after both awaits finish, so it is not yet available while the
            // job is running.
            FilePath = await csvFile.Path();
        }
    }
}
