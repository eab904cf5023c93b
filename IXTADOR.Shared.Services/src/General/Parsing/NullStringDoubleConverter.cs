using System;
using System.Globalization;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.General.Parsing;

/// <summary>
/// Reads doubles that arrive as JSON strings and writes doubles as strings. Text that cannot be
/// parsed becomes null.
/// </summary>
public class NullStringDoubleConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        if (value == null)
        {
            // Null is written as the quoted text "null", not as a JSON null. It reads back as null
            // because it does not parse as a number.
            writer.WriteValue("null");
            return;
        }
        
        writer.WriteValue(value.ToString());
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.ValueType == typeof(string))
        {
            // Three tries are made: the default parse, then any number style with the current
            // culture, then with the invariant culture. The first success wins.
            if (double.TryParse((string)reader.Value, out var d)
                || double.TryParse((string)reader.Value, NumberStyles.Any, CultureInfo.CurrentCulture, out d)
                || double.TryParse((string)reader.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out d))
            {
                return d;
            }

            return null;
        }

        // Tokens that are not strings, including plain JSON numbers, give null.
        return null;
    }

    public override bool CanConvert(Type objectType) => objectType == typeof(double) || objectType == typeof(double?);
}
