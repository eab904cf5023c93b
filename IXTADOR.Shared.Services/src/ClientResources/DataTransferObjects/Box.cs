/*
 * Carries a box's identifier, names, start and end positions, capture date, unit flag, borehole
 * and project links and legacy numeric keys. It also carries the transfer context required by
 * IMetaDataTransferContext.
 */
using System;
using System.ComponentModel.DataAnnotations;
using IXTADOR.Shared.Services.DataTransferObjects;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.ClientResources.DataTransferObjects
{
    public class Box : IMetaDataTransferContext
    {
        public string _id { get; set; }

        public string BoxName { get; set; }
        public string BoxNameAlias { get; set; }

        public double? BoxEnd { get; set; }

        public double? BoxStart { get; set; }

        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime? CaptureDate { get; set; }  

        /// <summary>
        /// Nullable, so a missing unit flag stays distinct from false.
        /// </summary>
        public bool? InFeet { get; set; }

        public BoxLegacyData LegacyData { get; set; }

        public string BoreholeId { get; set; }
        public string ProjectId { get; set; }
        public string CorrectBoxName { get; set; }
        public MetaDataTransferContext MetaDataTransferContext { get; set; }
        public class BoxLegacyData
        {
            /// <summary>
            /// boxesID and BoxID are separate properties, each filled from its own JSON name.
            /// </summary>
            public int? boxesID { get; set; }
            public int? BoxID { get; set; }
            public int? BoreholeID { get; set; }
        }
    }
}
