/*
 * Network fetch state for a store slice. Only LastUpdated is serialized, as Unix time; the error
 * message and the fetching flag are left out of JSON.
 */
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;
using System;

namespace Mitatix.App.Common.Redux
{
    public interface INetworkState
    {
        [JsonIgnore]
        string ErrorMessage { get; set; }
        [JsonIgnore]
        bool IsFetching { get; set; }
        [JsonConverter(typeof(UnixDateTimeConverter))]
        DateTime? LastUpdated { get; set; }
    }
}
