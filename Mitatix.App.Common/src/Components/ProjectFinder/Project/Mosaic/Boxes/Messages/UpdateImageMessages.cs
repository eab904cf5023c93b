/*
 * Box-level counterparts of the mosaic image messages: the update-check lifecycle, an update and a
 * deletion for one image of a box. Each is keyed by box id, unique id and ImageQuality, is
 * immutable, and passes its Type string, equal to the class name, to the base Message constructor.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages
{
    public class ImageUpdateCheckStarted : Message, IBoxSpecific
    {
        public const string Type = "ImageUpdateCheckStarted";

        public ImageUpdateCheckStarted(string boxId, string uniqueId, ImageQuality quality)
            : base(Type)
        {
            BoxId = boxId;
            UniqueId = uniqueId;
            Quality = quality;
        }

        public string BoxId { get; }

        public string UniqueId { get; }

        public ImageQuality Quality { get; }
    }

    public class ImageUpdatedMessage : Message, IBoxSpecific
    {
        public const string Type = "ImageUpdatedMessage";

        /// <summary>
        /// Unlike MosaicImageUpdatedMessage, this carries only the image's modification date and no
        /// processing time.
        /// </summary>
        public ImageUpdatedMessage(string boxId, string uniqueId, DateTime dateModified, ImageQuality quality)
            : base(Type)
        {
            BoxId = boxId;
            UniqueId = uniqueId;
            DateModified = dateModified;
            Quality = quality;
        }

        public string BoxId { get; }

        public string UniqueId { get; }

        public DateTime DateModified { get; }

        public ImageQuality Quality { get; }
    }

    public class ImageDeletedMessage : Message, IBoxSpecific
    {
        public const string Type = "ImageDeletedMessage";

        public ImageDeletedMessage(string boxId, string uniqueId, ImageQuality quality)
            : base(Type)
        {
            BoxId = boxId;
            UniqueId = uniqueId;
            Quality = quality;
        }

        public string BoxId { get; }

        public string UniqueId { get; }

        public ImageQuality Quality { get; }
    }

    public class ImageUpdateCheckCompleted : Message, IBoxSpecific
    {
        public const string Type = "ImageUpdateCheckCompleted";

        public ImageUpdateCheckCompleted(string boxId, string uniqueId, ImageQuality quality)
            : base(Type)
        {
            BoxId = boxId;
            UniqueId = uniqueId;
            Quality = quality;
        }

        public string BoxId { get; }

        public string UniqueId { get; }

        public ImageQuality Quality { get; }
    }

    public class ImageUpdateCheckFailed : Message, IBoxSpecific
    {
        public const string Type = "ImageUpdateCheckFailed";

        /// <summary>
        /// The argument order is box id, unique id, quality, then the exception.
        /// </summary>
        public ImageUpdateCheckFailed(string boxId, string uniqueId, ImageQuality quality, Exception exception)
            : base(Type)
        {
            BoxId = boxId;
            UniqueId = uniqueId;
            Quality = quality;
            Exception = exception;
        }

        public string BoxId { get; }

        public string UniqueId { get; }

        public ImageQuality Quality { get; }

        public Exception Exception { get; }
    }
}
