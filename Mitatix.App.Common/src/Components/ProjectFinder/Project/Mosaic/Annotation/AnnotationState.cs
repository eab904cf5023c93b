/*
 * Holds the annotation part of the app state and updates it in reducer style: Reduce takes the
 * current instance and a message, changes that same instance in place and returns it. Per-project
 * data sits in a dictionary keyed by project id, and most messages are passed on to
 * ProjectAnnotationState.Reduce for the matching entry. The group being annotated, the visibility
 * flag and a change timestamp are kept at this level. Only the dictionary takes part in JSON
 * serialization, so the ignored properties are back at their defaults after deserializing.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation
{
    public class AnnotationState
    {
        /// <summary>
        /// Keyed by project id. An entry appears when a project-wide message for that project
        /// arrives, or through the public setter; the start, stop and delete cases below leave a
        /// project with no entry untouched.
        /// </summary>
        private IDictionary<string, ProjectAnnotationState> _projectAnnotationStates = new Dictionary<string, ProjectAnnotationState>();
        public IDictionary<string, ProjectAnnotationState> ProjectAnnotationStates
        {
            get { return _projectAnnotationStates; }
            set { _projectAnnotationStates = value; }
        }

        /// <summary>
        /// True exactly while a group definition is held in CurrentlyAnnotating; it is derived and
        /// never stored on its own.
        /// </summary>
        [JsonIgnore]
        public bool IsAnnotating => CurrentlyAnnotating != null;

        [JsonIgnore]
        public bool ShowAnnotation { get; set; }

        [JsonIgnore]
        public AnnotationGroupDefinition CurrentlyAnnotating { get; private set; }

        /// <summary>
        /// Local time of the last message that changed this state; messages that fall to the
        /// default case or return early leave it as it was.
        /// </summary>
        [JsonIgnore]
        public System.DateTime? LastUpdated { get; private set; }

        /// <summary>
        /// Each handled case mutates annotationState itself and returns the same reference, so
        /// callers see the change both through the argument and through the result.
        /// </summary>
        public static AnnotationState Reduce(AnnotationState annotationState, Message message)
        {
            switch (message.MessageType)
            {
                case nameof(AnnotationFeatureStatusChange):
                    annotationState.ShowAnnotation = message.To<AnnotationFeatureStatusChange>().Enabled;
                    annotationState.LastUpdated = System.DateTime.Now;
                    return annotationState;
                // Selecting a project or a borehole, or unselecting a borehole, only hides
                // annotations and leaves CurrentlyAnnotating alone; ending annotation is done by
                // the StopAnnotatingMessage that ProjectAnnotationMiddleware dispatches for these
                // messages.
                case nameof(SelectProject):
                    annotationState.ShowAnnotation = false;
                    annotationState.LastUpdated = System.DateTime.Now;
                    return annotationState;
                case nameof(UnselectBoreholeMessage):
                    annotationState.ShowAnnotation = false;
                    annotationState.LastUpdated = System.DateTime.Now;
                    return annotationState;
                case nameof(SelectBoreholeMessage):
                    annotationState.ShowAnnotation = false;
                    annotationState.LastUpdated = System.DateTime.Now;
                    return annotationState;
                case nameof(StartAnnotatingWithGroupMessage):
                    var startMessage = message.To<StartAnnotatingWithGroupMessage>();
                    ProjectAnnotationState startState = null;
                    // Without a state for the message's project the whole message is ignored, so
                    // no group becomes active.
                    if (!annotationState.ProjectAnnotationStates.TryGetValue(startMessage.ProjectId, out startState)) return annotationState;
                    if (startState == null) return annotationState;

                    annotationState.ProjectAnnotationStates[startMessage.ProjectId] = ProjectAnnotationState.Reduce(startState, message);
                    // Set only once the project's own state has been reduced, which requires that
                    // project to have an entry.
                    annotationState.CurrentlyAnnotating = startMessage.Group;
                    annotationState.LastUpdated = System.DateTime.Now;
                    return annotationState;
                case nameof(StopAnnotatingMessage):
                    var stopMessage = message.To<StopAnnotatingMessage>();
                    // With nothing being annotated the message is dropped entirely, including the
                    // project-level reduce.
                    if (annotationState.CurrentlyAnnotating == null) return annotationState;

                    // A null GroupId stops whatever is active; otherwise only a matching id does.
                    // For example, annotating g1 and receiving a stop for g2 leaves g1 active but
                    // still forwards the message to the project's state below.
                    if (stopMessage.GroupId == null)
                    {
                        annotationState.CurrentlyAnnotating = null;
                    }
                    else if (annotationState.CurrentlyAnnotating?._id == stopMessage.GroupId)
                    {
                        annotationState.CurrentlyAnnotating = null;
                    }

                    // CurrentlyAnnotating has already been cleared by this point, so a missing
                    // project entry still ends annotation, just without updating LastUpdated.
                    ProjectAnnotationState stopState = null;
                    if (!annotationState.ProjectAnnotationStates.TryGetValue(stopMessage.ProjectId, out stopState)) return annotationState;
                    if (stopState == null) return annotationState;

                    annotationState.ProjectAnnotationStates[stopMessage.ProjectId] = ProjectAnnotationState.Reduce(stopState, message);
                    annotationState.LastUpdated = System.DateTime.Now;
                    return annotationState;
                case nameof(DeleteAnnotationGroupInstanceSucceededMessage):
                    var deleteMessage = message.To<DeleteAnnotationGroupInstanceSucceededMessage>();
                    // Deleting the instance of the active group ends annotation; a deletion for
                    // another group leaves it active.
                    if (annotationState.CurrentlyAnnotating?._id == deleteMessage.AnnotationGroupId)
                    {
                        annotationState.CurrentlyAnnotating = null;
                    }

                    ProjectAnnotationState deleteState = null;
                    if (!annotationState.ProjectAnnotationStates.TryGetValue(deleteMessage.ProjectId, out deleteState)) return annotationState;
                    if (deleteState == null) return annotationState;

                    annotationState.ProjectAnnotationStates[deleteMessage.ProjectId] = ProjectAnnotationState.Reduce(deleteState, message);
                    annotationState.LastUpdated = System.DateTime.Now;
                    return annotationState;
                // Every message in this group is read as IProjectSpecific to find its project.
                // Unlike the cases above, a project with no entry gets a fresh
                // ProjectAnnotationState, so results for a project seen for the first time are
                // still stored.
                case nameof(FetchProjectAnnotationDefinitionsStarted):
                case nameof(FetchProjectAnnotationDefinitionsSucceeded):
                case nameof(FetchProjectAnnotationDefinitionsFailed):
                case nameof(FetchProjectAnnotationGroupInstancesStarted):
                case nameof(FetchProjectAnnotationGroupInstancesSucceeded):
                case nameof(FetchProjectAnnotationGroupInstancesFailed):

                case nameof(FetchBoreholeAnnotationInstancesStarted):
                case nameof(FetchBoreholeAnnotationInstancesSucceeded):
                case nameof(FetchBoreholeAnnotationInstancesFailed):

                case nameof(FetchAnnotationGroupsForBoreholeStarted):
                case nameof(FetchAnnotationGroupsForBoreholeSucceeded):
                case nameof(FetchAnnotationGroupsForBoreholeFailed):

                case nameof(FetchAnnotationInstancesForGroupStarted):
                case nameof(FetchAnnotationInstancesForGroupSucceeded):
                case nameof(FetchAnnotationInstancesForGroupFailed):

                case nameof(SaveAnnotationDefinitionSucceeded):
                case nameof(SaveAnnotationGroupDefinitionSucceeded):
                case nameof(AnnotationGroupPublishedInstancesChanged):
                case nameof(AnnotationInstanceSavedMessage):
                case nameof(AnnotationInstanceDeletedMessage):
                case DeleteAnnotationGroupDefinitionSucceededMessage.Type:
                    {
                        // Project Wide Annotation Actions

                        var projectSpecific = message as IProjectSpecific;
                        ProjectAnnotationState projectState = null;
                        if (!annotationState.ProjectAnnotationStates.TryGetValue(projectSpecific.ProjectId, out projectState))
                        {
                            projectState = new ProjectAnnotationState();
                        }
                        annotationState.ProjectAnnotationStates[projectSpecific.ProjectId] = ProjectAnnotationState.Reduce(projectState, message);
                        annotationState.LastUpdated = System.DateTime.Now;
                        return annotationState;
                    }
                // Unrecognised messages return the state unchanged, LastUpdated included.
                default:
                    return annotationState;
            }
        }

    }
}
