/*
 * A rock type record with identity, short code, colours, pattern, visibility and schema, carrying
 * legacy fields and transfer metadata. Like CoreLogItemDTO, it matches titles case-insensitively
 * through a per-instance cache, and it keeps WpfImagePath and IsHighlighting out of JSON.
 */
using IXTADOR.Shared.Services.DataTransferObjects;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    public class RockType : IMetaDataTransferContext, ICoreLogItem, IPolymorphicJsonObject
    {
        public string ObjectType { get; set; } = "RockType";
        public string _id { get; set; }
        public string Title { get; set; }
        public string ShortCode { get; set; }
        public virtual int BaseColour { get; set; }
        public virtual int PatternColour { get; set; }
        public virtual string Pattern { get; set; }
        public virtual bool Visible { get; set; }
        public virtual string Schema { get; set; }
        public RockTypeLegacyData LegacyData { get; set; }
        public MetaDataTransferContext MetaDataTransferContext { get; set; }

        /// <summary>
        /// Filled on the first IsSame call and not refreshed if Title changes later.
        /// </summary>
        private string _lowercasedTitle;
        /// <summary>
        /// Writes the cache on both this and rockType. Two null titles are equal, and a null
        /// argument throws NullReferenceException.
        /// </summary>
        public bool IsSame(RockType rockType)
        {
            _lowercasedTitle = this._lowercasedTitle ?? this.Title?.ToLowerInvariant();
            rockType._lowercasedTitle = rockType._lowercasedTitle ?? rockType.Title?.ToLowerInvariant();
            return this._lowercasedTitle == rockType._lowercasedTitle;
        }

        /// <summary>
        /// Hopefully is already lowercased.
        /// </summary>
        /// <param name="lowercasedTitle"></param>
        /// <returns></returns>
        public bool IsSame(string lowercasedTitle)
        {
            // The argument is not lowercased here, so only a lowercase title can match a non-empty
            // Title.
            _lowercasedTitle = this._lowercasedTitle ?? this.Title?.ToLowerInvariant();
            return _lowercasedTitle == lowercasedTitle;
        }

        [JsonIgnore]
        public string WpfImagePath
        {
            get
            {
                // With no pattern there is no image path, so null is returned.
                if (Pattern != null)
                {
                    return "/Mitatix;component/Assets/LithoImages/" + Pattern;
                }
                return null;
            }
        }

        [JsonIgnore]
        public bool IsHighlighting { get; set; }

        /// <summary>
        /// Here colours are strings and the pattern is a nullable ID, unlike in the outer class.
        /// </summary>
        public class RockTypeLegacyData
        {
            public long LithClassID { get; set; }
            public string Title { get; set; }
            public string ShortCode { get; set; }
            public string BaseColour { get; set; }
            public long? PatternID { get; set; }
            public string PatternColour { get; set; }
        }
    }
}
