/*
 * Asks for the job with this id to be retried; MyJobsMiddleware matches it against top-level jobs
 * and their sub jobs.
 */
using Mitatix.App.Common.Redux;
using System;

namespace Mitatix.App.Common.Components.MyJobs.Messages
{
    public class RetryJobMessage : Message, IPersistenceTrigger
    {
        public const string Type = "RetryJobMessage";

        public RetryJobMessage(string jobId) : base(Type)
        {
            JobId = jobId;
        }

        public string JobId { get; }
    }
}
