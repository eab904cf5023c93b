/*
 * Turns strings into enum values. Enum.TryParse is tried first, ignoring case. If that fails, the
 * text is matched against a member's DisplayAttribute Name or Description. Reflection results are
 * built once per enum type and kept in a concurrent dictionary, so later parses of the same type
 * skip reflection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using IXTADOR.Shared.Services.General.Extensions;

namespace IXTADOR.Shared.Services.General.Parsing
{
    public static class EnumDisplayHelper
    {
        /// <summary>
        /// Keyed by enum type. Each value maps a field name to that field and its DisplayAttribute,
        /// or null when the field has none.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Dictionary<string, EnumFieldInfo>> EnumCache = new ConcurrentDictionary<Type, Dictionary<string, EnumFieldInfo>>();
        
         private struct EnumFieldInfo
        {
            public FieldInfo Field { get; }
            public DisplayAttribute Display { get; }

            public EnumFieldInfo(FieldInfo field, DisplayAttribute display)
            {
                Field = field;
                Display = display;
            }
        }
         
        public static bool TryParseEnum<TEnum>(string value, out TEnum result) where TEnum : struct
        {
            // Null or empty input returns false with a default result before any parsing is tried.
            if (string.IsNullOrEmpty(value))
            {
                result = default;
                return false;
            }

            // Try direct parsing first
            if (Enum.TryParse(value, true, out result))
            {
                // Enum.TryParse also accepts numeric text such as "3", even when no member has
                // that value.
                return true;
            }

            // Try display name parsing with cached enum data
            var enumInfo = GetEnumInfo<TEnum>();
            // Comparisons ignore case. If two members share a display name or description, the
            // first one met in dictionary order is returned.
            foreach (var kvp in enumInfo)
            {
                var displayAttr = kvp.Value.Display;
                if (displayAttr == null) continue;

                if (string.Equals(displayAttr.Name, value, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(displayAttr.Description, value, StringComparison.OrdinalIgnoreCase))
                {
                    // The key is the field name, so Enum.Parse by name maps the matched field back
                    // to its value.
                    result = (TEnum)Enum.Parse(typeof(TEnum), kvp.Key);
                    return true;
                }
            }

            result = default;
            return false;
        }

        private static Dictionary<string, EnumFieldInfo> GetEnumInfo<TEnum>() where TEnum : struct
        {
            // Under contention GetOrAdd may run this factory more than once, but only one
            // dictionary is stored for the type.
            return EnumCache.GetOrAdd(typeof(TEnum), type =>
            {
                var enumInfo = new Dictionary<string, EnumFieldInfo>();
                foreach (var field in type.GetFields(Extensions.BindingFlags.Static | Extensions.BindingFlags.Public))
                {
                    var displayAttr = field.GetCustomAttributes(typeof(DisplayAttribute), false)
                        .FirstOrDefault() as DisplayAttribute;
                    
                    // Every returned field gets an entry, even with a null Display, and
                    // TryParseEnum skips those.
                    enumInfo[field.Name] = new EnumFieldInfo(field, displayAttr);
                }
                return enumInfo;
            });
        }
    }
}
