/*
 * Payload for one user activity record. Date goes through UnixDateTimeConverter instead of a JSON
 * date string, and ActivityData holds free-form values.
 */
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.AuditTrail
{
    public class ActivityLog
    {
        public string ActivityType { get; set; }

        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime Date { get; set; }

        public Dictionary<string, object> ActivityData { get; set; }
    }
}
