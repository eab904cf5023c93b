/*
 * An immutable message carrying a borehole id, a layer id and an integer count, with its Type
 * constant passed to the Message base.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages
{
    public class LayerDownloadsProgressChangeMessage : Message
    {
        public const string Type = "LayerDownloadsProgressChangeMessage";

        public LayerDownloadsProgressChangeMessage(string boreholeId, string layerId, int count)
            : base(Type)
        {
            BoreholeId = boreholeId;
            LayerId = layerId;
            Count = count;
        }

        public string BoreholeId { get; }

        public int Count { get; }

        public string LayerId { get; }
    }
}
