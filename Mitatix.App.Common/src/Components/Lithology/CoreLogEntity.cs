/*
 * Keeps the list of core-log types and each type's per-project schema state in one dictionary, and
 * answers lookups against it. Reduce handles type-list fetch messages itself, replacing the whole
 * dictionary on success. It passes project-schema messages to CoreLogTypeState.Reduce for the
 * entry named by their TypeKey. Schema messages only take effect after a type list has been
 * loaded, because entries exist only from that point. The three lookup methods return false or
 * nothing when the dictionary is null or the key is absent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Lithology
{
    /// <summary>
    /// Top-level state for all core-log types, keyed by type Key.
    /// </summary>
    public class CoreLogEntity : DataState
    {
        /// <summary>
        /// Null until the first successful type fetch; keyed by each type state's Key.
        /// </summary>
        public ConcurrentDictionary<string, CoreLogTypeState> CoreLogTypes { get; set; }
        
        /// <summary>
        /// Mutates the given state and returns the same instance, so callers see changes through
        /// any reference they already hold.
        /// </summary>
        public static CoreLogEntity Reduce(CoreLogEntity state, Message message)
        {
            switch (message.MessageType)
            {
                case FetchCoreLogTypesStarted.Type:
                    FetchCoreLogTypesStarted fetchRockTypesStarted = message.To<FetchCoreLogTypesStarted>();
                    // Started leaves ErrorMessage as it was, so an earlier failure text stays
                    // visible until a later success clears it.
                    state.IsFetching = true;
                    state.LastUpdated = fetchRockTypesStarted.Date;
                    return state; 
                case FetchCoreLogTypesFailed.Type:
                    FetchCoreLogTypesFailed fetchRockTypesFailed = message.To<FetchCoreLogTypesFailed>();
                    state.IsFetching = false;
                    state.ErrorMessage = fetchRockTypesFailed.Exception.NiceMessage();
                    state.LastUpdated = fetchRockTypesFailed.Date;
                    return state;
                case FetchCoreLogTypesSucceeded.Type:
                    FetchCoreLogTypesSucceeded fetchRockTypesSucceeded = message.To<FetchCoreLogTypesSucceeded>();
                    state.IsFetching = false;
                    state.ErrorMessage = null;
                    state.LastUpdated = fetchRockTypesSucceeded.Date;
                    // A fresh dictionary is swapped in as a whole. Readers holding the old one
                    // keep a consistent set rather than one half rebuilt.
                    ConcurrentDictionary<string, CoreLogTypeState> cache = new ConcurrentDictionary<string, CoreLogTypeState>();

                    foreach (CoreLogTypeDTO dto in fetchRockTypesSucceeded.CoreLogTypes)
                    {
                        CoreLogTypeState coreLogTypeState = CoreLogTypeState.FromDTO(dto);
                        // Duplicate keys keep the last type in the list, and the dictionary is
                        // rebuilt, so per-project schemas from before are dropped.
                        cache[coreLogTypeState.Key] = coreLogTypeState;
                    }
                    state.CoreLogTypes = cache;
                    return state;
                case FetchCoreLogSchemaForProjectSucceeded.Type:
                case FetchCoreLogSchemaForProjectStarted.Type:
                case FetchCoreLogSchemaForProjectFailed.Type:
                    // All three schema messages implement ICoreLogTypeSpecific, so this cast is
                    // what yields TypeKey.
                    if (!(message is ICoreLogTypeSpecific m))
                        return state;

                    // Messages for a type not loaded are ignored, including while CoreLogTypes is
                    // still null.
                    if (state.CoreLogTypes == null || !state.CoreLogTypes.ContainsKey(m.TypeKey))
                        return state;
                    
                    // Safe to index here because ContainsKey was checked just above.
                    CoreLogTypeState stateToUpdate = state.CoreLogTypes[m.TypeKey];
                    
                    ConcurrentDictionary<string, CoreLogTypeState> types = state.CoreLogTypes;
                    if (types == null)
                        return state;
                    // Type reducer mutates in place; reassigning still stores the instance it
                    // returns.
                    types[m.TypeKey] = CoreLogTypeState.Reduce(stateToUpdate, message);
                    // LastUpdated comes from the local clock here, not from a date on the message
                    // as in the type-list cases.
                    state.LastUpdated = DateTime.Now;
                    return state;
                default:
                {
                    return state;
                }
            }
        }

        /// <summary>
        /// Answers false for a null or blank key, an unknown key, or a missing dictionary;
        /// otherwise the type state decides for that project.
        /// </summary>
        public bool HasSchemaFor(string key, string projectId)
        {
            if (CoreLogTypes == null)
                return false;
            if (string.IsNullOrWhiteSpace(key) || !CoreLogTypes.ContainsKey(key))
                return false;
            return CoreLogTypes[key].HasProjectSchema(projectId);
        }

        /// <summary>
        /// Falls back to an empty sequence in the same cases where HasSchemaFor answers false.
        /// </summary>
        public IEnumerable<CoreLogItemDTO> GetItemsFor(string key, string projectId)
        {
            if (CoreLogTypes == null)
                return Enumerable.Empty<CoreLogItemDTO>();
            if (string.IsNullOrWhiteSpace(key) || !CoreLogTypes.ContainsKey(key))
                return Enumerable.Empty<CoreLogItemDTO>();
            return CoreLogTypes[key].GetItemsFor(projectId);
        }

        /// <summary>
        /// Types with a null ClientId are shared and returned for every client, including a null
        /// clientId.
        /// </summary>
        public IEnumerable<CoreLogTypeState> GetTypesFor(string clientId)
        {
            // This is an iterator, so the null check and filtering run only when the result is
            // enumerated. For example, with clientId "a", types with ClientId "a" or null are
            // yielded and a type with ClientId "b" is skipped.
            if (CoreLogTypes == null)
                yield break ;
            foreach (CoreLogTypeState rockType in CoreLogTypes.Values)
            {
                // Shared types with no ClientId bypass the comparison and are always yielded.
                if (rockType.ClientId != null)
                {
                    if (rockType.ClientId != clientId)
                    {
                        continue;
                    }
                }

                yield return rockType;
            }
        }
    }   
}
