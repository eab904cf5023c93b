/*
 * Intercepts ScheduleJobMessage in the store pipeline. It hands the message's job to the job
 * manager and, when the job raises JobsDone, dispatches the message built by DoneMessage; every
 * other message passes on unchanged.
 */
using System;
using IXTADOR.Shared.Services.JobManager;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Jobs
{
	public class JobSchedulingMiddleware : IMiddleware<AppState>
	{
	    private readonly IJobManager _jobManager;
		
	    public JobSchedulingMiddleware(IJobManager jobManager)
		{
	        _jobManager = jobManager;
		}

	    public void Handle(IStore<AppState> store, Action<Message> next, Message message)
		{
            if (!(message is ScheduleJobMessage jobMessage))
			{
				next(message);
				// Schedule messages are not forwarded to next.
				return;
			}

	        jobMessage.Job.JobsDone += (sender, args) =>
			{
				var doneMessage = jobMessage.DoneMessage(jobMessage.Job);
                store.Dispatch(doneMessage);
            };

            _jobManager.AddJob(jobMessage.Job);
        }

	    public void Initialize(IStore<AppState> store)
	    {
	    }
    }
}
