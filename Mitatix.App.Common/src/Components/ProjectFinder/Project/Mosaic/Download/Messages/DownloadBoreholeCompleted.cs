/*
 * Message that ends tracking of one borehole: DownloadState.Reduce removes its entry, so later
 * messages for that id are ignored until a new start.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class DownloadBoreholeCompleted : Message, IBoreholeSpecific
    {
        public const string Type = nameof(DownloadBoreholeCompleted);

        public DownloadBoreholeCompleted(string boreholeId) : base(Type)
        {
            BoreholeId = boreholeId;
        }

        public string BoreholeId { get; }
    }
}
