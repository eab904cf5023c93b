using System;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.General.Parsing;

/// <summary>
/// Writes doubles rounded to a fixed number of decimal places. It can only write; reading is not
/// supported.
/// </summary>
public class RoundingJsonConverter : JsonConverter
{
    private readonly int _precision;
    
    /// <summary>
    /// The default keeps two decimals, so 3.14159 is written as 3.14.
    /// </summary>
    public RoundingJsonConverter() : this(2) { }
    
    public RoundingJsonConverter(int precision)
    {
        _precision = precision;
    }
    
    /// <summary>
    /// With CanRead false, Newtonsoft reads doubles itself and never calls ReadJson.
    /// </summary>
    public override bool CanRead => false;
    public override bool CanConvert(Type objectType) => objectType == typeof(double);

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
        throw new NotSupportedException();

    /// <summary>
    /// Math.Round throws if the precision is outside 0 to 15.
    /// </summary>
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
        writer.WriteValue(Math.Round((double)value, _precision));
}
