/*
 * Message setting a borehole's mosaic flag in DownloadState.Reduce; while it is set, job
 * completions alone cannot mark the borehole Done.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class StartDownloadingMosaicsForBorehole : Message, IBoreholeSpecific
    {
        public const string Type = nameof(StartDownloadingMosaicsForBorehole);

        public StartDownloadingMosaicsForBorehole(string boreholeId) : base(Type)
        {
            BoreholeId = boreholeId;
        }

        public string BoreholeId { get; }
    }
}
