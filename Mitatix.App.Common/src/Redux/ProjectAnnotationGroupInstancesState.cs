/*
 * Per-project network status for annotation group instances, which is excluded from JSON
 * serialization and so is never persisted.
 */
using Newtonsoft.Json;
using System;

namespace Mitatix.App.Common.Redux
{
    public class ProjectAnnotationGroupInstancesState : INetworkState
    {
        [JsonIgnore]
        public string ErrorMessage { get; set; }

        [JsonIgnore]
        public bool IsFetching { get; set; }

        [JsonIgnore]
        public DateTime? LastUpdated { get; set; }
    }
}
