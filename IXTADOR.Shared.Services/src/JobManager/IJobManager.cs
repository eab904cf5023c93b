/*
 * Declares a job manager that accepts jobs, cancels batches of them by Guid id, and exposes a
 * reprioritize flag.
 */
using System;
using System.Collections.Generic;

using IXTADOR.Shared.Services.JobManager.Jobs;

namespace IXTADOR.Shared.Services.JobManager
{
    public interface IJobManager
    {
        bool ShouldReprioritize { get; set; }

        void AddJob(IJob job);

        void CancelJobsById(IEnumerable<Guid> ids);
    }
}
