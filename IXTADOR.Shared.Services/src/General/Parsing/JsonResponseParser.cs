/*
 * Converts between JSON text and objects with Newtonsoft.Json. The generic calls pass strings
 * through unchanged and share the converters from JsonResponseDeserializeSettings.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace IXTADOR.Shared.Services.General.Parsing;

public class JsonResponseParser : IResponseParser
{
    /// <summary>
    /// This overload uses Newtonsoft's default settings, not JsonResponseDeserializeSettings.
    /// </summary>
    public object ParseData(string data, Type type) => JsonConvert.DeserializeObject(data, type);

    public T ParseData<T>(string data)
    {
        if (typeof(T) == typeof(string))
        {
            // A string target gets the raw text without any JSON parsing, so quoted input keeps
            // its quotes.
            return (T)(object)data;
        }

        return JsonConvert.DeserializeObject<T>(data, JsonSerializerSettingOptions.JsonResponseDeserializeSettings);
    }

    public string SerializeData<T>(T data, bool ignoreNull = false, bool camelCase = false)
    {
        if (typeof(T) == typeof(string))
        {
            return data.ToString();
        }

        // Only the converters are copied from the shared settings, so other options there do not
        // affect serialization.
        var serializerSettings = new JsonSerializerSettings
        {
            Converters = JsonSerializerSettingOptions.JsonResponseDeserializeSettings.Converters
        };

        if (ignoreNull)
        {
            // When this is set, properties whose value is null are left out of the output instead
            // of being written as null.
            serializerSettings.NullValueHandling = NullValueHandling.Ignore;
        }

        if (camelCase)
        {
            serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        }

        return JsonConvert.SerializeObject(data, serializerSettings);
    }
}
