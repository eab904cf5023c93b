/*
 * Asks the job manager service to cancel one job and, only when the call returns null, dispatches
 * a JobCancelledMessage for that job id. Any exception from the call is swallowed, so a failed
 * cancel changes nothing in the store.
 */
using IXTADOR.Shared.Services.JobManager.Jobs;
using IXTADOR.Shared.Services.JobManagerService;
using Mitatix.App.Common.Redux;
using System;

namespace Mitatix.App.Common.Components.MyJobs.Messages
{
    public class CancelJobAction : AsyncAction<AppState>
    {
        public const string Type = "CancelJobAction";

        private readonly IJobManagerService _jobManagerService;
        private readonly JobState _job;

        public CancelJobAction(IJobManagerService jobManager, JobState jobToCancel) : base(Type)
        {
            _jobManagerService = jobManager;
            _job = jobToCancel;
        }

        public override async System.Threading.Tasks.Task Execute(Action<Message> dispatch, Func<AppState> getState, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                var result = await _jobManagerService.CancelJob(_job.JobId);
                // A null result is the only case treated as success; any non-null result
                // dispatches nothing.
                if (result == null)
                    dispatch(new JobCancelledMessage(_job.JobId));
            }
            catch (Exception) { }
        }
    }
}
