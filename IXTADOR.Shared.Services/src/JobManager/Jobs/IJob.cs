/*
 * Defines a job that runs through RunActivity with a cancellation token. It carries an id, type,
 * priority, status, creation date and any exception, offers Fail and Cancel calls, and raises
 * events on priority change and completion.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.JobManager.Jobs
{
    public delegate void PriorityChangedEventHandler(IJob sender, JobPriority oldPriority);

    public interface IJob
    {
        Guid Id { get; }

        JobType JobType { get;}

        JobPriority JobPriority { get; }

        event EventHandler PriorityChanged;

        event PriorityChangedEventHandler JPriorityChanged;

        event EventHandler JobsDone;

        void Fail(Exception ex);

        void Cancel();

        Exception Exception { get; }

        JobStatus Status { get; }

        Task RunActivity(CancellationToken ctoken);

        DateTime CreationDate { get; }
    }

    public enum JobStatus
    {
        Initialized,
        Running,
        Cancelling,
        Done,
        Failed
    }

    public enum JobType
    {
        Normal,
        LongRunning,
        Pixel,
    }

    /// <summary>
    /// The explicit values 0 to 3 let priorities be compared and ordered.
    /// </summary>
    public enum JobPriority
    {
        Background = 0,
        Normal = 1,
        High = 2,
        UserRequested = 3
    }
}
