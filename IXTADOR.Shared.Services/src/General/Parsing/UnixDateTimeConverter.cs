/*
 * Converts DateTime and DateTimeOffset values to and from numbers in JSON, using the
 * UnixSecondsFromDate and DateFromUnixValue extensions. The results of reading always have a zero
 * offset, and a value of 0 becomes null for nullable targets. The public static helpers give the
 * same conversions for use outside serialization.
 */
using System;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using IXTADOR.Shared.Services.General.Extensions;

namespace IXTADOR.Shared.Services.General.Parsing;

public class UnixDateTimeConverter : DateTimeConverterBase
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // Handle both nullable and nonnullable types
        if (value == null)
        {
            writer.WriteNull();
            return;
        }
        
        // A boxed DateTime unboxes here. Any other type gives null and falls through to the
        // DateTimeOffset check.
        var nullableDateValue = (value as DateTime?);
        if (nullableDateValue.HasValue)
        {
            // The number is written raw, without quotes, using the invariant culture so the
            // decimal separator is always a dot.
            writer.WriteRawValue(nullableDateValue.Value.UnixSecondsFromDate().ToString(CultureInfo.InvariantCulture));
            return;
        }
        
        var nullableDateOffsetValue = (value as DateTimeOffset?);
        if (nullableDateOffsetValue.HasValue)
        {
            // The offset is dropped by converting to UTC before the number is written.
            writer.WriteRawValue(nullableDateOffsetValue.Value.UtcDateTime.UnixSecondsFromDate().ToString(CultureInfo.InvariantCulture));
            return;
        }

        // We've got some type of object we didn't expect.  Just throw an exception to abort everything.
        throw new JsonSerializationException($"Expected DateTime or DateTimeOffset, got {value.GetType().Name}");
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // A null token is allowed only for Nullable targets. Any other target throws.
        if (reader.Value == null || reader.TokenType == JsonToken.Null)
        {
            // No value read; return null if the object supports it.
            if (IsNullableType(objectType))
            {
                return null;
            }

            throw new JsonSerializationException($"Cannot convert null value to {objectType}");
        }

        double rawDoubleValue;
        // The reader may already have turned the token into a DateTime. In that case it is turned
        // back into a number through TicksSinceEpoch.
        var nullableDateValue = (reader.Value as DateTime?);
        if (nullableDateValue.HasValue)
        {
            rawDoubleValue = new TimeSpan(nullableDateValue.Value.TicksSinceEpoch()).TotalSeconds;
        }
        else
        {
            var nullableDateOffsetValue = (reader.Value as DateTimeOffset?);
            if (nullableDateOffsetValue.HasValue)
            {
                rawDoubleValue = new TimeSpan(nullableDateOffsetValue.Value.UtcDateTime.TicksSinceEpoch()).TotalSeconds;
            }
            else
            {
                rawDoubleValue = Convert.ToDouble(reader.Value);
            }
        }
        
        // A zero value means no date for nullable targets. Non-nullable targets still convert 0.
        if (rawDoubleValue == 0d && IsNullableType(objectType))
        {
            return null;
        }

        if (objectType == typeof(DateTimeOffset) || objectType == typeof(DateTimeOffset?))
        {
            // The date is wrapped with a zero offset.
            return new DateTimeOffset(rawDoubleValue.DateFromUnixValue(), TimeSpan.Zero);
        }

        if (objectType == typeof(DateTime) || objectType == typeof(DateTime?))
        {
            return rawDoubleValue.DateFromUnixValue();
        }

        // Only DateTime and DateTimeOffset targets and their nullable forms are supported.
        throw new JsonSerializationException($"Unexpected objectType {objectType}");
    }
    
    /// <summary>
    /// Is the given type a Nullable of some other type?
    /// </summary>
    /// <param name="t">The Type to check.</param>
    /// <returns>True if this is a nullable type.</returns>
    private static bool IsNullableType(Type t)
    {
        // This is true only for Nullable<T>, so reference types count as not nullable.
        return t.GetTypeInfo().IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
    }
    
    public static DateTime DateFromValue(double secondsSinceEpoch)
    {
        return secondsSinceEpoch.DateFromUnixValue();
    }
    
    public static DateTimeOffset DateTimeOffsetFromValue(double secondsSinceEpoch)
    {
        return new DateTimeOffset(secondsSinceEpoch.DateFromUnixValue(), TimeSpan.Zero);
    }
    
    public static double ValueFromDate(DateTime dateTime) => dateTime.UnixSecondsFromDate();

    public static double ValueFromDateTimeOffset(DateTimeOffset dateTimeOffset) => dateTimeOffset.UtcDateTime.UnixSecondsFromDate();

    public static DateTime? DateFromString(string date) => date.DateFromString();
    public static DateTimeOffset? DateTimeOffsetFromString(string date)
    {
        var dt = date.DateFromString();
        
        // A string that gives no date yields null. Otherwise the date is wrapped with a zero
        // offset.
        return dt.HasValue ? new DateTimeOffset(dt.Value, TimeSpan.Zero) : default(DateTimeOffset?);
    }

    public static DateTimeOffset? FromUnixTimeMilliseconds(long? milliseconds)
    {
        // The long overload of DateFromUnixValue is used, and null input returns null.
        return milliseconds == null ? null : new DateTimeOffset(((long)milliseconds).DateFromUnixValue(), TimeSpan.Zero);
    }
}
