/*
 * Store middleware that turns job messages into queued box file uploads. Each message is passed to
 * next first, so the reducers have already updated the state before the middleware reads it. On
 * the first message handled, it queues the pending sub jobs of every borehole import job already
 * in state. After that it queues sub jobs for newly created jobs and for retries. Each upload job
 * reports its outcome back to the store as a JobStatusChangedMessage, which needs Initialize to
 * have set the store first.
 */
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using IXTADOR.Shared.Services.JobManager;
using IXTADOR.Shared.Services.JobManager.Jobs;
using IXTADOR.Shared.Services.JobManagerService;
using IXTADOR.Shared.Services.JobManagerService.DataTransferObjects;
using Mitatix.App.Common.Components.MyJobs;
using Mitatix.App.Common.Components.MyJobs.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services;
using Mitatix.App.Common.Services.Caching;
using MvvmCross.Plugins.File;
using System;

namespace Mitatix.App.Common.Components.Settings
{
    public class MyJobsMiddleware : IMiddleware<AppState>
    {
        private IStore<AppState> _store;
        private bool _hasStarted = false;

        private readonly IJobManagerService _jobManagerService;
        private readonly IJobManager _jobManager;
        private readonly IMvxFileStore _fileStore;
        private readonly IFileOfferer _fileOfferer;
        private readonly IEnvironment _environment;

        public MyJobsMiddleware(IJobManagerService jobManagerService, IJobManager jobManager, IFileOfferer fileOfferer, IMvxFileStore fileStore, IEnvironment environment)
        {            
            _jobManagerService = jobManagerService;
            _jobManager = jobManager;
            _fileStore = fileStore;
            _fileOfferer = fileOfferer;
            _environment = environment;
        }

        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            next(message);

            // The startup scan runs once, on the first message of any type rather than in
            // Initialize.
            if (!_hasStarted)
            {
                foreach (var myJob in store.State.JobsState.MyJobs)
                    QueueOutstandingBoreholeJobs(myJob);

                _hasStarted = true;
            }

            switch (message.MessageType)
            {
                case JobCreatedMessage.Type:
                    var createMessage = message.To<JobCreatedMessage>();
                    QueueOutstandingBoreholeJobs(createMessage.Job);
                    break;

                case RetryJobMessage.Type:
                    var retryMessage = message.To<RetryJobMessage>();
                    foreach (var myJob in store.State.JobsState.MyJobs)
                    {
                        // A matching top-level job requeues all of its pending sub jobs. Otherwise
                        // each sub job with the id is requeued on its own, whatever its status,
                        // under its parent's id.
                        if (myJob.JobId == retryMessage.JobId)
                            QueueOutstandingBoreholeJobs(myJob);
                        else foreach (var subJob in myJob.SubJobs)
                        {
                            if (subJob.JobId == retryMessage.JobId)
                                QueueOutstandingBoxJobs(subJob, myJob.JobId);
                        }
                    }
                    break;

                default: return;
            }
        }

        private void QueueOutstandingBoreholeJobs(JobState jobState)
        {
            var jobBorehole = jobState as ImportBoreholeProductJobState;
            if (jobBorehole == null)
                return;

            foreach (var subJob in jobBorehole.SubJobs)
            {
                // Only sub jobs whose status equals "pending", ignoring case, are queued, so
                // failed or uploaded ones are left alone at startup and on creation.
                if (subJob.JobStatus.Equals("pending", StringComparison.OrdinalIgnoreCase))
                    QueueOutstandingBoxJobs(subJob, jobBorehole.JobId);               
            }
        }

        private void QueueOutstandingBoxJobs(JobState jobState, string boreholeJobId)
        {
            // Sub jobs that are not ImportBoxProductBoxState are ignored without error.
            var importBoxJobState = jobState as ImportBoxProductBoxState;

            if (importBoxJobState != null)
            {
                    UploadBoxFileJob job = new UploadBoxFileJob(_fileOfferer, _fileStore, _jobManagerService, importBoxJobState, boreholeJobId, _environment);
                    job.JobsDone += (s, e) =>
                    {
                        var theJob = s as UploadBoxFileJob;
                        // The handler acts only when the sender is this very job.
                        if (s != job)
                            return;

                        // Dispatches through the store saved by Initialize. The status is "failed"
                        // with the exception's message, or "uploaded" when the job ended without
                        // an exception.
                        if (theJob.Exception != null)
                            _store.Dispatch(new JobStatusChangedMessage(importBoxJobState.JobId, "failed", theJob.Exception.NiceMessage()));
                        else
                            _store.Dispatch(new JobStatusChangedMessage(importBoxJobState.JobId, "uploaded"));
                    };
                    _jobManager.AddJob(job);
            }
        }

        public void Initialize(IStore<AppState> store)
        {
            _store = store;
        }
    }
}
