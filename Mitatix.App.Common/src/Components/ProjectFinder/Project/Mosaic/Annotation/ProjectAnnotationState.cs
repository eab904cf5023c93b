/*
 * Holds the annotation part of a project's state and updates it in place as messages arrive, in a
 * Redux style. Reduce switches on the message type name. Fetch, save and delete messages for group
 * definitions rewrite the definition list, which is kept sorted by Name, with each group's
 * definitions sorted by Order then Name. Group-instance results and borehole-specific messages are
 * routed to per-borehole BoreholeAnnotationState objects, which GetBoreholeAnnotationState creates
 * on first use. Only the definitions and borehole states are serialized; the fetch status fields
 * carry JsonIgnore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;

using Newtonsoft.Json;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation
{
    /// <summary>
    /// Serves as the annotation slice of the app state; Reduce changes this object directly instead
    /// of building a copy.
    /// </summary>
    public class ProjectAnnotationState: INetworkState
    {
        /// <summary>
        /// Starts empty; each reducer case that assigns it sorts it by Name first.
        /// </summary>
        public IEnumerable<AnnotationGroupDefinition> AnnotationGroupDefinitions { get; set; } = new List<AnnotationGroupDefinition>();
        /// <summary>
        /// Keyed by borehole id, and filled lazily: an entry exists once any message has been
        /// routed to that borehole.
        /// </summary>
        public IDictionary<string, BoreholeAnnotationState> BoreholeAnnotationStates
        {
            get { return _boreholeAnnotationStates; }
            set { _boreholeAnnotationStates = value; }
        }
        private IDictionary<string, BoreholeAnnotationState> _boreholeAnnotationStates = new Dictionary<string, BoreholeAnnotationState>();

        /// <summary>
        /// ErrorMessage, IsFetching and LastUpdated describe the definitions fetch and are not
        /// persisted.
        /// </summary>
        [JsonIgnore]
        public string ErrorMessage { get; set; }
        [JsonIgnore]
        public bool IsFetching { get; set; }
        [JsonIgnore] public DateTime? LastUpdated { get; set; }
        /// <summary>
        /// Tracks the group-instance fetch on its own, so it and the definitions fetch can run and
        /// fail independently.
        /// </summary>
        [JsonIgnore] public ProjectAnnotationGroupInstancesState GroupInstancesState { get; set; } = new ProjectAnnotationGroupInstancesState();
        /// <summary>
        /// Mutates the given state and returns that same instance; message types not listed fall
        /// through and leave the state unchanged apart from nothing.
        /// </summary>
        public static ProjectAnnotationState Reduce(ProjectAnnotationState state, Message message)
        {
            switch (message.MessageType)
            {
                // A new group-instance fetch clears any earlier error and stamps both the
                // sub-state and the project timestamps.
                case nameof(FetchProjectAnnotationGroupInstancesStarted):
                    var startedMessage = message.To<FetchProjectAnnotationGroupInstancesStarted>();
                    state.GroupInstancesState.ErrorMessage = null;
                    state.GroupInstancesState.IsFetching = true;
                    state.GroupInstancesState.LastUpdated = DateTime.Now;
                    state.LastUpdated = DateTime.Now;
                    break;
                case nameof(FetchProjectAnnotationGroupInstancesSucceeded):
                    // Set fetching flag false and store instances in GroupInstances state
                    FetchProjectAnnotationGroupInstancesSucceeded succeededMessage = message.To<FetchProjectAnnotationGroupInstancesSucceeded>();
                    state.GroupInstancesState.ErrorMessage = null;
                    state.GroupInstancesState.IsFetching = false;
                    state.GroupInstancesState.LastUpdated = DateTime.Now;

                    //Splitting the instances into their respective borehole states
                    var boreholeIds = succeededMessage.AnnotationGroupInstances.Select(x => x.BoreholeId).Distinct().ToList();

                    foreach (var id in boreholeIds)
                    {
                        var boreholeAnnotationState = GetBoreholeAnnotationState(state, id);
                        boreholeAnnotationState = BoreholeAnnotationState.Reduce(boreholeAnnotationState, message);
                        // Written back because BoreholeAnnotationState.Reduce returns the state to
                        // keep, which is stored under the same id.
                        state.BoreholeAnnotationStates[id] = boreholeAnnotationState;

                    }
                    state.LastUpdated = DateTime.Now;
                    break;
                case nameof(FetchProjectAnnotationGroupInstancesFailed):
                    // Set fetching flag false
                    FetchProjectAnnotationGroupInstancesFailed failedMessage = message.To<FetchProjectAnnotationGroupInstancesFailed>();

                    // NiceMessage turns the error into display text; no borehole state is touched
                    // on failure.
                    state.GroupInstancesState.ErrorMessage = failedMessage.Error.NiceMessage();
                    state.GroupInstancesState.IsFetching = false;
                    state.GroupInstancesState.LastUpdated = DateTime.Now;
                    state.LastUpdated = DateTime.Now;
                    break;

                case nameof(SaveAnnotationDefinitionSucceeded):
                    var saveAnnotationDefinitionSucceeded = message.To<SaveAnnotationDefinitionSucceeded>();

                    // Groups are matched by _id and the saved definition belongs to the group
                    // named in the message.
                    var annotationGroup = state.AnnotationGroupDefinitions.FirstOrDefault(x => x._id == saveAnnotationDefinitionSucceeded.AnnotationGroupId);

                    // Upsert by _id: the old copy of the definition, if any, is dropped and the
                    // new one appended, so a save never creates a duplicate.
                    var tempList = new List<AnnotationDefinition>(annotationGroup.AnnotationDefinitions.Where(x => x._id != saveAnnotationDefinitionSucceeded.AnnotationDefinition._id));
                    tempList.Add(saveAnnotationDefinitionSucceeded.AnnotationDefinition);

                    // Re-sorted so the group keeps the Order-then-Name invariant; for example,
                    // Order 1 "b", Order 0 "z" and Order 1 "a" become "z", "a", "b".
                    annotationGroup.AnnotationDefinitions =  tempList.OrderBy(x => x.Order).ThenBy(x => x.Name).ToList();
                    state.LastUpdated = DateTime.Now;
                    // The group itself is marked modified, not only the project state.
                    annotationGroup.DateModified = DateTime.Now;
                    break;

                case nameof(SaveAnnotationGroupDefinitionSucceeded):
                    var saveAnnotationGroupDefinitionSucceeded = message.To<SaveAnnotationGroupDefinitionSucceeded>();

                    // Same upsert by _id, at group level: the incoming group replaces any stored
                    // group with that id.
                    var tempList2 = new List<AnnotationGroupDefinition>(state.AnnotationGroupDefinitions.Where(x => x._id != saveAnnotationGroupDefinitionSucceeded.AnnotationGroupDefinition._id));
                    tempList2.Add(saveAnnotationGroupDefinitionSucceeded.AnnotationGroupDefinition);

                    var tempList3 = saveAnnotationGroupDefinitionSucceeded.AnnotationGroupDefinition.AnnotationDefinitions;

                    // The mobile SQlite database stroes a null value as oppose to a empty list.
                    // This statement will reset the annotations list back to empty.
                    saveAnnotationGroupDefinitionSucceeded.AnnotationGroupDefinition.AnnotationDefinitions = tempList3 == null ? new List<AnnotationDefinition>() : tempList3.OrderBy(x => x.Order).ThenBy(x => x.Name).ToList();

                    // Kept sorted by Name, matching the order set when definitions are fetched.
                    state.AnnotationGroupDefinitions = tempList2.OrderBy(x => x.Name).ToList();
                    state.LastUpdated = DateTime.Now;
                    break;

                case DeleteAnnotationGroupDefinitionSucceededMessage.Type:
                    var deleteAnnotatingWithGroupMessage = message.To<DeleteAnnotationGroupDefinitionSucceededMessage>();

                    // Drops the group whose _id matches; if none does, the list is just re-sorted.
                    var tempList4 = new List<AnnotationGroupDefinition>(state.AnnotationGroupDefinitions.Where(x => x._id != deleteAnnotatingWithGroupMessage.AnnotationDefinitionGroupId));

                    state.AnnotationGroupDefinitions = tempList4.OrderBy(x => x.Name).ToList();

                    // Now remove any definition instances of those groups
                    var boreholeIds3 = state.BoreholeAnnotationStates.ToList();
                    foreach (var state3 in boreholeIds3)
                    {
                        // Every borehole state receives the delete message, whether or not it
                        // holds an instance of that group.
                        var boreholeAnnotationState = BoreholeAnnotationState.Reduce(state3.Value, message);
                        state.BoreholeAnnotationStates[state3.Key] = boreholeAnnotationState;
                    }
                    state.LastUpdated = DateTime.Now;
                    break;

                case nameof(FetchProjectAnnotationDefinitionsSucceeded):
                    var fetchAnnotationDefinitionsSuccess = message.To<FetchProjectAnnotationDefinitionsSucceeded>();

                    //Ordered initially so borehole aggregates will be ordered
                    state.AnnotationGroupDefinitions = fetchAnnotationDefinitionsSuccess.AnnotationGroupDefinitions.OrderBy(x => x.Name).ToList();
                    foreach (var group in state.AnnotationGroupDefinitions)
                    {
                        // Each group's own definitions get the same Order-then-Name sort that the
                        // save cases keep up.
                        group.AnnotationDefinitions = group.AnnotationDefinitions.OrderBy(x => x.Order).ThenBy(x => x.Name).ToList();
                    }
                    // A successful fetch clears the in-progress flag and any error from an earlier
                    // attempt.
                    state.IsFetching = false;
                    state.ErrorMessage = null;
                    state.LastUpdated = DateTime.Now;
                    break;
                
                case nameof(FetchProjectAnnotationDefinitionsFailed):
                    FetchProjectAnnotationDefinitionsFailed fetchAnnotationDefinitionsFailed = message.To<FetchProjectAnnotationDefinitionsFailed>();
                    // On failure the existing definitions are left as they were; only the status
                    // fields change.
                    state.ErrorMessage = fetchAnnotationDefinitionsFailed.Error.NiceMessage();
                    state.IsFetching = false;
                    state.LastUpdated = DateTime.Now;
                    break;

                case nameof(FetchProjectAnnotationDefinitionsStarted):
                    var fetchStartedMessage = message.To<FetchProjectAnnotationDefinitionsStarted>();
                    // Clears the previous error so a stale message is not shown while the new
                    // fetch runs.
                    state.IsFetching = true;
                    state.ErrorMessage = null;
                    state.LastUpdated = DateTime.Now;
                    break;
                // Unlike the other cases, this one stamps only the borehole state's LastUpdated,
                // not the project's.
                case nameof(AnnotationGroupPublishedInstancesChanged):
                    var annotationGroupPublishedInstancesChanged = message.To<AnnotationGroupPublishedInstancesChanged>();
                    foreach (var boreholeChanges in annotationGroupPublishedInstancesChanged.Changes.Boreholes)
                    {
                        var boreholeAnnotationState = GetBoreholeAnnotationState(state, boreholeChanges.BoreholeId);
                        // AnnotationGroupInstanceStates is keyed by group id, so each borehole
                        // holds at most one instance state per group.
                        if (boreholeAnnotationState.AnnotationGroupInstanceStates.ContainsKey(boreholeChanges.AnnotationGroupId))
                        {
                            // The incoming change takes the annotations already held locally, so
                            // the published instance replaces the rest of the stored instance but
                            // keeps its annotation list; the object from the message is itself
                            // modified.
                            boreholeChanges.Annotations = boreholeAnnotationState.AnnotationGroupInstanceStates[boreholeChanges.AnnotationGroupId].Instance.Annotations;
                            // Stored versions are cleared before the instance is replaced.
                            boreholeAnnotationState.AnnotationGroupInstanceStates[boreholeChanges.AnnotationGroupId].Versions.Clear();
                        }
                        else
                        {
                            // A group first seen through a published change gets a fresh instance
                            // state, which the next line fills.
                            boreholeAnnotationState.AnnotationGroupInstanceStates[boreholeChanges.AnnotationGroupId] = new AnnotationGroupInstanceState();
                        }
                        boreholeAnnotationState.AnnotationGroupInstanceStates[boreholeChanges.AnnotationGroupId].Instance = boreholeChanges;
                        boreholeAnnotationState.LastUpdated = DateTime.Now;
                    }
                    break;

                // borehole-specific messages
                case nameof(AnnotationInstanceSavedMessage):
                // These cases are only forwarded; all of the per-borehole logic sits in
                // BoreholeAnnotationState.Reduce.
                case nameof(StopAnnotatingMessage):
                case nameof(FetchAnnotationInstancesForGroupSucceeded):
                case nameof(FetchAnnotationGroupsForBoreholeSucceeded):
                case nameof(FetchBoreholeAnnotationInstancesSucceeded):
                case nameof(StartAnnotatingWithGroupMessage):
                case nameof(FetchAnnotationInstancesForGroupStarted):
                case nameof(FetchAnnotationGroupsForBoreholeStarted):
                case nameof(FetchBoreholeAnnotationInstancesStarted):
                case nameof(AnnotationInstanceDeletedMessage):
                case nameof(FetchAnnotationInstancesForGroupFailed):
                case nameof(FetchAnnotationGroupsForBoreholeFailed):
                case nameof(FetchBoreholeAnnotationInstancesFailed):
                case nameof(DeleteAnnotationGroupInstanceSucceededMessage):
                    // send it to the subordinate state
                    if (message as IBoreholeSpecific != null)
                    {
                        var annotationMessage = message as IBoreholeSpecific;
                        var boreholeAnnotationState = GetBoreholeAnnotationState(state, annotationMessage.BoreholeId);
                        boreholeAnnotationState = BoreholeAnnotationState.Reduce(boreholeAnnotationState, message);
                        state.BoreholeAnnotationStates[annotationMessage.BoreholeId] = boreholeAnnotationState;
                    }
                    break;
            }
            return state;
        }

        /// <summary>
        /// Returns the stored state for the borehole, inserting an empty one first if needed; the
        /// insert happens even when the caller then makes no change.
        /// </summary>
        private static BoreholeAnnotationState GetBoreholeAnnotationState(ProjectAnnotationState state, string boreholeId)
        {
            // Create new state if not exists
            if (!state.BoreholeAnnotationStates.ContainsKey(boreholeId))
            {
                state.BoreholeAnnotationStates[boreholeId] = new BoreholeAnnotationState
                {
                    BoreholeId = boreholeId
                };
            }
            var boreholeAnnotationState = state.BoreholeAnnotationStates[boreholeId];

            // Always ensure borehole ID is set
            if (string.IsNullOrWhiteSpace(boreholeAnnotationState.BoreholeId))
            {
                boreholeAnnotationState.BoreholeId = boreholeId;
            }
            return boreholeAnnotationState;
        }
    }
}
