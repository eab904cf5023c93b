using System;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Classification.DataTransferObjects
{
    /// <summary>
    /// Classification Mapping
    /// </summary>
    public class ClassificationMapping : ISensorTitle
    {
        /// <summary>
        /// ID
        /// </summary>
        public string _id { get; set; }

        /// <summary>
        /// Mineral classification
        /// </summary>
        public MineralClassMapping[] MineralGroup { get; set; }

        /// <summary>
        /// BoxID
        /// </summary>
        public string BoxId { get; set; }

        /// <summary>
        /// BoreholeID
        /// </summary>
        public string BoreholeId { get; set; }

        /// <summary>
        /// Project ID
        /// </summary>
        public string ProjectId { get; set; }

        /// <summary>
        /// Client ID
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Sensor ID
        /// </summary>
        public Sensor SensorId { get; set; }

        /// <summary>
        /// Sensor Title
        /// </summary>
        public string SensorTitle { get { return SensorId.GetName(); } }

        /// <summary>
        /// Classification Edited
        /// </summary>
        public bool ClassificationEdited { get; set; }

        /// <summary>
        /// ClassificationGroup
        /// </summary>
        public ClassificationGroup ClassificationGroup { get; set; }

        /// <summary>
        /// Modified Date
        /// </summary>
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTimeOffset? ModifiedDate { get; set; }
    }
}
