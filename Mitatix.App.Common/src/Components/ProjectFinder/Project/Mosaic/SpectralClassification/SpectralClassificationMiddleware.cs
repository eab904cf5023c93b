/*
 * Redux-style middleware that reacts to messages after they have passed down the chain, reading
 * the updated store state and dispatching follow-up actions that keep each borehole's spectral
 * classification state consistent. Handle branches on the message type. Depending on the type, it
 * fetches classification mappings, turns them into editable mappings, picks a selected mineral
 * filter, refreshes editable mappings from the project's minerals, or requests unsaved mappings.
 * Several of the actions it dispatches come back into Handle under other cases, so one user step
 * can run several cases in turn. After a successful mapping save, one shared one-shot timer,
 * replaced on every save, schedules a delayed fetch of the project product status.
 */
using System.Linq;
using System.Threading;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Selectors;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.JobManager.Jobs;
using IXTADOR.Shared.Services.Locks;
using ActionCreator = Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages.ActionCreator;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification
{
    public class SpectralClassificationMiddleware : IMiddleware<AppState>
    {
        /// <summary>
        /// Pending one-shot timer for the delayed product status fetch. Keeping the reference lets
        /// the next save dispose it before creating a new one.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Guards the dispose-and-replace of _timer, so two saves handled at once cannot leave two
        /// live timers.
        /// </summary>
        private readonly object _timerLock = new object();

        public void Handle(IStore<AppState> store, System.Action<Redux.Message> next, Redux.Message message)
        {
            // The message is forwarded first. Every store.State read below therefore sees the
            // state after this message has gone through the rest of the chain, not before it.
            next(message);
            switch (message.MessageType)
            {
                case UnselectBoreholeMessage.Type:
                case ProjectFinder.Messages.UnselectProject.Type:
                    // The ids come from navigation state, not from the message. When either one is
                    // null at this point, nothing is deselected.
                    var unselectBoreholeProjectId = store.State.NavigationState.ProjectId;
                    var unselectBoreholeBoreholeId = store.State.NavigationState.BoreholeId;
                    if (unselectBoreholeBoreholeId != null && unselectBoreholeProjectId != null)
                    {
                        store.Dispatch(ActionCreator.DeselectAllMineralGroups(unselectBoreholeProjectId, unselectBoreholeBoreholeId));
                        break;
                    }

                    break;

                case ShowSpectralClassificationMessage.Type:
                    var showSpectralClassificationMessage = message.To<ShowSpectralClassificationMessage>();
                    var boreholeId = showSpectralClassificationMessage.BoreholeId;
                    var projectId = showSpectralClassificationMessage.ProjectId;

                    // Both ids are required. A message missing either one is ignored.
                    if (boreholeId == null || projectId == null)
                    {
                        break;
                    }

                    var projectState = AppStateSelectors.GetProject(store.State, projectId);
                    var boreholeState = AppStateSelectors.GetBorehole(store.State, projectId, boreholeId);
                    var projectSpectralClassificationState = projectState.SpectralClassification;
                    var boreholeSpectralClassificationState = boreholeState.SpectralClassification;
                    if (showSpectralClassificationMessage.IsSpectralClassificationActive)
                    {
                        // Fetching is skipped only when this client holds the project mineral lock
                        // or the borehole lock and there are also unsaved mappings. For example,
                        // holding the borehole lock with two unsaved mappings means no fetch.
                        // Holding no lock means a fetch even with unsaved mappings.
                        if ((projectSpectralClassificationState.MineralLock?.Object?.IsMine != true &&
                             boreholeSpectralClassificationState.BoreholeLock?.Object?.IsMine != true) ||
                            !boreholeSpectralClassificationState.UnsavedMineralClassMappings.Object.Any())
                        {
                            store.Dispatch(
                                ActionCreator.FetchClassificationMappingsForBorehole(projectId, boreholeId));
                        }

                        // Fresh mappings with editable entries but no selected filter dispatch a
                        // message that this middleware handles itself below, where a filter is
                        // chosen.
                        if (boreholeSpectralClassificationState.ClassificationMappings.IsFresh() &&
                            boreholeSpectralClassificationState.EditableMineralClassMappings.Object.HasItems() &&
                            boreholeSpectralClassificationState.SelectedSpectralClassificationFilter.Object == null)
                        {
                            store.Dispatch(
                                new SelecteMineralFilterIfEditableMineralIsCreatedAndSelectedMineralIsNull(projectId,
                                    boreholeId));
                        }

                        break;
                    }

                    // Turning classification off deselects every mineral group for the borehole.
                    store.Dispatch(ActionCreator.DeselectAllMineralGroups(projectId, boreholeId));
                    break;

                case BoxDownloadJobCompleted.Type:
                    var boxDownloadCompletedMessage = message.To<BoxDownloadJobCompleted>();
                    // Only finished spectral data downloads for a class group count. Other job
                    // types, or a job whose status is not Done, fall through without a dispatch.
                    var downloadSpectralDataForClassGroup = boxDownloadCompletedMessage.Job as DownloadSpectralDataForClassGroup;
                    if (downloadSpectralDataForClassGroup != null && downloadSpectralDataForClassGroup.Status == JobStatus.Done)
                    {
                        var downloadBoreholeId = boxDownloadCompletedMessage.BoreholeId;
                        var project = boxDownloadCompletedMessage.ProjectId;
                        // The borehole is looked up by id alone. If the borehole or its
                        // classification state is missing, the filter is null and nothing is
                        // dispatched.
                        var selectedSpectralFilter = AppStateSelectors.GetBoreholeState(store.State, downloadBoreholeId)?.SpectralClassification?.SelectedSpectralClassificationFilter.Object;
                        if (selectedSpectralFilter != null)
                        {
                            store.Dispatch(ActionCreator.ConfigureMineralClassMappingsLibraryData(project, downloadBoreholeId, selectedSpectralFilter));
                        }
                    }

                    break;

                case FetchClassificationMappingsForBoreholeSuccess.Type:
                    var fetchClassificationMappingsForBoreholeSuccess =
                        message.To<FetchClassificationMappingsForBoreholeSuccess>();
                    // Fetched mappings become editable mappings. The matching success message
                    // returns to this middleware under the
                    // CreateEditableMineralClassMappingsSuccess case.
                    store.Dispatch(
                        ActionCreator.CreateEditableMineralClassMappings(
                            fetchClassificationMappingsForBoreholeSuccess.ProjectId,
                            fetchClassificationMappingsForBoreholeSuccess.BoreholeId,
                            fetchClassificationMappingsForBoreholeSuccess.ClassificationMappings));
                    break;

                case ApplyClassificationMappingsMessage.Type:
                    var applyClassificationMappingsMessage = message.To<ApplyClassificationMappingsMessage>();
                    // Applied mappings take the same route as fetched ones, so both end in the
                    // filter selection case.
                    store.Dispatch(
                        ActionCreator.CreateEditableMineralClassMappings(
                            applyClassificationMappingsMessage.ProjectId,
                            applyClassificationMappingsMessage.BoreholeId,
                            applyClassificationMappingsMessage.ClassificationMappings));
                    break;

                case SelecteMineralFilterIfEditableMineralIsCreatedAndSelectedMineralIsNull.Type:
                case CreateEditableMineralClassMappingsSuccess.Type:
                    // Both message types carry their ids through IProjectSpecific and
                    // IBoreholeSpecific rather than a concrete message class.
                    var projectSpecific = message as IProjectSpecific;
                    var boreholeSpecific = message as IBoreholeSpecific;
                    var projectIdForSelecteMineralFilterIfEditableMineralIsCreated = projectSpecific.ProjectId;
                    var boreholeIdForSelecteMineralFilterIfEditableMineralIsCreated = boreholeSpecific.BoreholeId;
                    var projectStateForSelecteMineralFilterIfEditableMineralIsCreated = AppStateSelectors.GetProject(store.State, projectIdForSelecteMineralFilterIfEditableMineralIsCreated);
                    var boreholeStateForSelecteMineralFilterIfEditableMineralIsCreated = AppStateSelectors.GetBoreholeState(store.State, boreholeIdForSelecteMineralFilterIfEditableMineralIsCreated);
                    // With no borehole state there is nothing to select a filter for, and even the
                    // project minerals update is skipped.
                    if (boreholeStateForSelecteMineralFilterIfEditableMineralIsCreated == null)
                        break;
                    SpectralClassificationState boreholeSpectralClassificationStateForSelecteMineralFilterIfEditableMineralIsCreated = boreholeStateForSelecteMineralFilterIfEditableMineralIsCreated.SpectralClassification;
                    SpectralClassificationFilter selectedSpectralClassificationFilterForSelecteMineralFilterIfEditableMineralIsCreated = null;
                    // Filter priority: the project's selected filter, only while project spectral
                    // classification is being edited; then the borehole's selected filter; then
                    // the first key of the editable mappings. For example, with no project or
                    // borehole selection and editable keys A and B, A is selected.
                    if (store.State.NavigationState.CurrentlyEditing == NavigationState.EditingState.ProjectSpectralClassification)
                    {
                        selectedSpectralClassificationFilterForSelecteMineralFilterIfEditableMineralIsCreated =
                            projectStateForSelecteMineralFilterIfEditableMineralIsCreated
                                ?.SpectralClassification
                                ?.SelectedSpectralClassificationFilter?.Object;
                    }

                    if (selectedSpectralClassificationFilterForSelecteMineralFilterIfEditableMineralIsCreated == null)
                    {
                        selectedSpectralClassificationFilterForSelecteMineralFilterIfEditableMineralIsCreated = boreholeSpectralClassificationStateForSelecteMineralFilterIfEditableMineralIsCreated.SelectedSpectralClassificationFilter.Object;
                    }

                    if (selectedSpectralClassificationFilterForSelecteMineralFilterIfEditableMineralIsCreated == null)
                    {
                        // The fallback takes the first key in the editable mappings' enumeration
                        // order. It is null when the mappings object or its keys are empty.
                        selectedSpectralClassificationFilterForSelecteMineralFilterIfEditableMineralIsCreated = boreholeSpectralClassificationStateForSelecteMineralFilterIfEditableMineralIsCreated.EditableMineralClassMappings.Object?.Keys.FirstOrDefault();
                    }

                    // When no filter can be found, the selection is left unchanged, but the update
                    // below still runs.
                    if (selectedSpectralClassificationFilterForSelecteMineralFilterIfEditableMineralIsCreated != null)
                    {
                        store.Dispatch(ActionCreator.ChangeSelectedMineralFilterAction(projectIdForSelecteMineralFilterIfEditableMineralIsCreated, boreholeIdForSelecteMineralFilterIfEditableMineralIsCreated, selectedSpectralClassificationFilterForSelecteMineralFilterIfEditableMineralIsCreated));
                    }

                    // Dispatched whether or not a filter was chosen. Its success message is one of
                    // the types handled further down, which can lead on to requesting unsaved
                    // mappings.
                    store.Dispatch(ActionCreator.UpdateEditableMineralClassMappingsFromProjectMinerals(projectIdForSelecteMineralFilterIfEditableMineralIsCreated, boreholeIdForSelecteMineralFilterIfEditableMineralIsCreated));
                    break;

                case ColourizeProjectSpectralClassificationSuccess.Type:
                    var colourizeProjectSpectralClassificationSuccess = message.To<ColourizeProjectSpectralClassificationSuccess>();
                    var projectIdForColourProjectSpectralClassificationSuccess = colourizeProjectSpectralClassificationSuccess.ProjectId;
                    var projectForColourProjectSpectralClassificationSuccess = AppStateSelectors.GetProject(store.State, projectIdForColourProjectSpectralClassificationSuccess);
                    // Each borehole of the project has its editable mappings refreshed from the
                    // newly coloured project minerals, one dispatch per borehole.
                    foreach (var borehole in projectForColourProjectSpectralClassificationSuccess.Boreholes.Values)
                    {
                        store.Dispatch(ActionCreator.UpdateEditableMineralClassMappingsFromProjectMinerals(projectIdForColourProjectSpectralClassificationSuccess, borehole._id));
                    }

                    break;
                case SaveProjectUsedMineralGroupsSuccess.Type:
                    var saveProjectUsedMineralGroupsSuccess = message.To<SaveProjectUsedMineralGroupsSuccess>();
                    var projectIdForSaveProjectUsedMineralGroupsSuccess = saveProjectUsedMineralGroupsSuccess.ProjectId;
                    var projectForSaveProjectUsedMineralGroupsSuccess = AppStateSelectors.GetProject(store.State, projectIdForSaveProjectUsedMineralGroupsSuccess);
                    // Saved project mineral groups are pushed into every borehole's editable
                    // mappings in the same way.
                    foreach (var borehole in projectForSaveProjectUsedMineralGroupsSuccess.Boreholes.Values)
                    {
                        store.Dispatch(ActionCreator.UpdateEditableMineralClassMappingsFromProjectMinerals(projectIdForSaveProjectUsedMineralGroupsSuccess, borehole._id));
                    }
                    break;

                case DeleteEditedProjectMineralSpectralClassificationSuccess.Type:
                    // This case reuses the locals declared under
                    // ColourizeProjectSpectralClassificationSuccess, because all switch sections
                    // share one scope. Here they are only assigned.
                    projectIdForColourProjectSpectralClassificationSuccess = ((IProjectSpecific)message).ProjectId;
                    projectForColourProjectSpectralClassificationSuccess = AppStateSelectors.GetProject(store.State, projectIdForColourProjectSpectralClassificationSuccess);
                    foreach (var borehole in projectForColourProjectSpectralClassificationSuccess.Boreholes.Values)
                    {
                        store.Dispatch(ActionCreator.UpdateEditableMineralClassMappingsFromProjectMinerals(projectIdForColourProjectSpectralClassificationSuccess, borehole._id));
                    }

                    break;
                case FetchProjectMineralGroupsSuccess.Type:
                    // Fetched project mineral groups also refresh every borehole's editable
                    // mappings, using the same shared locals.
                    projectIdForColourProjectSpectralClassificationSuccess = ((IProjectSpecific)message).ProjectId;
                    projectForColourProjectSpectralClassificationSuccess = AppStateSelectors.GetProject(store.State, projectIdForColourProjectSpectralClassificationSuccess);
                    foreach (var borehole in projectForColourProjectSpectralClassificationSuccess.Boreholes.Values)
                    {
                        store.Dispatch(ActionCreator.UpdateEditableMineralClassMappingsFromProjectMinerals(projectIdForColourProjectSpectralClassificationSuccess, borehole._id));
                    }

                    break;
                case SaveMineralGroupSuccess.Type:
                case UserChangedMineralGroup.Type:
                case MoveMineralGroupsToClassification.Type:
                case SaveClassificationMappingChangesSuccess.Type:
                case MoveSelectedClassNumbersToMineralLegend.Type:
                case RemoveMineralGroupFromClassification.Type:
                case UpdateEditableMineralClassMappingsFromProjectMineralsSuccess.Type:
                case RemoveEmptyMineralGroupsMessage.Type:
                case MoveHyperspectralSeriesToMineralGroupSuccess.Type:
                case TransferAllClassesInMineralGroupsIntoMineralGroupSuccess.Type:
                    // Each of these message types is read through the id interfaces. A message
                    // lacking either id ends the case early.
                    var projectIdForSaveMineralGroupSuccess = (message as IProjectSpecific)?.ProjectId;
                    var boreholeIdForSaveMineralGroupSuccess = (message as IBoreholeSpecific)?.BoreholeId;
                    if (projectIdForSaveMineralGroupSuccess == null || boreholeIdForSaveMineralGroupSuccess == null)
                        break;
                    var spectralClassificationForSaveMineralGroupSuccess = AppStateSelectors.GetBoreholeState(store.State, boreholeIdForSaveMineralGroupSuccess)?.SpectralClassification;
                    // Without a selected filter there is no range of mappings to check, so no
                    // unsaved mappings are requested and the save handling below is not reached.
                    if (spectralClassificationForSaveMineralGroupSuccess?.SelectedSpectralClassificationFilter.Object == null)
                        break;

                    // Takes the editable mappings for the selected filter. Unsaved mappings are
                    // requested only when that range has at least one entry.
                    var editableMineralClassMappingForSaveMineralGroupSuccess = spectralClassificationForSaveMineralGroupSuccess.EditableMineralClassMappings.Object?.GetRange(spectralClassificationForSaveMineralGroupSuccess.SelectedSpectralClassificationFilter.Object);
                    if (editableMineralClassMappingForSaveMineralGroupSuccess != null && editableMineralClassMappingForSaveMineralGroupSuccess.Count > 0)
                    {
                        store.Dispatch(ActionCreator.GetUnsavedMineralClassMappings(projectIdForSaveMineralGroupSuccess, boreholeIdForSaveMineralGroupSuccess));
                    }

                    // Reached for every type in this group that passed the checks above, but
                    // HandleClassificationSave acts only on
                    // SaveClassificationMappingChangesSuccess. A save success without ids or a
                    // selected filter therefore schedules no status fetch.
                    HandleClassificationSave(store, next, message);
                    break;

                case SelectBoreholeMessage.Type:

                    var state = store.State;
                    // Runs only when a project is open and project spectral classification is
                    // being edited. In other modes, selecting a borehole dispatches nothing here.
                    if (state.NavigationState.ProjectId != null && state.NavigationState.CurrentlyEditing == NavigationState.EditingState.ProjectSpectralClassification)
                    {
                        var selectBoreholeMessage =
                            message.To<SelectBoreholeMessage>();
                        var selectBoreholeMessageProjectId = state.NavigationState.ProjectId;
                        var selectBoreholeMessageProjectState = AppStateSelectors.GetProject(state, selectBoreholeMessageProjectId);
                        var selectBoreholeMessageBoreholeState = AppStateSelectors.GetBorehole(state, selectBoreholeMessageProjectId, selectBoreholeMessage.BoreholeId);
                        if (selectBoreholeMessageBoreholeState != null)
                        {
                            var editableMineralClassMappings = selectBoreholeMessageBoreholeState.SpectralClassification.EditableMineralClassMappings.Object;
                            var selectedSpectralClassificationFilter = selectBoreholeMessageProjectState.SpectralClassification.SelectedSpectralClassificationFilter.Object;
                            // The project's selected filter must already be a key of the
                            // borehole's editable mappings. Otherwise the project minerals have no
                            // filter in this borehole to map onto.
                            if (editableMineralClassMappings != null && selectedSpectralClassificationFilter != null && editableMineralClassMappings.Keys.Contains(selectedSpectralClassificationFilter))
                            {
                                var selectedMinerals = selectBoreholeMessageProjectState.SpectralClassification.SelectedMinerals.Object;
                                if (selectedMinerals != null)
                                {
                                    // Carries the project's selected minerals over to the newly
                                    // selected borehole's mineral groups under the project's
                                    // filter.
                                    store.Dispatch(new SelectMineralGroupsFromProjectMinerals(selectBoreholeMessageProjectId, selectBoreholeMessage.BoreholeId, selectedSpectralClassificationFilter, selectedMinerals));
                                }
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Debounces the product status fetch after mapping saves. Each save disposes any pending
        /// timer and starts a new one, so saves at 0 s and 4 s give one fetch at about 14 s.
        /// </summary>
        private void HandleClassificationSave(IStore<AppState> store, System.Action<Redux.Message> next, Redux.Message message)
        {
            switch (message.MessageType)
            {
                case SaveClassificationMappingChangesSuccess.Type:
                    var projectId = (message as IProjectSpecific)?.ProjectId;
                    if (projectId != null)
                    {
                        lock (_timerLock)
                        {
                            _timer?.Dispose();
                            // The System.Threading.Timer callback runs on a thread pool thread, so
                            // this dispatch happens off the thread that handled the save.
                            _timer = new Timer((state) =>
                                    {
                                        // The projectId captured here is the one from the latest
                                        // save; a project saved earlier whose timer was disposed
                                        // gets no fetch of its own.
                                        store.Dispatch(
                                            Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
                                                .ActionCreator
                                                .FetchProjectSpectralClassificationProductStatus(projectId, true));
                                    },
                                    null,
                                    10000,
                                    Timeout.Infinite);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// No setup is needed; all work happens in Handle as messages arrive.
        /// </summary>
        public void Initialize(IStore<AppState> store)
        {
        }
    }
}
