/*
 * Converts the Sensor enum to and from JSON. Writing hands the value straight to the writer.
 * Reading accepts a member name, a number or a display name through EnumDisplayHelper, and throws
 * on empty or unrecognised text.
 */
using System;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.General.Parsing
{
    public class SensorJsonConverter : JsonConverter<Sensor>
    {
        public override void WriteJson(JsonWriter writer, Sensor value, JsonSerializer serializer)
        {
            // Write the enum value without type information
            writer.WriteValue(value);
        }

        public override Sensor ReadJson(JsonReader reader, Type objectType, Sensor existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var enumString = reader.Value?.ToString();
            // JSON null and empty strings both end here, so they are rejected rather than mapped
            // to a default member.
            if (string.IsNullOrEmpty(enumString)) {
                throw new JsonSerializationException("Invalid value for Sensor enum.");
            }

            // This starting value is always overwritten through the out parameter, whether parsing
            // succeeds or not.
            var parsed = Sensor.NotAvailable;
            if (EnumDisplayHelper.TryParseEnum(enumString, out parsed)) //Handles nulls
            {
                return parsed;
            }

            throw new JsonSerializationException($"Unable to parse '{enumString}' to a Sensor enum.");
        }
    }
}
