/*
 * Reacts to project spectral classification messages by dispatching follow-up actions through the
 * store, then hands the original message to next. Saved, fetched or deleted mineral groups are
 * converted to an editable form. Conversion success, undo, redo, discards, colour assignment and
 * unsaved-mapping results lead to colour-conflict handling, a pending-edit request and recolouring
 * for that project. Borehole fetch results, success or failure, become borehole chain actions, but
 * only while this same project's spectral classification is being edited.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Chains;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
using static Mitatix.App.Common.Components.NavigationState;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification
{
    /// <summary>
    /// Keeps no state of its own; each decision comes from the incoming message and the store's
    /// current navigation state.
    /// </summary>
    public class ProjectSpectralClassificationMiddleware : IMiddleware<AppState>
    {
        /// <summary>
        /// Case labels compare the simple type name held in MessageType, not the type itself. All
        /// follow-ups are dispatched before the original message is handed to next.
        /// </summary>
        public void Handle(IStore<AppState> store, System.Action<Message> next, Message message)
        {   
            switch(message.MessageType)
            {
                // These three success messages each carry a project id and its mineral groups, and
                // each becomes the same conversion request;
                // ConvertUsedMineralGroupsToEditableSuccess is handled by the group below.
                case nameof(SaveProjectUsedMineralGroupsSuccess):
                    var saveProjectUsedMineralGroupsSuccess = message.To<Actions.SaveProjectUsedMineralGroupsSuccess>();
                    store.Dispatch(new ConvertUsedMineralGroupsToEditable(
                        saveProjectUsedMineralGroupsSuccess.ProjectId,
                        saveProjectUsedMineralGroupsSuccess.MineralGroups));
                    break;     
                case nameof(FetchProjectMineralGroupsSuccess):
                    var fmgs = message.To<Actions.FetchProjectMineralGroupsSuccess>();
                    store.Dispatch(new ConvertUsedMineralGroupsToEditable(
                        fmgs.ProjectId,
                        fmgs.MineralGroups));
                    break;
                case nameof(DeleteEditedProjectMineralSpectralClassificationSuccess):
                    var delProjectMineralsSuccess = message.To<DeleteEditedProjectMineralSpectralClassificationSuccess>();
                    store.Dispatch(new ConvertUsedMineralGroupsToEditable(
                        delProjectMineralsSuccess.ProjectId,
                        delProjectMineralsSuccess.MineralGroups));
                    break;   
                case nameof(DiscardLocalProjectSpectralClassificationSuccess):
                case nameof(AutoAssignColoursSuccess):
                case nameof(ConvertUsedMineralGroupsToEditableSuccess):
                case nameof(UndoUsedMineralGroupsChangeMessage):
                case nameof(RedoUsedMineralGroupsChangeMessage):
                case nameof(GetUnsavedMineralClassMappingsSuccess):
                    // All six messages (and FetchClassificationMappingsForBoreholeSuccess, which
                    // jumps here) must implement IProjectSpecific; the "as" cast gives null
                    // otherwise and reading ProjectId then throws.
                    var projectSpecific = message as IProjectSpecific;
                    // The three actions are dispatched in sequence, so colourizing is requested
                    // only after the conflict and pending-edit requests have been issued.
                    store.Dispatch(new ApplyColourConflicts(projectSpecific.ProjectId));
                    store.Dispatch(ActionCreator.GetProjectSpectralClassificationPendingEdits(projectSpecific.ProjectId));
                    store.Dispatch(ActionCreator.ColourizeProjectSpectralClassification(projectSpecific.ProjectId));
                    break;
                case nameof(ProjectMineralSpectralClassificationBoreholeLoadingDoneMessage):
                    var projSpecificMessage = message as IProjectSpecific;
                    // Passes false as the second argument, whereas the mineral move and series
                    // reassignment cases below pass true.
                    store.Dispatch(new GetAvailableSpectralFiltersForSelectedBoreholes(projSpecificMessage.ProjectId,false));
                    break;   
                
                case nameof(ApplyColourConflictsSuccess):
                    var applyColourPayload = message as IProjectSpecific;
                    // Colourizing is requested here as well as in the group above, once conflict
                    // application has succeeded.
                    store.Dispatch(ActionCreator.ColourizeProjectSpectralClassification(applyColourPayload.ProjectId));
                    break;     
                case nameof(FetchAllBoxLibraryInfoForBoxSuccess):
                case nameof(FetchBoreholeDetailsSuccess):
                case nameof(FetchBoxClassGroupsSuccess):
                case nameof(FetchClassificationMappingsForBoreholeSuccess):
                    {
                        var state = store.State;
                        // Both ids are read by property name, taken from
                        // FetchAllBoxLibraryInfoForBoxSuccess via nameof, so this lookup is shared
                        // by all four messages.
                        var projectId = message.GetPropertyValue<string>(nameof(FetchAllBoxLibraryInfoForBoxSuccess.ProjectId));
                        var boreholeId = message.GetPropertyValue<string>(nameof(FetchAllBoxLibraryInfoForBoxSuccess.BoreholeId));
                        // A null id, another project open in navigation or any other editing state
                        // skips the chain load. For example, a borehole result for project A while
                        // project B is open dispatches nothing here, though the message still goes
                        // on to next.
                        if(projectId != null && boreholeId != null && state.NavigationState.ProjectId == projectId &&
                        state.NavigationState.CurrentlyEditing == EditingState.ProjectSpectralClassification)
                        {                        
                            store.Dispatch(ActionCreator.LoadBoreholeChain(projectId, boreholeId));
                        }
                    }
                    // Fetched mappings (a discard's among them) leave the borehole nothing unsaved,
                    // so the project's pending edits are recomputed as after
                    // GetUnsavedMineralClassMappingsSuccess.
                    if (message.MessageType == nameof(FetchClassificationMappingsForBoreholeSuccess))
                        goto case nameof(GetUnsavedMineralClassMappingsSuccess);
                    break;
                case nameof(FetchAllBoxLibraryInfoForBoxFailure):
                case nameof(FetchClassificationMappingsForBoreholeFailure):
                case nameof(FetchBoxesFailed):
                case nameof(FetchBoxClassGroupsFailed):
                    {
                        var state = store.State;
                        var projectId = message.GetPropertyValue<string>(nameof(FetchAllBoxLibraryInfoForBoxSuccess.ProjectId));
                        var boreholeId = message.GetPropertyValue<string>(nameof(FetchAllBoxLibraryInfoForBoxSuccess.BoreholeId));
                        var exception = message.GetPropertyValue<System.Exception>(nameof(FetchAllBoxLibraryInfoForBoxFailure.Exception));
                        // Unlike the success block, the exception must also be non-null, or no
                        // LoadBoreholeChainFailure is dispatched.
                        if(projectId != null && boreholeId != null && exception != null && state.NavigationState.ProjectId == projectId &&
                        state.NavigationState.CurrentlyEditing == EditingState.ProjectSpectralClassification)
                        {                            
                            store.Dispatch(new LoadBoreholeChainFailure(projectId, boreholeId, exception));
                        }
                    }
                    break;
                case nameof(MassMoveMineralsSuccess):
                case nameof(ReassignSelectedSeriesSuccess):
                    var isSelSer = message as IProjectSpecific;
                    // Project minerals are refreshed from the edited boreholes before the spectral
                    // filter request is issued.
                    store.Dispatch(ActionCreator.UpdateProjectMineralsFromEditedBoreholes(isSelSer.ProjectId));
                    store.Dispatch(new GetAvailableSpectralFiltersForSelectedBoreholes(isSelSer.ProjectId, true));
                break;
                case nameof(ProjectSaveMineralGroupSuccess):
                    var rssa = message.To<ProjectSaveMineralGroupSuccess>();
                    // The saved mineral group feeds a series reassignment for the same project; a
                    // ReassignSelectedSeriesSuccess is handled by the case above.
                    store.Dispatch(ActionCreator.ReassignSelectedSeries(rssa.ProjectId, rssa.MineralGroup));
                break;
                
                case nameof(FetchProjectSpectralClassificationProductStatusSuccess):
                    var productStatusMessage = message.To<FetchProjectSpectralClassificationProductStatusSuccess>();
                    store.Dispatch(ActionCreator.FillEditableUsedMineralGroupModelWithProductInfo(productStatusMessage.ProjectId, productStatusMessage.ProductStatus));
                    break;
            }
            // Reached for every message that gets through the switch without throwing, whether a
            // case matched or not.
            next.Invoke(message);
        }
        
        /// <summary>
        /// Nothing to set up, since Handle keeps no state between calls.
        /// </summary>
        public void Initialize(IStore<AppState> store)
        {
        }
    }
}
