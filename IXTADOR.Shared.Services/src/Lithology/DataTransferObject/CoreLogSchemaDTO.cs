/*
 * A project's lithology core log schema, as fetched and saved by RockTypeReadModel: title, type
 * key, lock and whitelist flags, and per-rock-type overrides. DateModified is converted by
 * UnixDateTimeConverter.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    public class CoreLogSchemaDTO
    {
        public string _id { get; set; }
        public string Title { get; set; }
        public string TypeKey { get; set; }
        public string Description { get; set; }
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime DateModified { get; set; }
        public bool IsWhitelist { get; set; }
        public bool Locked { get; set; }
        /// <summary>
        /// Dictionary of "CoreLogItemOverride" and the key is the rocktype ID
        /// </summary>
        public IDictionary<string, CoreLogItemOverride> Items { get; set; }
    }
}
