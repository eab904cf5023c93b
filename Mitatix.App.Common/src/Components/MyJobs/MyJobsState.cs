/*
 * Reduces job-related messages into MyJobsState. A creation message appends a job and records its
 * file pattern, while status, refresh, retry and cancel messages find a job or sub-job by JobId
 * and update its status and error in place. The state object is mutated and the same instance is
 * returned. Every handled message sets JobsChangedDate to the current time, and MyJobsViewModel
 * checks that date before rebuilding its lists; unhandled message types leave both the state and
 * the date untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.JobManagerService.DataTransferObjects;
using Mitatix.App.Common.Components.MyJobs.Messages;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.MyJobs
{
    public class MyJobsState
    {
        /// <summary>
        /// Not serialized, so it only signals changes within the running session.
        /// </summary>
        [JsonIgnore]
        public DateTime JobsChangedDate { get; set; }
        public string LastUsedPattern { get; set; }

        public IEnumerable<JobState> MyJobs { get; set; } = new List<JobState>();
        /// <summary>
        /// Maps each recently used file pattern to the time it was last used; the creation handler
        /// caps it at ten entries.
        /// </summary>
        public Dictionary<string, DateTime> ImportPatterns { get; set; } = new Dictionary<string, DateTime>();

        public static MyJobsState Reduce(MyJobsState state, Message message)
        {
            switch (message.MessageType)
            {
                case nameof(JobCreatedMessage):
                    var jobCreatedMessage = message.To<JobCreatedMessage>();
                    // Copies into a new list so MyJobs gets a new reference; a null MyJobs starts
                    // an empty list.
                    var list = state.MyJobs?.ToList() ?? new List<JobState>();
                    list.Add(jobCreatedMessage.Job);
                    state.MyJobs = list;
                    if (!string.IsNullOrWhiteSpace(jobCreatedMessage.FilePattern))
                    {
                        // Eviction happens only for a new pattern; reusing a known one just
                        // refreshes its timestamp below.
                        if (!state.ImportPatterns.ContainsKey(jobCreatedMessage.FilePattern))
                        {
                            // More than nine means ten entries already exist, so the oldest by
                            // timestamp is dropped and adding this one keeps the count at ten.
                            if (state.ImportPatterns.Count > 9)
                            {
                                var removedPattern = state.ImportPatterns.OrderBy(x => x.Value).First();
                                state.ImportPatterns.Remove(removedPattern.Key);
                            }
                        }
                        state.ImportPatterns[jobCreatedMessage.FilePattern] = DateTime.Now;
                        state.LastUsedPattern = jobCreatedMessage.FilePattern;
                    }

                    // Set after the pattern bookkeeping so the view model picks up the new job on
                    // its next update.
                    state.JobsChangedDate = DateTime.Now;
                    break;
                case nameof(JobStatusChangedMessage):
                    var jobChangedMessage = message.To<JobStatusChangedMessage>();
                    // Checks the top-level job first, then its sub-jobs; only one level of nesting
                    // is searched.
                    foreach (var jobState in state.MyJobs)
                    {
                        if (jobState.JobId == jobChangedMessage.JobId)
                        {
                            jobState.JobStatus = jobChangedMessage.Status;
                            jobState.Error = jobChangedMessage.Error;
                            break;
                        }
                        foreach (var subJob in jobState.SubJobs)
                        {
                            if (subJob.JobId == jobChangedMessage.JobId)
                            {
                                subJob.JobStatus = jobChangedMessage.Status;
                                subJob.Error = jobChangedMessage.Error;
                                break;
                            }
                        }
                    }

                    state.JobsChangedDate = DateTime.Now;
                    break;
                case nameof(JobRefreshedMessage):
                    var refreshedMessage = message.To<JobRefreshedMessage>();
                    foreach (var jobState in state.MyJobs)
                    {
                        if (jobState.JobId == refreshedMessage.JobId)
                        {
                            jobState.JobStatus = refreshedMessage.Job.Status;
                            // Snapshots the old sub-jobs, then rebuilds the list keeping only
                            // those whose JobId appears as a box _id in the refreshed job, so
                            // boxes the refreshed job no longer lists are dropped.
                            var subJobs = jobState.SubJobs.ToList();
                            jobState.SubJobs = new List<JobState>();
                            foreach (var subJob in subJobs)
                            {
                                var importBoxJob =
                                    refreshedMessage.Job.Boxes.FirstOrDefault(x => x._id == subJob.JobId);
                                if (importBoxJob != null)
                                {
                                    // A box reported as "pending" keeps its local status and
                                    // error; any other reported status replaces the local one and
                                    // clears the error.
                                    if (importBoxJob.Status != "pending")
                                    {
                                        subJob.JobStatus = importBoxJob.Status;
                                        subJob.Error = null;
                                    }
                                    jobState.SubJobs.Add(subJob);
                                }
                            }
                            break;
                        }
                    }

                    state.JobsChangedDate = DateTime.Now;
                    break;
                case nameof(RetryJobMessage):
                    var retryJobMessage = message.To<RetryJobMessage>();
                    foreach (var jobState in state.MyJobs)
                    {
                        if (jobState.JobId == retryJobMessage.JobId)
                        {
                            // Retry resets only the matched job; a parent's sub-jobs are left as
                            // they are.
                            jobState.JobStatus = "pending";
                            jobState.Error = null;
                            break;
                        }
                        foreach (var subJob in jobState.SubJobs)
                        {
                            if (subJob.JobId == retryJobMessage.JobId)
                            {
                                subJob.JobStatus = "pending";
                                subJob.Error = null;
                                break;
                            }
                        }
                    }

                    state.JobsChangedDate = DateTime.Now;
                    break;
                case nameof(JobCancelledMessage):
                    var cancelledMessage = message.To<JobCancelledMessage>();
                    foreach (var jobState in state.MyJobs)
                    {
                        if (jobState.JobId == cancelledMessage.JobId)
                        {
                            jobState.JobStatus = "cancelled";
                            jobState.Error = null;
                            // Cancelling a parent cascades to every sub-job that is not already
                            // "complete", so finished boxes keep their result.
                            foreach (var subJob in jobState.SubJobs)
                            {
                                if (subJob.JobStatus != "complete")
                                {
                                    subJob.JobStatus = "cancelled";
                                    subJob.Error = null;
                                }
                            }
                            break;
                        }
                        foreach (var subJob in jobState.SubJobs)
                        {
                            // A sub-job match cancels only that sub-job; the parent's status is
                            // unchanged.
                            if (subJob.JobId == cancelledMessage.JobId)
                            {
                                subJob.JobStatus = "cancelled";
                                subJob.Error = null;
                                break;
                            }
                        }
                    }

                    state.JobsChangedDate = DateTime.Now;
                    break;
            }
            return state;
        }
    }
}
