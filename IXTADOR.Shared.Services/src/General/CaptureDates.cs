/*
 * Holds optional oldest and latest capture times, each serialized through a custom JSON converter,
 * and derives the span between them.
 */
using System;
using Newtonsoft.Json;
using IXTADOR.Shared.Services.General.Parsing;

namespace IXTADOR.Shared.Services.General
{
    public class CaptureDates : ICaptureDates
    {
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTimeOffset? Oldest { get; set; }
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTimeOffset? Latest { get; set; }

        /// <summary>
        /// Null when either end is missing, and negative if Latest is earlier than Oldest.
        /// </summary>
        public TimeSpan? Duration
        {
            get
            {
                if (!Oldest.HasValue || !Latest.HasValue)
                    return null;

                return Latest.Value - Oldest.Value;
            }
        }
    }
}
