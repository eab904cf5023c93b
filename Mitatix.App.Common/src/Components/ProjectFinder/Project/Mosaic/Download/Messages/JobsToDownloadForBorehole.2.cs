/*
 * Message listing the job ids to download for a borehole. JobIds keeps the sequence exactly as
 * passed in, so a lazy enumerable is evaluated again on each read.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class JobsToDownloadForBorehole : Message, IBoreholeSpecific
    {
        public const string Type = "JobsToDownloadForBorehole";

        public JobsToDownloadForBorehole(string boreholeId, IEnumerable<Guid> jobIds) : base(Type)
        {
            JobIds = jobIds;
            BoreholeId = boreholeId;
        }

        public string BoreholeId { get; }
        public IEnumerable<Guid> JobIds { get; }
    }
}
