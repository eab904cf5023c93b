/*
 * One lithology interval of a borehole in a project, running from From to To, with a rock type ID,
 * a comment, and colour and pattern values. LegacyData keeps the fields of the legacy record, and
 * MetaDataTransferContext satisfies IMetaDataTransferContext.
 */
using IXTADOR.Shared.Services.DataTransferObjects;

namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    /// <summary>
    /// Lithology log for a borehole.
    /// </summary>
    public class LithologyLog : IMetaDataTransferContext
    {
        public string _id { get; set; }
        public double From { get; set; }
        public double To { get; set; }
        public string RockTypeId { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Rock type colour override
        /// </summary>
        public int PatternColour { get; set; }

        /// <summary>
        /// Rock type colour override
        /// </summary>
        public int BaseColour { get; set; }
        
        public string BoreholeId { get; set; }

        public string ProjectId { get; set; }

        public LithologyLogLegacyData LegacyData { get; set; }

        public string Pattern { get; set; }
        public string Title { get; set; }
        public MetaDataTransferContext MetaDataTransferContext { get; set; }

        /// <summary>
        /// Every field except LithLogID is either nullable or a string, so values absent from the
        /// legacy record stay null rather than zero.
        /// </summary>
        public class LithologyLogLegacyData
        {
            public long LithLogID { get; set; }
            public long? BoreholeID { get; set; }
            public double? LogFrom { get; set; }
            public double? LogTo { get; set; }
            public long? LithClassID { get; set; }
            public string Grainsize { get; set; }
            public string RockColour { get; set; }
            public string Alteration { get; set; }
            public string Comment { get; set; }
            public string General { get; set; }
        }
    }
}
