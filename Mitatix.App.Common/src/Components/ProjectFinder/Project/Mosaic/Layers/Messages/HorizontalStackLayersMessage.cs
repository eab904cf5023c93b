/*
 * A message with no data of its own, told apart only by the Type constant it passes to the Message
 * base.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages
{
    public class HorizontalStackLayersMessage : Message
    {
        public const string Type = "HorizontalStackLayersMessage";

        public HorizontalStackLayersMessage() : base(Type)
        {
            
        }
    }
}
