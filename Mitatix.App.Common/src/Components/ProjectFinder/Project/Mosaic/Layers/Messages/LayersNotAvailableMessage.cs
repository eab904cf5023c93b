/*
 * A message with no payload, told apart only by the Type constant it passes to the Message base.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages
{
    public class LayersNotAvailableMessage : Message
    {
        public const string Type = "LayersNotAvailableMessage";

        public LayersNotAvailableMessage() : base(Type)
        {
            
        }
    }
}
