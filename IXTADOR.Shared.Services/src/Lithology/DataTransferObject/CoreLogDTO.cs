/*
 * A full core log for a borehole: name, description, type key, status, access control and its
 * entries, with DateModified converted by UnixDateTimeConverter. Published is computed and kept
 * out of JSON. It is true when AccessControl is null or when Everyone is exactly "View", so "view"
 * gives false.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    public class CoreLogDTO
    {
        public string _id { get; set; }
        public string BoreholeId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string TypeKey { get; set; }
        public string Comment { get; set; }
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime DateModified { get; set; }
        public string Status { get; set; }
        public AccessControlDTO AccessControl { get; set; }
        public IEnumerable<CoreLogEntryDTO> Entries { get; set; }

        /// <summary>
        /// Is <see cref="AccessControlDTO.Everyone"/> set to "View"?
        /// </summary>
        [JsonIgnore]
        public bool Published => this.AccessControl == null || this.AccessControl.Everyone == "View";
    }
}
