/*
 * An immutable message carrying a single unique id, with its Type constant passed to the Message
 * base.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages
{
    public class HideLayerMessage : Message
    {
        public const string Type = "HideLayerMessage";

        public HideLayerMessage(string uniqueId)
            :base(Type)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; }
    }
}
