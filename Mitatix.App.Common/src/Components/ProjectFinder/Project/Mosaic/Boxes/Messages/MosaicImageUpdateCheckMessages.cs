/*
 * Message types that track updates to a borehole's mosaic image: an update check starting,
 * completing or failing, the image having changed, or the image having been deleted. Each type is
 * immutable and is keyed by a borehole id and a unique id. Each passes its Type string, equal to
 * the class name, to the base Message constructor and is marked borehole-specific.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages
{
    public class MosaicImageUpdateCheckStarted : Message, IBoreholeSpecific
    {
        public const string Type = "MosaicImageUpdateCheckStarted";

        public MosaicImageUpdateCheckStarted(string boreholeId, string uniqueId)
            : base(Type)
        {
            BoreholeId = boreholeId;
            UniqueId = uniqueId;
        }

        public string BoreholeId { get; }

        public string UniqueId { get; }
    }

    /// <summary>
    /// Completed carries no dates; changes are reported through MosaicImageUpdatedMessage.
    /// </summary>
    public class MosaicImageUpdateCheckCompleted : Message, IBoreholeSpecific
    {
        public const string Type = "MosaicImageUpdateCheckCompleted";

        public MosaicImageUpdateCheckCompleted(string boreholeId, string uniqueId)
            : base(Type)
        {
            BoreholeId = boreholeId;
            UniqueId = uniqueId;
        }

        public string BoreholeId { get; }

        public string UniqueId { get; }
    }

    public class MosaicImageUpdateCheckFailed : Message, IBoreholeSpecific
    {
        public const string Type = "MosaicImageUpdateCheckFailed";

        /// <summary>
        /// The exception is stored as given, alongside the ids of the check it belongs to.
        /// </summary>
        public MosaicImageUpdateCheckFailed(string boreholeId, string uniqueId, Exception exception)
            : base(Type)
        {
            BoreholeId = boreholeId;
            UniqueId = uniqueId;
            Exception = exception;
        }

        public string BoreholeId { get; }

        public string UniqueId { get; }

        public Exception Exception { get; }
    }

    public class MosaicImageUpdatedMessage : Message, IBoreholeSpecific
    {
        public const string Type = "MosaicImageUpdatedMessage";

        /// <summary>
        /// Both dates are DateTime and sit next to each other, so swapped arguments compile;
        /// dateModified comes first, then updatedTime.
        /// </summary>
        public MosaicImageUpdatedMessage(string boreholeId, string uniqueId, DateTime dateModified, DateTime updatedTime)
            : base(Type)
        {
            BoreholeId = boreholeId;
            UniqueId = uniqueId;
            DateModified = dateModified;
            UpdatedTime = updatedTime;
        }

        public string BoreholeId { get; }

        public string UniqueId { get; }

        public DateTime DateModified { get; }

        /// <summary>
        /// The time the Message was processed
        /// </summary>
        public DateTime UpdatedTime { get; }
    }

    public class MosaicImageDeletedMessage : Message, IBoreholeSpecific
    {
        public const string Type = "MosaicImageDeletedMessage";

        public MosaicImageDeletedMessage(string boreholeId, string uniqueId)
            : base(Type)
        {
            BoreholeId = boreholeId;
            UniqueId = uniqueId;
        }

        public string BoreholeId { get; }

        public string UniqueId { get; }
    }
}
