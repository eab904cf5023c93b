/*
 * One interval of a core log, running from From to To and tagged with a rock type ID and a
 * comment. DateModified is converted by UnixDateTimeConverter.
 */
using System;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    public class CoreLogEntryDTO
    {
        public string _id { get; set; }
        public string Comment { get; set; }
        public string RockTypeId { get; set; }
        public double From { get; set; }
        public double To { get; set; }
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime DateModified { get; set; }
    }
}
