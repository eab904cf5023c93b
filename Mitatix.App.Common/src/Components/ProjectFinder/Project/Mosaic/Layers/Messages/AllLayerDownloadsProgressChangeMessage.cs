/*
 * An immutable message carrying a borehole id and a map from string keys to integer counts, with
 * its Type constant passed to the Message base.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages
{
    public class AllLayerDownloadsProgressChangeMessage : Message
    {
        public const string Type = "AllLayerDownloadsProgressChangeMessage";

        public AllLayerDownloadsProgressChangeMessage(string boreholeId, Dictionary<string, int> layerDownloads)
            : base(Type)
        {
            BoreholeId = boreholeId;
            // The dictionary reference is stored as given, so changes the sender makes to it later
            // are visible through LayerDownloads.
            LayerDownloads = layerDownloads;
        }

        public string BoreholeId { get; }

        public Dictionary<string, int> LayerDownloads { get; }
    }
}
