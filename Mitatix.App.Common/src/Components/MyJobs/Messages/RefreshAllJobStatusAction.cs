/*
 * Polls the job manager service for the import status of each unfinished borehole import job and
 * dispatches one JobRefreshedMessage per response. Jobs are queried one after another, each
 * awaited before the next. A failure for one job is swallowed, so the remaining jobs are still
 * refreshed.
 */
using IXTADOR.Shared.Services.JobManagerService;
using Mitatix.App.Common.Redux;
using System;
using System.Linq.Expressions;

namespace Mitatix.App.Common.Components.MyJobs.Messages
{
    public class RefreshAllJobStatusAction : AsyncAction<AppState>
    {
        public const string Type = "RefreshAllJobStatusAction";

        private readonly IJobManagerService _jobManagerService;

        public RefreshAllJobStatusAction(IJobManagerService jobManager) : base(Type)
        {
            _jobManagerService = jobManager;
        }

        public override async System.Threading.Tasks.Task Execute(Action<Message> dispatch, Func<AppState> getState, System.Threading.CancellationToken cancellationToken)
        {
            // getState() is read once, so jobs added while a request is awaited are not part of
            // this pass.
            foreach (var job in getState().JobsState.MyJobs)
            {
                var importBoreholeJob = job as ImportBoreholeProductJobState;
                // Non-borehole jobs are skipped, as are jobs whose status is exactly "complete";
                // this comparison is case-sensitive, unlike the "pending" check in
                // MyJobsMiddleware.
                if (importBoreholeJob == null || importBoreholeJob.JobStatus == "complete")
                    continue;

                try
                {
                    var result = await _jobManagerService.GetImportStatus(new IXTADOR.Shared.Services.JobManagerService.DataTransferObjects.BoreholeImportJobUrlParams
                    {
                        BoreholeJobId = importBoreholeJob.JobId,
                        ClientId = importBoreholeJob.ClientId,
                        FileTypeId= importBoreholeJob.FileTypeId,
                        ProjectId = importBoreholeJob.ProjectId,
                        Sensor = importBoreholeJob.SensorId
                    });
                    dispatch(new JobRefreshedMessage(result));
                }
                catch (Exception) { }
            }
        }
    }
}
