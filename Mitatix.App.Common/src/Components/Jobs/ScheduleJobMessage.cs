/*
 * Carries a job to schedule, plus a callback that turns the finished job into the message
 * dispatched when it completes.
 */
using System;
using IXTADOR.Shared.Services.JobManager.Jobs;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Jobs
{
    public class ScheduleJobMessage : Message
    {
        public const string Type = "ScheduleJobMessage";
        public IJob Job { get; }
        public Func<IJob, Message> DoneMessage { get; }

        public ScheduleJobMessage(IJob job, Func<IJob, Message> doneMessage) : base(Type)
        {
            Job = job;
            DoneMessage = doneMessage;
        }
    }
}
