/*
 * Lists the job ids a borehole still has to download. DownloadState.Reduce replaces the
 * outstanding set with them, sets the total to their count plus jobs already completed, and moves
 * the step to DownloadingFiles.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class JobsToDownloadForBorehole : Message, IBoreholeSpecific
    {
        public const string Type = nameof(JobsToDownloadForBorehole);

        public JobsToDownloadForBorehole(string boreholeId, IEnumerable<Guid> jobIds) : base(Type)
        {
            BoreholeId = boreholeId;
            JobIds = jobIds;
        }

        public string BoreholeId { get; }
        public IEnumerable<Guid> JobIds { get; }
    }
}
