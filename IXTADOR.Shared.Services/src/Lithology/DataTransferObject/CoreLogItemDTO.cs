/*
 * Describes a rock type for core logs, and in CoreLogItemOverride holds per-project replacements
 * for its text and colours. Titles are matched case-insensitively through a per-instance cache,
 * and Convert copies any ICoreLogItem into this type.
 */
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    /// <summary>
    /// Rock Type DTO
    /// </summary>
    public class CoreLogItemDTO : ICoreLogItem, IPolymorphicJsonObject
    {
        /// <summary>
        /// Defaults to the class name. Convert keeps this default even when the source is a
        /// RockType.
        /// </summary>
        public string ObjectType { get; set; } = "CoreLogItemDTO";

        public string _id { get; set; }

        public string Title { get; set; }
        public string ShortCode { get; set; }
        public virtual int BaseColour { get; set; }
        public virtual int PatternColour { get; set; }
        public virtual string Pattern { get; set; }
        public virtual bool Visible { get; set; }

        /// <summary>
        /// Filled on the first call to either IsSame overload, and not refreshed if Title changes
        /// afterwards.
        /// </summary>
        private string _lowercasedTitle;
        /// <summary>
        /// Fills the cache on both objects, so it also writes to the argument. Two null titles
        /// compare equal, and a null argument throws NullReferenceException.
        /// </summary>
        public bool IsSame(CoreLogItemDTO item)
        {
            _lowercasedTitle = this._lowercasedTitle ?? this.Title?.ToLowerInvariant();
            item._lowercasedTitle = item._lowercasedTitle ?? item.Title?.ToLowerInvariant();
            return this._lowercasedTitle == item._lowercasedTitle;
        }

        /// <summary>
        /// Hopefully is already lowercased.
        /// </summary>
        /// <param name="lowercasedTitle"></param>
        /// <returns></returns>
        public bool IsSame(string lowercasedTitle)
        {
            // The argument is compared as given: with Title "Granite" the cache holds "granite",
            // so IsSame("Granite") returns false.
            _lowercasedTitle = this._lowercasedTitle ?? this.Title?.ToLowerInvariant();
            return _lowercasedTitle == lowercasedTitle;
        }

        [JsonIgnore]
        public string WpfImagePath
        {
            get
            {
                // Appends Pattern to a fixed component resource path under the lithology image
                // assets; with no pattern the result is null.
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
        /// Copies id, text, colour, pattern and visibility into a new instance with highlighting
        /// off. A null item throws NullReferenceException.
        /// </summary>
        public static CoreLogItemDTO Convert(ICoreLogItem item)
        {
            return new CoreLogItemDTO()
            {
                _id = item._id,
                ShortCode = item.ShortCode,
                Title = item.Title,
                BaseColour = item.BaseColour,
                IsHighlighting = false,
                Pattern = item.Pattern,
                PatternColour = item.PatternColour,
                Visible = item.Visible
            };
        }
    }

    /// <summary>
    /// Can be used to fully or partially override a rock type including text or colours in a project
    /// </summary>
    public class CoreLogItemOverride
    {
        public string Title { get; set; }
        public string ShortCode { get; set; }
        public int? BaseColour { get; set; }
        public int? PatternColour { get; set; }
        public string Pattern { get; set; }
    }
}
