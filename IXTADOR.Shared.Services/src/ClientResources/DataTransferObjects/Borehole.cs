/*
 * Carries a borehole's identifier, name and alias, depth range, captured length, box count, import
 * date, unit flags, project link and legacy numeric keys. It also carries the transfer context
 * required by IMetaDataTransferContext.
 */
using System;
using System.ComponentModel.DataAnnotations;
using IXTADOR.Shared.Services.DataTransferObjects;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.ClientResources.DataTransferObjects
{
    public class Borehole : IMetaDataTransferContext
    {
        public string _id { get; set; }
        public string BoreholeName { get; set; }
        public string BoreholeAlias { get; set; }
        public double? BoreholeDepth { get; set; }
        public double? CapturedLength { get; set; }
        public bool HasProducts { get; set; }
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime? ImportDate { get; set; }
        /// <summary>
        /// InFeet and Infeet are separate properties. Newtonsoft falls back to case-insensitive
        /// matching only when no exact name exists, so each JSON spelling fills its own property.
        /// </summary>
        public bool InFeet { get; set; }
        public bool Infeet { get; set; }
        public int? BoxCount { get; set; }
        public double? FromDepth { get; set; }
        public double? ToDepth { get; set; }
        public BoreholeLegacyData LegacyData { get; set; }
        public string ProjectId { get; set; }
        public MetaDataTransferContext MetaDataTransferContext { get; set; }

        public class BoreholeLegacyData
        {
            /// <summary>
            /// The same applies to boreholeID and BoreholeID: the two casings are kept apart.
            /// </summary>
            public long? boreholeID { get; set; }
            public long? BoreholeID { get; set; }
            public int? ProjectID { get; set; }
        }
    }
}
