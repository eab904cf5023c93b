/*
 * Tracks per-borehole download progress as a reducer over messages. DownloadState maps borehole
 * ids to a mutable BoreholeDownloadState. Reduce creates an entry on DownloadBoreholeStarted,
 * advances its Step as box data, annotation and job-list messages arrive, counts finished jobs
 * from completion messages, and removes the entry on completion or cancel. A borehole reaches Done
 * only when every listed job has completed and no mosaic download is running, so the job-count
 * cases and the mosaic-flag case each check the other's condition. Reduce edits the shared
 * dictionary in place and returns the same struct value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download
{
    #region Model

    /// <summary>
    /// Struct whose only field is a reference type, so copies of it share one dictionary; a
    /// default-constructed value has a null dictionary, which Reduce tolerates.
    /// </summary>
    public struct DownloadState
    {
        /// <summary>
        /// Keyed by borehole id; each entry's BoreholeId is the key it was stored under.
        /// </summary>
        public Dictionary<string, BoreholeDownloadState> BoreholeDownloads { get; set; }

        /// <summary>
        /// Starts with an empty dictionary, so every message type is processed instead of being
        /// skipped by the null guard in Reduce.
        /// </summary>
        public static DownloadState InitialState()
        {
            return new DownloadState
            {
                BoreholeDownloads = new Dictionary<string, BoreholeDownloadState>()
            };
        }

        /// <summary>
        /// Applies one message and returns the state. Unknown message types, and messages naming a
        /// borehole with no entry, leave it unchanged. A message about one borehole never touches
        /// another's entry.
        /// </summary>
        public static DownloadState Reduce(DownloadState state, Message message)
        {
            // With no dictionary yet, only a start message can create one; every other message
            // returns early, which also keeps the later cases from dereferencing null.
            if (state.BoreholeDownloads == null && message.MessageType != DownloadBoreholeStarted.Type) return state;
            switch (message.MessageType)
            {
                case DownloadBoreholeStarted.Type:
                    {
                        var dataTypeChanged = message.To<DownloadBoreholeStarted>();

                        if (state.BoreholeDownloads == null) state.BoreholeDownloads = new Dictionary<string, BoreholeDownloadState>();
                        // A repeated start for a borehole already being tracked is ignored, so its
                        // counts and step are not reset mid-download.
                        if (state.BoreholeDownloads.ContainsKey(dataTypeChanged.BoreholeId)) return state;

                        var newBoreholeDownloadState = new BoreholeDownloadState
                        {
                            ProjectId = dataTypeChanged.ProjectId,
                            BoreholeId = dataTypeChanged.BoreholeId,
                            Step = BoreholeDownloadState.DownloadStep.DownloadingBoreholeData
                        };

                        state.BoreholeDownloads[dataTypeChanged.BoreholeId] = newBoreholeDownloadState;
                        return state;
                    }
                case FetchBoreholeBoxDataStarted.Type:
                    {
                        var boreholeBoxDataDownload = message.To<FetchBoreholeBoxDataStarted>();
                        // Messages for boreholes never started, or already completed or cancelled,
                        // are dropped here.
                        if (!state.BoreholeDownloads.ContainsKey(boreholeBoxDataDownload.BoreholeId)) return state;
                        var bdState = state.BoreholeDownloads[boreholeBoxDataDownload.BoreholeId];

                        bdState.Step = BoreholeDownloadState.DownloadStep.DownloadingBoxData;
                        // BoreholeDownloadState is a class, so bdState is the stored object itself
                        // and this write-back stores the same reference.
                        state.BoreholeDownloads[boreholeBoxDataDownload.BoreholeId] = bdState;

                        return state;
                    }
                case FetchBoreholeAnnotationInstancesStarted.Type:
                    {
                        var annotationDownloadStarted = message.To<FetchBoreholeAnnotationInstancesStarted>();
                        if (!state.BoreholeDownloads.ContainsKey(annotationDownloadStarted.BoreholeId)) return state;
                        var bdState = state.BoreholeDownloads[annotationDownloadStarted.BoreholeId];

                        bdState.Step = BoreholeDownloadState.DownloadStep.DownloadingAnnotations;
                        state.BoreholeDownloads[annotationDownloadStarted.BoreholeId] = bdState;

                        return state;
                    }
                case JobsToDownloadForBorehole.Type:
                    {
                        var toDownloadJobs = message.To<JobsToDownloadForBorehole>();
                        if (!state.BoreholeDownloads.ContainsKey(toDownloadJobs.BoreholeId)) return state;
                        var bdState = state.BoreholeDownloads[toDownloadJobs.BoreholeId];

                        // Materialises the ids once, so a lazy sequence from the message is not
                        // re-enumerated by the later Where and Count calls.
                        var jobIds = toDownloadJobs.JobIds.ToList();
                        bdState.OutstandingJobs = jobIds;
                        // Jobs finished before this list arrived still count toward the total:
                        // with 2 already completed and 3 ids listed, TotalDownloadCount becomes 5
                        // and Done needs CompletedJobCount to reach 5. A later list replaces the
                        // outstanding set and recomputes the total the same way.
                        bdState.TotalDownloadCount = jobIds.Count + bdState.CompletedJobCount;
                        bdState.Step = BoreholeDownloadState.DownloadStep.DownloadingFiles;

                        state.BoreholeDownloads[toDownloadJobs.BoreholeId] = bdState;
                        return state;
                    }
                case DownloadReportCompleted.Type:
                {
                    var jobCompleted = message.To<DownloadReportCompleted>();

                    if (!state.BoreholeDownloads.ContainsKey(jobCompleted.BoreholeId)) return state;
                    var bdState = state.BoreholeDownloads[jobCompleted.BoreholeId];

                    var previousPendingJobs = bdState.OutstandingJobs;
                    // Removes the completed job's id; comparing counts before and after tells
                    // whether it was outstanding at all.
                    bdState.OutstandingJobs = bdState.OutstandingJobs.Where(x => x != jobCompleted.Job.Id).ToList();
                    // only update if job was found (wasn't yet already updated)
                    if (previousPendingJobs.Count() != bdState.OutstandingJobs.Count())
                    {
                        // Example: outstanding {a, b}, total 5, completed 3. Completing a leaves
                        // {b} and makes completed 4; completing b makes it 5, which equals the
                        // total.
                        bdState.CompletedJobCount += 1;
                        // While mosaics are downloading the step is left as is;
                        // DoneDownloadingMosaicsForBorehole repeats this count check when the flag
                        // clears.
                        if (bdState.CompletedJobCount == bdState.TotalDownloadCount && !bdState.DownloadingMosaics)
                        {
                            bdState.Step = BoreholeDownloadState.DownloadStep.Done;
                        }
                        state.BoreholeDownloads[jobCompleted.BoreholeId] = bdState;
                    }

                    return state;
                }
                // Same counting as the report case above, driven by box download jobs; both kinds
                // draw from one outstanding set and one total.
                case BoxDownloadJobCompleted.Type:
                {
                    var jobCompleted = message.To<BoxDownloadJobCompleted>();

                    if (!state.BoreholeDownloads.ContainsKey(jobCompleted.BoreholeId)) return state;
                    var bdState = state.BoreholeDownloads[jobCompleted.BoreholeId];

                    var previousPendingJobs = bdState.OutstandingJobs;
                    bdState.OutstandingJobs = bdState.OutstandingJobs.Where(x => x != jobCompleted.Job.Id).ToList();
                    // only update if job was found (wasn't yet already updated)
                    if (previousPendingJobs.Count() !=  bdState.OutstandingJobs.Count())
                    {
                        bdState.CompletedJobCount += 1;
                        if (bdState.CompletedJobCount == bdState.TotalDownloadCount && !bdState.DownloadingMosaics)
                        {
                            bdState.Step = BoreholeDownloadState.DownloadStep.Done;
                        }
                        state.BoreholeDownloads[jobCompleted.BoreholeId] = bdState;
                    }
                    return state;
                }
                case DownloadBoreholeCompleted.Type:
                {
                    var downloadBoreholeCompleted = message.To<DownloadBoreholeCompleted>();
                    // Dropping the entry ends tracking; Dictionary.Remove on a missing id just
                    // returns false, so a completion for an untracked id leaves the state
                    // unchanged.
                    state.BoreholeDownloads.Remove(downloadBoreholeCompleted.BoreholeId);
                    return state;
                }
                case CancelBoreholeDownloadAction.Type:
                {
                    var cancelBoreholeDownloadAction = message.To<CancelBoreholeDownloadAction>();
                    // Discards all progress for the borehole the same way; job completions
                    // arriving afterwards are dropped by the key checks.
                    state.BoreholeDownloads.Remove(cancelBoreholeDownloadAction.BoreholeId);
                    return state;
                }
                case StartDownloadingMosaicsForBorehole.Type:
                {
                    var startMosaicDownload = message.To<StartDownloadingMosaicsForBorehole>();
                    if (!state.BoreholeDownloads.ContainsKey(startMosaicDownload.BoreholeId)) return state;
                    var bdState = state.BoreholeDownloads[startMosaicDownload.BoreholeId];
                    // Holds off Done in the job-completion cases until
                    // DoneDownloadingMosaicsForBorehole clears it.
                    bdState.DownloadingMosaics = true;
                    state.BoreholeDownloads[startMosaicDownload.BoreholeId] = bdState;
                    return state;
                }
                case DoneDownloadingMosaicsForBorehole.Type:
                {
                    var doneDownloadingMosaic = message.To<DoneDownloadingMosaicsForBorehole>();
                    if (!state.BoreholeDownloads.ContainsKey(doneDownloadingMosaic.BoreholeId)) return state;
                    var bdState = state.BoreholeDownloads[doneDownloadingMosaic.BoreholeId];
                    bdState.DownloadingMosaics = false;
                    state.BoreholeDownloads[doneDownloadingMosaic.BoreholeId] = bdState;
                    
                    // Because bdState is the stored object, setting Step after the write-back
                    // still updates the entry. If no job list has arrived, both counts are 0, so 0
                    // == 0 also marks Done.
                    if (bdState.CompletedJobCount == bdState.TotalDownloadCount)
                    {
                        bdState.Step = BoreholeDownloadState.DownloadStep.Done;
                    }

                    return state;
                }
                
                // Messages such as FetchBoreholeAnnotationInstancesSucceeded,
                // DownloadBoreholeFailed and FetchBoreholeBoxDataCompleted have no case here and
                // leave the state as is.
                default:
                    return state;
            }
        }
    }

    /// <summary>
    /// Progress of one borehole's download, held as a mutable class so reducer cases edit it
    /// through the dictionary reference.
    /// </summary>
    public class BoreholeDownloadState
    {
        /// <summary>
        /// Reduce sets these in the order their messages arrive and never checks them against this
        /// declaration order; only the completion and mosaic-done checks set Done.
        /// </summary>
        public enum DownloadStep
        {
            DownloadingBoreholeData,
            DownloadingAnnotations,
            DownloadingBoxData,
            DownloadingFiles,
            Done,
        }

        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }
        
        public DownloadStep Step { get; set; }

        /// <summary>
        /// Outstanding plus already-completed jobs at the moment the job list arrived.
        /// </summary>
        public int TotalDownloadCount { get; set; }
        public int CompletedJobCount { get; set; }
        
        /// <summary>
        /// Not serialized by Newtonsoft.Json, so a deserialized instance starts with no outstanding
        /// jobs and the mosaic flag false from these initializers.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<Guid> OutstandingJobs { get; set; } = Enumerable.Empty<Guid>();
        [JsonIgnore]
        public bool DownloadingMosaics { get; set; } = false;
    }
    #endregion
}
