/*
 * Reads display text for enum values from a DisplayAttribute on the matching enum field, and
 * parses strings into enum values, either throwing or falling back to a default when parsing
 * fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

public static class EnumExtensions
{
    public static string GetDescription(this Enum value)
    {
        if (value == null) return String.Empty;

        // The field is looked up by the value's ToString text, so a flag combination such as "A,
        // B" or an undefined number matches no field, leaves field null and uses the fallback
        // below.
        var field = value
            .GetType()
            .GetTypeInfo()
            .GetDeclaredField(value.ToString());

        var attribute = field
            ?.GetCustomAttributes(typeof(DisplayAttribute), false)
            .SingleOrDefault();

        if (attribute is DisplayAttribute difAtt)
        {
            // An attribute without a Description yields null, not the field name.
            return difAtt.Description;
        }

        return value.ToString();
    }

    public static string GetName(this Enum value)
    {
        if (value == null) return String.Empty;

        var field = value
            .GetType()
            .GetTypeInfo()
            .GetDeclaredField(value.ToString());

        var attribute = field
            ?.GetCustomAttributes(typeof(DisplayAttribute), false)
            .SingleOrDefault();

        if (attribute is DisplayAttribute difAtt)
        {
            return difAtt.Name;
        }

        // Enum.GetName returns null for a value with no named constant.
        return Enum.GetName(value.GetType(), value);
    }

    public static IEnumerable<T> GetValues<T>()
        where T : struct, Enum
    {
        return Enum.GetValues(typeof(T)).Cast<T>();
    }

    public static T ToEnum<T>(this string value)
        where T : struct, Enum
    {
        // Parsing ignores case and also accepts numeric strings, including numbers that match no
        // defined member.
        if (Enum.TryParse(value, true, out T val))
        {
            return val;
        }

        throw new ArgumentException("Unable to convert '" + value + "' to enum type " + typeof(T).Name);
    }

    public static T ToEnum<T>(this string value, T defaultValue)
        where T : struct, Enum
    {
        if (!Enum.TryParse(value, true, out T val))
        {
            return defaultValue;
        }

        return val;
    }
}
