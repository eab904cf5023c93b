using System;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Redux
{
    /// <summary>
    /// State class for an object fetched from the remote server.
    /// This tracks errors, status, the last time it was
    /// fetched and the last time it was changed
    /// </summary>
    public class DataState : INetworkState
    {
        /// <summary>
        /// Set when the last fetch failed.
        /// </summary>
        public string ErrorMessage { get; set; }

        public bool IsFetching { get; set; }

        public DateTime? LastUpdated { get; set; }
        
        /// <summary>
        /// Serialized through UnixDateTimeConverter, so the JSON holds a Unix time rather than a
        /// date string.
        /// </summary>
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime? ModifiedDate { get; set; }
    }
}
