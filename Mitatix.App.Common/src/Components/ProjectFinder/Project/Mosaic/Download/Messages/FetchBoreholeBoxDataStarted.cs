/*
 * Sent by DownloadBoreholeBoxDataAction before its box fetches run; DownloadState.Reduce moves a
 * tracked borehole's step to DownloadingBoxData. It carries only the borehole id.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class FetchBoreholeBoxDataStarted : Message, IBoreholeSpecific
    {
        public const string Type = nameof(FetchBoreholeBoxDataStarted);

        public FetchBoreholeBoxDataStarted(string boreholeId) : base(Type)
        {
            BoreholeId = boreholeId;
        }

        public string BoreholeId { get; }
    }
}
