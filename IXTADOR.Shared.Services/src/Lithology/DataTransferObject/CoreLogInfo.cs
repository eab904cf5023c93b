/*
 * Summary record of a core log: its borehole, type key, name and Shared flag, with DateModified
 * converted by UnixDateTimeConverter. It has no entries, unlike CoreLogDTO.
 */
using System;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    public class CoreLogInfo
    {
        public string _id { get; set; }
        public string BoreholeId { get; set; }
        public string TypeKey { get; set; }
        public string Name { get; set; }
        public bool Shared { get; set; }
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime DateModified { get; set; }
    }
}
