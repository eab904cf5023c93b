/*
 * Message reporting that one box failed to rotate, carrying the box id and the exception, whether
 * returned by the metadata service or thrown; the reducer turns it into that box's error text.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.BoxRotation.Messages
{
    public class BoxRotationFailed : Message, IBoxSpecific
    {
        public const string Type = "BoxRotationFailed";

        public string BoxId { get; }

        public Exception Exception { get; }

        public BoxRotationFailed(string boxId, Exception exception) : base(Type)
        {
            this.BoxId = boxId;
            this.Exception = exception;
        }
    }
}
