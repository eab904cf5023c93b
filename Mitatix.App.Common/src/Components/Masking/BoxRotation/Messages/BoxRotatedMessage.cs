/*
 * Message reporting that one box's new orientation was saved; it carries the box id and the
 * absolute rotation, and the reducer uses it to clear that box's busy flag and count a success.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.BoxRotation.Messages
{
    public class BoxRotatedMessage : Message, IBoxSpecific
    {
        public const string Type = "BoxRotatedMessage";

        public string BoxId { get; }

        public int Rotation { get; }

        public BoxRotatedMessage(string boxId, int rotation) : base(Type)
        {
            this.BoxId = boxId;
            this.Rotation = rotation;
        }
    }
}
