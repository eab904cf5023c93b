/*
 * Holds one core log type, meaning its list of rock type items with title, key and modification
 * date, plus per-project schema overrides that a reducer fills from fetch messages. Reduce keeps
 * one CoreLogSchemaState per project id. It marks that state as fetching on start, stores an error
 * on failure and replaces its items on a success that reports a change. GetItemsFor then works out
 * which items a project sees, falling back to the type's own Items when there is no override, and
 * keeps each built list in a private cache that only a changed success clears.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.General.Extensions;

namespace Mitatix.App.Common.Components.Lithology
{
    public class CoreLogTypeState
    {
        public string _id { get; set; }

        public string Title { get; set; }

        public string Key { get; set; }

        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime DateModified { get; set; }
        
        public IEnumerable<CoreLogItemDTO> Items { get; set; }
        
        public string ClientId { get; set; }
        
        /// <summary>
        /// Per-project fetch status and override items, keyed by item _id. ErrorMessage and
        /// IsFetching are left out of JSON, so only the items and timestamps are serialized.
        /// </summary>
        public class CoreLogSchemaState : INetworkState
        {
            public IDictionary<string, CoreLogItemDTO> Items { get; set; }
            
            [JsonIgnore]
            public string ErrorMessage { get; set; }
            [JsonIgnore]
            public bool IsFetching { get; set; }
            /// <summary>
            /// LastUpdated records when the last success arrived, whether or not anything changed;
            /// ModifiedDate comes from the fetched result only when it changed and is written as
            /// Unix time.
            /// </summary>
            public DateTime? LastUpdated { get; set; }
            
            [JsonConverter(typeof(UnixDateTimeConverter))]
            public DateTime? ModifiedDate { get; set; }
        }

        /// <summary>
        /// Keyed by project id and excluded from JSON through the property below, so a deserialized
        /// state starts with an empty map. Assigning a new map through the setter leaves
        /// _projectItemsCache as it was.
        /// </summary>
        private IDictionary<string, CoreLogSchemaState> _projectItemOverrides = new Dictionary<string, CoreLogSchemaState>();
        [JsonIgnore]
        public IDictionary<string, CoreLogSchemaState> ProjectItemOverrides
        {
            get => _projectItemOverrides;
            set => _projectItemOverrides = value;
        }
        
        /// <summary>
        /// Mutates state in place and returns the same instance; messages of any other type pass
        /// through untouched. Each handled case reuses the project's existing schema state or
        /// creates a new one, so items fetched earlier stay in place while a refetch runs or after
        /// it fails.
        /// </summary>
        public static CoreLogTypeState Reduce(CoreLogTypeState state, Message message)
        {
            CoreLogSchemaState schemaState = null;
            
            switch (message.MessageType)
            {
                case FetchCoreLogSchemaForProjectStarted.Type:
                    string startPid = message.To<FetchCoreLogSchemaForProjectStarted>().ProjectId;
                    if (state.ProjectItemOverrides.ContainsKey(startPid))
                        schemaState = state.ProjectItemOverrides[startPid];
                    else
                        schemaState = new CoreLogSchemaState();

                    schemaState.IsFetching = true;
                    state.ProjectItemOverrides[startPid] = schemaState;
                    return state;
                case FetchCoreLogSchemaForProjectFailed.Type:
                    FetchCoreLogSchemaForProjectFailed failMessage = message.To<FetchCoreLogSchemaForProjectFailed>();
                    if (state.ProjectItemOverrides.ContainsKey(failMessage.ProjectId))
                        schemaState = state.ProjectItemOverrides[failMessage.ProjectId];
                    else
                        schemaState = new CoreLogSchemaState();
                    
                    schemaState.IsFetching = false;
                    schemaState.ErrorMessage = failMessage.Exception.NiceMessage();
                    state.ProjectItemOverrides[failMessage.ProjectId] = schemaState;
                    return state; 
                case FetchCoreLogSchemaForProjectSucceeded.Type:
                    FetchCoreLogSchemaForProjectSucceeded successMessage = message.To<FetchCoreLogSchemaForProjectSucceeded>();
                    if (state.ProjectItemOverrides.ContainsKey(successMessage.ProjectId))
                        schemaState = state.ProjectItemOverrides[successMessage.ProjectId];
                    else
                        schemaState = new CoreLogSchemaState();
                    schemaState.IsFetching = false;
                    schemaState.ErrorMessage = null;
                    if (successMessage.RockTypes.DidChange)
                    {
                        // ToDictionary throws if two items share an _id.
                        schemaState.Items = successMessage.RockTypes.Data.ToDictionary(x => x._id);
                        schemaState.ModifiedDate = successMessage.RockTypes.ModifiedDate;
                        // Dropping the cached list makes the next GetItemsFor call rebuild it from
                        // these new items.
                        state._projectItemsCache.Remove(successMessage.ProjectId);
                    }
                    // Set even when nothing changed, so it tracks the last successful check rather
                    // than the last data change.
                    schemaState.LastUpdated = successMessage.Date;
                    state.ProjectItemOverrides[successMessage.ProjectId] = schemaState;
                    return state;
            }
            return state;
        }

        /// <summary>
        /// Project overrides start empty, and Items refers to the DTO's own sequence.
        /// </summary>
        public static CoreLogTypeState FromDTO(CoreLogTypeDTO dto)
        {
            return new CoreLogTypeState
            {
                _id = dto._id,
                Key = dto.Key,
                Title = dto.Title,
                ClientId = dto.ClientId,
                DateModified = dto.DateModified,
                Items = dto.Items
            };
        }

        /// <summary>
        /// True only when the project has a non-empty schema whose item count differs from the
        /// number of visible base items. For example, 4 schema items against 3 visible items gives
        /// true, and 3 against 3 gives false. A null or empty id, an unknown project or a schema
        /// with no items gives false.
        /// </summary>
        public bool HasProjectSchema(string projectId)
        {
            if (string.IsNullOrEmpty(projectId))
                return false;
            
            CoreLogSchemaState schema = GetProjectSchema(projectId);
            if (schema?.Items == null)
                return false;

            if (schema.Items.Any())
                return schema.Items.Count() != Items.Where(x => x.Visible).Count();
            
            return false;
        }

        /// <summary>
        /// Returns null for a null or empty id and for a project with no entry.
        /// </summary>
        public CoreLogSchemaState GetProjectSchema(string projectId)
        {
            if (string.IsNullOrEmpty(projectId))
                return null;
            if (_projectItemOverrides.ContainsKey(projectId))
                return _projectItemOverrides[projectId];
            return null;
        }

        /// <summary>
        /// Per-project lists built by GetItemsFor. Reduce removes a project's entry when that
        /// project's schema items change.
        /// </summary>
        private IDictionary<string, IReadOnlyCollection<CoreLogItemDTO>> _projectItemsCache = 
            new Dictionary<string, IReadOnlyCollection<CoreLogItemDTO>>();
        
        /// <summary>
        /// An empty id gives the base Items, and a cached list is returned next if there is one. A
        /// missing or empty schema also falls back to Items and is not cached. Otherwise each
        /// schema item is copied with Visible set to true, so every item in a project schema is
        /// shown, and the list is kept until a changed success removes it.
        /// </summary>
        public IEnumerable<CoreLogItemDTO> GetItemsFor(string projectId)
        {
            if (string.IsNullOrEmpty(projectId))
                return Items;

            if (_projectItemsCache.ContainsKey(projectId))
            {
                return _projectItemsCache[projectId];
            }
            
            CoreLogSchemaState schemaState = GetProjectSchema(projectId);
            if (schemaState?.Items == null || !schemaState.Items.Any())
                return Items;

            List<CoreLogItemDTO> list = new List<CoreLogItemDTO>();
            foreach (var item in schemaState.Items.Values)
            {
                CoreLogItemDTO itemDTO = new CoreLogItemDTO
                {
                    BaseColour = item.BaseColour,
                    _id = item._id,
                    Pattern = item.Pattern,
                    PatternColour = item.PatternColour,
                    ShortCode = item.ShortCode,
                    Title = item.Title,
                    Visible = true
                };
                list.Add(itemDTO);
            }
            _projectItemsCache[projectId] = list;
            return list;
        }
    }
}
