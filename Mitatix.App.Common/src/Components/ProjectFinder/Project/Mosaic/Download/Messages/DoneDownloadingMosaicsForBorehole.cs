/*
 * Message clearing a borehole's mosaic-download flag in DownloadState.Reduce, which then marks the
 * borehole Done if every listed job has already completed.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class DoneDownloadingMosaicsForBorehole : Message, IBoreholeSpecific
    {
        public const string Type = nameof(DoneDownloadingMosaicsForBorehole);

        public DoneDownloadingMosaicsForBorehole(string boreholeId) : base(Type)
        {
            BoreholeId = boreholeId;
        }

        public string BoreholeId { get; }
    }
}
