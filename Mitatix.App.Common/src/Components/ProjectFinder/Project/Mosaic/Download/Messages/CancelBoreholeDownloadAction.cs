/*
 * Message that makes DownloadState.Reduce discard the tracked download entry for one borehole id.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class CancelBoreholeDownloadAction : Message
    {
        public const string Type = nameof(CancelBoreholeDownloadAction);

        public CancelBoreholeDownloadAction(string boreholeId) : base(Type)
        {
            BoreholeId = boreholeId;
        }

        public string BoreholeId { get; }
    }
}
