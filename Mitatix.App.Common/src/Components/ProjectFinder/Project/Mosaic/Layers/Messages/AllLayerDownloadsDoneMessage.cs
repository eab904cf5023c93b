/*
 * An immutable message that carries a borehole id and passes its Type constant to the Message
 * base.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages
{
    public class AllLayerDownloadsDoneMessage : Message
    {
        public const string Type = "AllLayerDownloadsDoneMessage";

        public AllLayerDownloadsDoneMessage(string boreholeId)
            : base(Type)
        {
            BoreholeId = boreholeId;
        }

        public string BoreholeId { get; }
    }
}
