/*
 * A message with no payload, told apart only by the Type constant it passes to the Message base.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages
{
    public class OverlayLayersMessage : Message
    {
        public const string Type = "OverlayLayersMessage";

        public OverlayLayersMessage() : base(Type)
        {
            
        }
    }
}
