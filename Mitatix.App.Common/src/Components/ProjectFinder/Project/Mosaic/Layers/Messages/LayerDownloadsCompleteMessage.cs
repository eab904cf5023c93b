/*
 * An immutable message carrying a borehole id and a layer id, with its Type constant passed to the
 * Message base.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages
{
    public class LayerDownloadsCompleteMessage : Message
    {
        public const string Type = "LayerDownloadsCompleteMessage";

        public LayerDownloadsCompleteMessage(string boreholeId, string layerId)
            : base(Type)
        {
            BoreholeId = boreholeId;
            LayerId = layerId;
        }

        public string BoreholeId { get; }

        public string LayerId { get; }
    }
}
