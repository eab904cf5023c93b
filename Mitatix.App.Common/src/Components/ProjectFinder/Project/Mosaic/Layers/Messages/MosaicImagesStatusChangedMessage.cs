/*
 * An internal, immutable message carrying one boolean flag, with its Type constant passed to the
 * Message base.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages
{
    internal class MosaicImagesStatusChangedMessage : Message
    {
        public const string Type = "MosaicImagesStatusChangedMessage";

        public MosaicImagesStatusChangedMessage(bool enabled) : base(Type)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; }
    }
}
