/*
 * Reduces app messages into the annotation state of one borehole, tracking for each annotation
 * group its working list of annotations, its fetched versions and its loading status. Reduce
 * changes the BoreholeAnnotationState it is given in place and returns that same object, so any
 * reference a caller already holds sees the changes. Entries in AnnotationGroupInstanceStates are
 * keyed by annotation group id, and GetAnnotationGroupInstanceState relies on that key for every
 * lookup. Fetches for a whole borehole or project rebuild the dictionary but reuse earlier entry
 * objects. Per-group fetches, saves and deletes edit a single entry.
 */
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation
{
    /// <summary>
    /// Holds two separate loading trackers: InstanceData follows the
    /// FetchBoreholeAnnotationInstances messages, while IsFetching, ErrorMessage and LastUpdated on
    /// this object follow the annotation group fetches.
    /// </summary>
    public class BoreholeAnnotationState : INetworkState
    {
        /// <summary>
        /// Loading status is left out of JSON by JsonIgnore, so a serialized state keeps just
        /// BoreholeId and the group dictionary.
        /// </summary>
        [JsonIgnore]
        public DataState InstanceData { get; set; } = new DataState();

        public IDictionary<string, AnnotationGroupInstanceState> AnnotationGroupInstanceStates
        {
            get { return _annotationGroupInstanceStates; }
            set { _annotationGroupInstanceStates = value; }
        }

        /// <summary>
        /// Compared against each instance's BoreholeId to filter project-wide fetch results down to
        /// this borehole.
        /// </summary>
        public string BoreholeId { get; set; }


        [JsonIgnore]
        public string ErrorMessage { get; set; }

        [JsonIgnore]
        public bool IsFetching { get; set; }

        [JsonIgnore]
        public DateTime? LastUpdated { get; set; }

        /// <summary>
        /// Stamped with the current time by the group-fetch messages; on success LastUpdated is
        /// copied from it, so both carry the same timestamp.
        /// </summary>
        [JsonIgnore]
        public DateTime StateModifiedDate { get; set; }

        /// <summary>
        /// Starts empty so lookups and inserts work before any fetch has replaced the dictionary.
        /// </summary>
        private IDictionary<string, AnnotationGroupInstanceState> _annotationGroupInstanceStates = new Dictionary<
            string,
            AnnotationGroupInstanceState>();

        /// <summary>
        /// Message types not matched by any case fall out of the switch, and the state is returned
        /// unchanged.
        /// </summary>
        public static BoreholeAnnotationState Reduce(BoreholeAnnotationState boreholeState, Message message)
        {
            switch (message.MessageType)
            {
                // The message content is not read here; only the instance-data loading flags are
                // reset.
                case nameof(FetchBoreholeAnnotationInstancesStarted):
                    message.To<FetchBoreholeAnnotationInstancesStarted>();
                    boreholeState.InstanceData.IsFetching = true;
                    boreholeState.InstanceData.ErrorMessage = null;
                    return boreholeState;

                case nameof(FetchBoreholeAnnotationInstancesFailed):
                    var failedMessage = message.To<FetchBoreholeAnnotationInstancesFailed>();
                    boreholeState.InstanceData.IsFetching = false;
                    boreholeState.InstanceData.ErrorMessage = failedMessage.Error.NiceMessage();
                    return boreholeState;
                // Only the loading status changes here; this branch stores no annotation data from
                // the message.
                case nameof(FetchBoreholeAnnotationInstancesSucceeded):
                    var succeeded = message.To<FetchBoreholeAnnotationInstancesSucceeded>();
                    boreholeState.InstanceData.IsFetching = false;
                    boreholeState.InstanceData.ErrorMessage = null;
                    boreholeState.InstanceData.LastUpdated = DateTime.Now;
                    return boreholeState;

                // Makes sure an entry exists for the group being annotated, creating one with an
                // empty annotation list; an existing entry keeps its annotations as they are.
                case nameof(StartAnnotatingWithGroupMessage):
                    var annotating = message.To<StartAnnotatingWithGroupMessage>();

                    var instance = GetAnnotationGroupInstanceState(boreholeState, annotating.Group._id);
                    if (instance == null)
                    {
                        instance = new AnnotationGroupInstanceState
                        {
                            Instance = new AnnotationGroupInstance
                            {
                                AnnotationGroupId = annotating.Group._id,
                                Annotations = new List<AnnotationInstance>(),
                                BoreholeId = annotating.BoreholeId,
                                ProjectId = annotating.ProjectId
                            }
                        };
                        boreholeState.AnnotationGroupInstanceStates[annotating.Group._id] = instance;
                    }
                    return boreholeState;

                // Undoes the entry made when annotating started if nothing was drawn: the entry is
                // dropped only if it exists and its annotation list is empty.
                case nameof(StopAnnotatingMessage):
                    var stop = message.To<StopAnnotatingMessage>();
                    var stopGroup = GetAnnotationGroupInstanceState(boreholeState, stop.GroupId);

                    // remove the group if no annotation has been created
                    if (stopGroup == null || stopGroup.Instance.Annotations.Any())
                    {
                        // Breaking out reaches the final return, which leaves the state unchanged.
                        break;
                    }
                    boreholeState.AnnotationGroupInstanceStates.Remove(stop.GroupId);
                    return boreholeState;

                case nameof(FetchAnnotationGroupsForBoreholeStarted):
                    message.To<FetchAnnotationGroupsForBoreholeStarted>();
                    boreholeState.IsFetching = true;
                    boreholeState.ErrorMessage = null;
                    boreholeState.StateModifiedDate = DateTime.Now;
                    return boreholeState;

                case nameof(FetchAnnotationGroupsForBoreholeSucceeded):
                {
                    var success = message.To<FetchAnnotationGroupsForBoreholeSucceeded>();

                    // fetch success
                    boreholeState.IsFetching = false;
                    boreholeState.ErrorMessage = null;
                    boreholeState.StateModifiedDate = DateTime.Now;
                    boreholeState.LastUpdated = boreholeState.StateModifiedDate;

                    // set up existingStateDictionary
                    // saves previous annotations in group
                    var existingStateDictionary = new Dictionary<string, AnnotationGroupInstanceState>();
                    // The dictionary is rebuilt from the response alone, so groups missing from it
                    // are dropped, while groups present reuse their earlier entry object and keep
                    // its Versions, refresh dates and flags. Example: state holds groups A and B,
                    // response lists A and C; the result holds A (old entry with the new instance)
                    // and a fresh entry for C.
                    foreach (var retrieved in success.AnnotationGroupInstances)
                    {
                        var currentDictEntry = GetAnnotationGroupInstanceState(boreholeState, retrieved.AnnotationGroupId);
                        if (currentDictEntry == null)
                        {
                            currentDictEntry = new AnnotationGroupInstanceState();
                        }

                        // When the response has no annotation list for a group, the annotations
                        // already held for it are copied onto the retrieved object; a brand-new
                        // entry has no Instance and gets an empty list.
                        if (retrieved.Annotations == null)
                        {
                            retrieved.Annotations = currentDictEntry?.Instance?.Annotations ?? new List<AnnotationInstance>();
                        }
                        else
                        {
                            // if we retrieved the annotations, mark them as updated
                            currentDictEntry.LastUpdated = DateTime.Now;
                        }

                        // The retrieved object itself replaces the previous instance, so all its
                        // other fields come from the response.
                        currentDictEntry.Instance = retrieved;

                        existingStateDictionary[retrieved.AnnotationGroupId] = currentDictEntry;
                    }
                    boreholeState.AnnotationGroupInstanceStates = existingStateDictionary;

                    return boreholeState;
                }
                case nameof(FetchAnnotationGroupsForBoreholeFailed):
                {
                    var failure = message.To<FetchAnnotationGroupsForBoreholeFailed>();
                    boreholeState.IsFetching = false;
                    boreholeState.ErrorMessage = failure.Error.NiceMessage();
                    boreholeState.StateModifiedDate = DateTime.Now;
                    return boreholeState;
                }
                // Same rebuild as the borehole fetch, but only instances whose BoreholeId matches
                // this state are kept, and IsFetching and ErrorMessage are left untouched.
                // Example: a response with instances for boreholes X and Y applied to the state of
                // X keeps only the X instances.
                case nameof(FetchProjectAnnotationGroupInstancesSucceeded):
                {
                    var success = message.To<FetchProjectAnnotationGroupInstancesSucceeded>();
                    boreholeState.StateModifiedDate = DateTime.Now;
                    boreholeState.LastUpdated = boreholeState.StateModifiedDate;

                    // set up existingStateDictionary
                    // saves previous annotations in group
                    var existingStateDictionary = new Dictionary<string, AnnotationGroupInstanceState>();
                    var instances = success.AnnotationGroupInstances.Where(x => x.BoreholeId == boreholeState.BoreholeId);
                    foreach (var retrieved in instances)
                    {
                        var currentDictEntry = GetAnnotationGroupInstanceState(boreholeState, retrieved.AnnotationGroupId);
                        if (currentDictEntry == null)
                        {
                            currentDictEntry = new AnnotationGroupInstanceState();
                        }

                        if (retrieved.Annotations == null)
                        {
                            retrieved.Annotations = currentDictEntry?.Instance?.Annotations ?? new List<AnnotationInstance>();
                        }
                        else
                        {
                            // if we retrieved the annotations, mark them as updated
                            currentDictEntry.LastUpdated = DateTime.Now;
                        }

                        currentDictEntry.Instance = retrieved;

                        existingStateDictionary[retrieved.AnnotationGroupId] = currentDictEntry;
                    }
                    boreholeState.AnnotationGroupInstanceStates = existingStateDictionary;

                    return boreholeState;
                }
                // Started and failed messages for a group with no entry are ignored, whereas the
                // success case below creates the entry.
                case nameof(FetchAnnotationInstancesForGroupStarted):
                {
                    var started = message.To<FetchAnnotationInstancesForGroupStarted>();
                    var instanceState = GetAnnotationGroupInstanceState(boreholeState, started.Request.AnnotationGroupId);

                    if (instanceState == null)
                    {
                        return boreholeState;
                    }
                    instanceState.IsFetching = true;
                    instanceState.ErrorMessage = null;
                    // LastUpdated is stamped at the start of the fetch too, not only when it ends.
                    instanceState.LastUpdated = DateTime.Now;
                    return boreholeState;
                }
                case nameof(FetchAnnotationInstancesForGroupFailed):
                {
                    var failed = message.To<FetchAnnotationInstancesForGroupFailed>();
                    var instanceState = GetAnnotationGroupInstanceState(boreholeState, failed.Request.AnnotationGroupId);

                    if (instanceState == null)
                    {
                        return boreholeState;
                    }
                    instanceState.IsFetching = false;
                    instanceState.ErrorMessage = failed.Error.NiceMessage();
                    instanceState.LastUpdated = DateTime.Now;
                    return boreholeState;
                }
                case nameof(FetchAnnotationInstancesForGroupSucceeded):
                {
                    var success = message.To<FetchAnnotationInstancesForGroupSucceeded>();
                    var instanceState = GetAnnotationGroupInstanceState(boreholeState, success.Request.AnnotationGroupId);

                    // A success for an unknown group still stores its data: the entry is created
                    // here and its instance below with an empty list.
                    if (instanceState == null)
                    {
                        instanceState = new AnnotationGroupInstanceState();
                        boreholeState.AnnotationGroupInstanceStates[
                            success.Request.AnnotationGroupId] = instanceState;
                    }

                    instanceState.IsFetching = false;
                    instanceState.ErrorMessage = null;
                    if (instanceState.Instance == null)
                    {
                        instanceState.Instance = new AnnotationGroupInstance
                        {
                            ProjectId = success.ProjectId,
                            BoreholeId = success.BoreholeId,
                            AnnotationGroupId = success.Request.AnnotationGroupId,
                            Annotations = new List<AnnotationInstance>()
                        };
                    }

                    // An empty VersionId means the working copy: its annotations replace the
                    // instance's list. Any other id stores the whole version in Versions under
                    // that id with its refresh time and leaves the working annotations alone.
                    // Example: VersionId "" replaces Instance.Annotations; VersionId "v2" sets
                    // Versions["v2"].
                    if (string.IsNullOrEmpty(success.Request.VersionId))
                    {
                        instanceState.Instance.Annotations = success.AnnotationGroupInstanceVersion.Annotations;
                        instanceState.LastUnpublishedUpdated = DateTime.Now;
                    }
                    else
                    {
                        instanceState.Versions[success.Request.VersionId] =
                            success.AnnotationGroupInstanceVersion;
                        instanceState.VersionRefreshDates[success.Request.VersionId] = DateTime.Now;
                    }

                    instanceState.LastUpdated = DateTime.Now;

                    return boreholeState;
                }
                case nameof(DeleteAnnotationGroupInstanceSucceededMessage):
                {
                    var deleteSuccess = message.To<DeleteAnnotationGroupInstanceSucceededMessage>();
                    // Removal happens only when the key is present, but LastUpdated is stamped
                    // either way.
                    if (boreholeState.AnnotationGroupInstanceStates.ContainsKey(deleteSuccess.AnnotationGroupId))
                    {
                        boreholeState.AnnotationGroupInstanceStates.Remove(deleteSuccess.AnnotationGroupId);
                    }
                    boreholeState.LastUpdated = DateTime.Now;
                    return boreholeState;
                }
                // Matched by a literal name rather than nameof, and the payload is read as
                // DeleteAnnotationGroupDefinitionSucceededMessage.
                case "DeleteAnnotatingWithGroupMessage":
                {
                    var deleteAnnotationGroupMessage = message.To<DeleteAnnotationGroupDefinitionSucceededMessage>();
                    // Searches the entries' instances for the group id, then removes by that id as
                    // a key; this works because entries added in this reducer are keyed by their
                    // group id. LastUpdated changes only when an entry was found.
                    if (boreholeState.AnnotationGroupInstanceStates.Values.FirstOrDefault(
                            x => x.Instance.AnnotationGroupId == deleteAnnotationGroupMessage.AnnotationDefinitionGroupId) != null)
                    {
                        boreholeState.AnnotationGroupInstanceStates.Remove(
                            deleteAnnotationGroupMessage.AnnotationDefinitionGroupId);
                        boreholeState.LastUpdated = DateTime.Now;
                    }
                    return boreholeState;
                }
                // Inserts or replaces a single annotation; a group entry created here starts
                // already flagged as having unpublished changes.
                case nameof(AnnotationInstanceSavedMessage):
                {
                    var instanceSavedMessage = message.To<AnnotationInstanceSavedMessage>();

                    var instanceState = GetAnnotationGroupInstanceState(
                        boreholeState,
                        instanceSavedMessage.AnnotationGroupId);
                    if (instanceState == null)
                    {
                        instanceState = new AnnotationGroupInstanceState
                        {
                            Instance = new AnnotationGroupInstance
                            {
                                AnnotationGroupId =
                                    instanceSavedMessage.AnnotationGroupId,
                                Annotations = new List<AnnotationInstance>(),
                                BoreholeId = instanceSavedMessage.BoreholeId,
                                ProjectId = instanceSavedMessage.ProjectId,
                                HasUnpublishedChanges = true
                            }
                        };
                        boreholeState.AnnotationGroupInstanceStates[
                            instanceSavedMessage.AnnotationGroupId] = instanceState;
                    }

                    // The flag is set on existing entries too, since any save makes the group
                    // differ from what was published.
                    instanceState.Instance.HasUnpublishedChanges = true;

                    // remove existing instance if exists and add new one
                    var listOfInstances = new List<AnnotationInstance>(
                        instanceState.Instance.Annotations.Where(x => x._id != instanceSavedMessage.AnnotationInstance._id)
                        );
                    // The saved annotation goes after the others, so a replaced annotation moves
                    // to the end: saving b into [a, b, c] gives [a, c, b]. A new list is built
                    // instead of editing the old one, so anyone holding the previous list still
                    // sees it unchanged.
                    listOfInstances.Add(instanceSavedMessage.AnnotationInstance);

                    instanceState.Instance.Annotations = listOfInstances;

                    instanceState.LastUpdated = DateTime.Now;

                    return boreholeState;
                }
                case nameof(AnnotationInstanceDeletedMessage):
                {
                    var instanceDeletedMessage = message.To<AnnotationInstanceDeletedMessage>();

                    // The group is looked up by CollectionId; a delete for an unknown group is
                    // ignored.
                    var instanceState = GetAnnotationGroupInstanceState(
                        boreholeState,
                        instanceDeletedMessage.CollectionId);

                    if (instanceState == null)
                    {
                        return boreholeState;
                    }

                    // Keeps every annotation whose id differs from the deleted one. If none
                    // matched, the list is rebuilt with the same items and the group is still
                    // flagged as changed.
                    var listOfInstances = new List<AnnotationInstance>(
                        instanceState.Instance.Annotations.Where(x => x._id != instanceDeletedMessage.AnnotationInstance._id)
                        );

                    instanceState.Instance.Annotations = listOfInstances;
                    instanceState.Instance.HasUnpublishedChanges = true;

                    instanceState.LastUpdated = DateTime.Now;

                    return boreholeState;
                }
            }
            return boreholeState;
        }

        /// <summary>
        /// Returns null for a missing group id instead of throwing; the reducer branches use that
        /// null to decide whether to create an entry or skip.
        /// </summary>
        private static AnnotationGroupInstanceState GetAnnotationGroupInstanceState(
            BoreholeAnnotationState boreholeState,
            string annotationGroupId)
        {
            if (!boreholeState.AnnotationGroupInstanceStates.ContainsKey(annotationGroupId))
            {
                return null;
            }
            return boreholeState.AnnotationGroupInstanceStates[annotationGroupId];
        }
    }

    /// <summary>
    /// For one group, Instance holds the working annotations and Versions holds fetched versions
    /// keyed by version id. Only these two reach JSON; the timestamps and loading flags are
    /// ignored.
    /// </summary>
    public class AnnotationGroupInstanceState : INetworkState
    {
        public Dictionary<string, AnnotationGroupInstanceVersion> Versions { get; set; } =
            new Dictionary<string, AnnotationGroupInstanceVersion>();

        /// <summary>
        /// Keyed by the same version ids as Versions, recording when each version was last fetched.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, DateTime> VersionRefreshDates { get; set; } =
            new Dictionary<string, DateTime>();

        public AnnotationGroupInstanceState()
        {
        }

        public AnnotationGroupInstance Instance { get; set; }

        [JsonIgnore]
        public string ErrorMessage { get; set; }

        [JsonIgnore]
        public bool IsFetching { get; set; }

        [JsonIgnore]
        public DateTime? LastUpdated { get; set; }

        /// <summary>
        /// Set only when the working copy's annotations are fetched (empty VersionId). This differs
        /// from LastUpdated, which saves, deletes and the other fetch steps also stamp.
        /// </summary>
        [JsonIgnore]
        public DateTime? LastUnpublishedUpdated { get; set; }
    }
}
