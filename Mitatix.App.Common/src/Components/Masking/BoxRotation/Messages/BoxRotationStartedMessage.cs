/*
 * Message sent as a single box rotation begins; it holds the whole box state so the reducer can
 * record its name and start depth, with BoxId read from that box and Rotation the absolute target
 * angle.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.BoxRotation.Messages
{
    public class BoxRotationStartedMessage : Message
    {
        public const string Type = "BoxRotationStartedMessage";

        public string BoxId => this.Box._id;

        public BoxState Box { get; }

        public int Rotation { get; }

        public BoxRotationStartedMessage(BoxState box, int rotation)
            : base(Type)
        {
            this.Box = box;
            this.Rotation = rotation;
        }
    }
}
