/*
 * Declares a worker that takes an IJob, reports whether it is busy, and exposes its current job.
 */
using IXTADOR.Shared.Services.JobManager.Jobs;

namespace IXTADOR.Shared.Services.JobManager.Workers
{
    public interface IWorker
    {
        bool DoWork(IJob job);

        bool IsBusy { get; }

        IJob Job { get; }
    }
}
