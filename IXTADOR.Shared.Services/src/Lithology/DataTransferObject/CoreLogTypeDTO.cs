/*
 * A core log type tied to a client ID and identified by Key, listing its CoreLogItemDTO items.
 * DateModified is converted by UnixDateTimeConverter.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    public class CoreLogTypeDTO
    {
        public string _id { get; set; }
        public string Title { get; set; }
        public string Key { get; set; }
        public string ClientId { get; set; }
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime DateModified { get; set; }
        public IEnumerable<CoreLogItemDTO> Items { get; set; }
    }
}
