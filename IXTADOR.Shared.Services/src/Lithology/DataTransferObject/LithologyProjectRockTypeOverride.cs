/*
 * Replaces the base colour, pattern and pattern colour of one rock type within one project,
 * identified by ProjectId and RockTypeId. LegacyData carries the matching legacy fields, where
 * colours are strings and IDs are nullable longs.
 */
using IXTADOR.Shared.Services.DataTransferObjects;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    /// <summary>
    /// Override colours in a specific project.
    /// </summary>
    public class LithologyProjectRockTypeOverride : IMetaDataTransferContext
    {
        public string _id { get; set; }
        public string ProjectId { get; set; }
        public string RockTypeId { get; set; }
        public int BaseColour { get; set; }
        public string Pattern { get; set; }
        public int PatternColour { get; set; }
        public LithologyProjectRockTypeOverrideLegacyData LegacyData { get; set; }

        public MetaDataTransferContext MetaDataTransferContext { get; set; }

        /// <summary>
        /// Unlike the outer class, the pattern here is a numeric ID rather than a string.
        /// </summary>
        public class LithologyProjectRockTypeOverrideLegacyData
        {
            public long? LithClassID { get; set; }
            public long? ProjectID { get; set; }
            public string BaseColour { get; set; }
            public long? PatternID { get; set; }
            public string PatternColour { get; set; }
        }
    }
}
