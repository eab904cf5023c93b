/*
 * An immutable message carrying two ConfiguredLayer references, PlaceAbove and PlaceBelow, with
 * its Type constant passed to the Message base.
 */
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages
{
    public class ReorderLayerMessage : Message
    {
        public const string Type = "ReorderLayerMessage";

        public ReorderLayerMessage(ConfiguredLayer placeAbove, ConfiguredLayer placeBelow)
        : base(Type)
        {
            PlaceAbove = placeAbove;
            PlaceBelow = placeBelow;
        }

        public ConfiguredLayer PlaceAbove { get; }

        public ConfiguredLayer PlaceBelow { get; }
    }
}
