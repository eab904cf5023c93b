/*
 * Carries a newly created job and its file pattern; MyJobsMiddleware reacts to it by queuing
 * uploads for a borehole import job's pending sub jobs.
 */
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;
using System;

namespace Mitatix.App.Common.Components.MyJobs.Messages
{
    public class JobCreatedMessage : Message, IPersistenceTrigger
    {
        public const string Type = "JobCreatedMessage";

        public JobCreatedMessage(JobState createdJob, string filePattern) : base(Type)
        {
            Job = createdJob;
            FilePattern = filePattern;
        }

        public JobState Job { get; }
        public string FilePattern { get; }
    }
}
