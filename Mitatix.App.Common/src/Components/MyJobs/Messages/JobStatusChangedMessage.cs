/*
 * Defines two store messages keyed by job id: one reports that a job was cancelled, the other
 * carries a new status string and optional error text.
 */
using Mitatix.App.Common.Redux;
using System;

namespace Mitatix.App.Common.Components.MyJobs.Messages
{
    public class JobCancelledMessage : Message, IPersistenceTrigger
    {
        public const string Type = "JobCancelledMessage";

        public JobCancelledMessage(string jobId) : base(Type)
        {
            JobId = jobId;
        }

        public string JobId { get; }
    }

    public class JobStatusChangedMessage : Message, IPersistenceTrigger
    {
        public const string Type = "JobStatusChangedMessage";

        /// <summary>
        /// MyJobsMiddleware dispatches this with status "failed" and an error text, or with
        /// "uploaded" and no error, once a box upload finishes.
        /// </summary>
        public JobStatusChangedMessage(string jobId, string status, string error=null) : base(Type)
        {
            JobId = jobId;
            Status = status;
            Error = error;
        }

        public string JobId { get; }
        public string Status { get; }
        public string Error { get; }
    }
}
