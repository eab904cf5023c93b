/*
 * Holds the state of the project spectral classification screen as a set of UpdateObject slots,
 * and folds each incoming message into it through the static Reduce method. Reduce compares
 * message.MessageType with the nameof of each message class. It then reads the payload with To or
 * as, and calls Start, Success, Failure, Stop or the memento calls on the matching slot. The state
 * is changed in place and the same reference is returned, so callers see changes through the
 * slots, not through a new state object. Several message families share one slot, such as the
 * lock, mineral group and editable grid messages. For these, the order in which an action sends
 * Started, Success, Done and Failure decides what the slot holds last.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification
{
    #region State
    /// <summary>
    /// Every slot is a get-only property created with the instance, so Reduce changes the contents
    /// of a slot object and never swaps the slot itself for another one.
    /// </summary>
    public class ProjectSpectralClassificationState
    {
        /// <summary>
        /// Names which dialog is open, if any. Dialog holds a single value, so opening one dialog
        /// replaces whichever was shown before, and None stands for no dialog.
        /// </summary>
        public enum ProjectMineralDialog
        {
            None,
            ProjectLock,
            GenerateProduct,
            PendingEditsAndContinueToProjectSelection,
            PendingEditsAndContinueToBoreholeSelection,
            AdvancedBoreholeFilter,
            InactivityDetected,
            LockWasLost,
            MassMove,
        }
        #endregion
        #region Reduce

        /// <summary>
        /// Message types that match no case reach the final return and leave the state as it was.
        /// Matching uses the string from nameof, so a message's MessageType must equal the exact
        /// class name in its case label for that case to run. Stacked labels with no code between
        /// them share one body.
        /// </summary>
        public static ProjectSpectralClassificationState Reduce(ProjectSpectralClassificationState state, Message message)
        {
            switch (message.MessageType)
            {
                // Server Lock
                case nameof(RefreshProjectMineralLockInBackgroundStarted):
                    {
                        // A background refresh records BackgroundFetch, while an explicit lock
                        // fetch below records Fetch. The same lock slot can therefore show which
                        // of the two kinds of request is running.
                        state.MineralLock.Start(UpdateActivity.BackgroundFetch);
                    }
                    break;

                case nameof(LockProjectMineralLockStarted):
                    //because of deferral it does not matter if lock or unlock
                case nameof(UnlockProjectMineralLockStarted):
                    {
                        // Lock and unlock both start the lock slot with a Save activity, whichever
                        // of the two was sent.
                        state.MineralLock.Start(UpdateActivity.Save);
                    }
                    break;

                case nameof(FetchProjectMineralLockStarted):
                    {
                        state.MineralLock.Start(UpdateActivity.Fetch);
                    }
                    break;

                // All three successes are read as ProjectMineralLockSuccess and store the returned
                // lock. They copy IsMine into MineralLockShouldBeMine only when it is exactly
                // true; false or null leave the earlier value in place. For example, after a lock
                // success has set it to true, a later fetch returning IsMine false updates
                // MineralLock but keeps MineralLockShouldBeMine true.
                case nameof(RefreshProjectMineralLockInBackgroundSuccess):
                case nameof(UnlockProjectMineralLockSuccess):
                case nameof(FetchProjectMineralLockSuccess):
                    {
                        var stateAction = message.To<ProjectMineralLockSuccess>();

                        state.MineralLock.Success(stateAction.ProjectLock);
                        if (stateAction.ProjectLock.IsMine == true)
                        {
                            state.MineralLockShouldBeMine.Success(stateAction.ProjectLock.IsMine);
                        }
                    }
                    break;

                // An explicit lock success copies IsMine into MineralLockShouldBeMine whatever its
                // value, false and null included. It is the only case in Reduce that can move that
                // slot away from true.
                case nameof(LockProjectMineralLockSuccess):
                    {
                        var stateAction = message.To<ProjectMineralLockSuccess>();
                        state.MineralLock.Success(stateAction.ProjectLock);
                        state.MineralLockShouldBeMine.Success(stateAction.ProjectLock.IsMine);
                    }
                    break;

                // The failures of all four lock operations share this branch and are read as
                // ProjectMineralLockFailed. The lock slot stores only the exception, with nothing
                // saying which of the four operations raised it.
                case nameof(FetchProjectMineralLockFailed):
                case nameof(LockProjectMineralLockFailed):
                case nameof(UnlockProjectMineralLockFailed):
                case nameof(RefreshProjectMineralLockInBackgroundFailed):
                    {
                        state.MineralLock.Failure(message.To<ProjectMineralLockFailed>().Exception);
                        break;
                    }

                    #region Dialog

                // The fixed Show cases below each write one enum value into the single Dialog
                // slot. A second Show before CloseProjectMineralDialog simply replaces the first.
                case nameof(ShowProjectMineralProductGenerationDialog):
                    {
                        state.Dialog.Success(ProjectMineralDialog.GenerateProduct);
                        break;
                    }
                case nameof(ShowProjectEditingRightsDialog):
                    {
                        state.Dialog.Success(ProjectMineralDialog.ProjectLock);
                        break;
                    }
                case nameof(ShowProjectMineralDialog):
                    {
                        // Unlike the fixed cases around it, this case takes any
                        // ProjectMineralDialog value from the message. Passing None here has the
                        // same effect as CloseProjectMineralDialog.
                        state.Dialog.Success(message.To<ShowProjectMineralDialog>().DialogOption);
                        break;
                    }
                case nameof(ShowMassMoveMineralsDialog):
                    {
                        state.Dialog.Success(ProjectMineralDialog.MassMove);
                        break;
                    }
                case nameof(CloseProjectMineralDialog):
                    {
                        state.Dialog.Success(ProjectMineralDialog.None);
                        break;
                    }


                #endregion
                #region ProductStatus

                // ProductStatus
                case nameof(FetchProjectSpectralClassificationProductStatusStarted):
                    {
                        // Product status uses the Started, Success and Failure messages on
                        // ProductStatus. There is no Done case, so Reduce never calls Stop on this
                        // slot.
                        state.ProductStatus.Start(UpdateActivity.Fetch);
                        break;
                    }

                case nameof(FetchProjectSpectralClassificationProductStatusSuccess):
                    {
                        var stateAction = message.To<FetchProjectSpectralClassificationProductStatusSuccess>();
                        state.ProductStatus.Success(stateAction.ProductStatus);
                        break;
                    }

                case nameof(FetchProjectSpectralClassificationProductStatusFailed):
                    {
                        var stateAction = message.To<FetchProjectSpectralClassificationProductStatusFailed>();
                        state.ProductStatus.Failure(stateAction.Exception);
                        break;
                    }
                case nameof(StartProjectMineralProductGenerationStarted):
                    {
                        // Starting product generation is tracked on GeneratingBoreholes with a
                        // Fetch activity. On success the slot stores the message's list of
                        // strings.
                        state.GeneratingBoreholes.Start(UpdateActivity.Fetch);
                        break;
                    }

                case nameof(StartProjectMineralProductGenerationSuccess):
                    {
                        var stateAction = message.To<StartProjectMineralProductGenerationSuccess>();
                        state.GeneratingBoreholes.Success(stateAction.GeneratingBoreholes);
                        break;
                    }

                case nameof(StartProjectMineralProductGenerationFailure):
                    {
                        var stateAction = message.To<StartProjectMineralProductGenerationFailure>();
                        state.GeneratingBoreholes.Failure(stateAction.Exception);
                        break;
                    }
                case nameof(ClearStartedProductGenerationMessage):
                    {
                        // A bare null would not show which Success overload to call, so the cast
                        // selects the one taking a Cachable of the list. The slot then receives a
                        // null Cachable in place of a list.
                        state.GeneratingBoreholes.Success((Cachable<List<string>>)null);
                        break;
                    }

                    #endregion
                    #region Save

                // Pending Edits messages
                case nameof(SaveProjectSpectralClassificationPendingEditsStarted):
                    {
                        state.Saving.Start(UpdateActivity.Save);
                        break;
                    }
                case nameof(SaveProjectSpectralClassificationPendingEditsSuccess):
                    {
                        // Saving carries no data; the fresh object passed here only marks that the
                        // save succeeded. SavingSpectralClassification below uses the same
                        // pattern.
                        state.Saving.Success(new object());
                        break;
                    }
                case nameof(SaveProjectSpectralClassificationPendingEditsFailure):
                    {
                        var stateAction = message.To<SaveProjectSpectralClassificationPendingEditsFailure>();
                        state.Saving.Failure(stateAction.Exception);
                        break;
                    }

                // Save Project Mineral Spectral Classification
                case nameof(SaveProjectMineralSpectralClassificationStarted):
                    {
                        // Saving the spectral classification has its own slot, separate from
                        // Saving, so the two saves can run and fail independently in the state.
                        state.SavingSpectralClassification.Start(UpdateActivity.Save);
                        break;
                    }

                case nameof(SaveProjectMineralSpectralClassificationSuccess):
                    {
                        state.SavingSpectralClassification.Success(new object());
                        break;
                    }

                case nameof(SaveProjectMineralSpectralClassificationFailure):
                    {
                        var stateAction = message.To<SaveProjectMineralSpectralClassificationFailure>();
                        state.SavingSpectralClassification.Failure(stateAction.Exception);
                        break;
                    }

                // Mineral groups
                case nameof(SaveProjectUsedMineralGroupsSuccess):
                    {
                        var stateAction = message.To<SaveProjectUsedMineralGroupsSuccess>();
                        // Stores the returned groups together with ModifiedDate through the
                        // two-argument Success. The delete and fetch successes use the same
                        // overload.
                        state.ProjectMineralGroups.Success(stateAction.MineralGroups, stateAction.ModifiedDate);
                        break;
                    }

                case nameof(SaveProjectUsedMineralGroupsStarted):
                    {
                        state.ProjectMineralGroups.Start(UpdateActivity.Save);
                        break;
                    }
                case nameof(SaveProjectUsedMineralGroupsFailure):
                    {
                        var stateAction = message.To<SaveProjectUsedMineralGroupsFailure>();
                        state.ProjectMineralGroups.Failure(stateAction.Exception);
                        break;
                    }

                // Done is a separate message that calls Stop on the groups slot. An action that
                // sends Success without Done leaves Stop uncalled for it.
                case nameof(SaveProjectUsedMineralGroupsDone):
                    {
                        state.ProjectMineralGroups.Stop();
                        break;
                    }

                #endregion
                #region Get Pending Edits

                // Pending Edits
                case nameof(GetProjectSpectralClassificationPendingEditsSuccess):
                    {
                        var stateAction = message.To<GetProjectSpectralClassificationPendingEditsSuccess>();
                        // Only the success of reading pending edits is handled here. PendingEdits
                        // is created with an empty model passed to its constructor, and there is
                        // no Started or Failure case for it.
                        state.PendingEdits.Success(stateAction.PendingEdits);
                        break;
                    }

                #endregion
                #region Get Editable List state messages

                #region starts
                // All nine grid operations start the one EditableUsedMineralGroups slot with a
                // Fetch activity. While one of them runs, the slot does not record which operation
                // it is.
                case nameof(UpdateProjectMineralsFromEditedBoreholesStarted):
                case nameof(AutoAssignColoursStarted):
                case nameof(OrderByLockedMineralStarted):
                case nameof(OrderByMineralColorStarted):
                case nameof(OrderByConflictMineralStarted):
                case nameof(OrderByAlphabeticallyStarted):
                case nameof(OrderByNumericallyStarted):
                case nameof(ConvertUsedMineralGroupsToEditableStarted):
                case nameof(DiscardLocalProjectSpectralClassificationStarted):
                    {
                        state.EditableUsedMineralGroups.Start(UpdateActivity.Fetch);
                        break;
                    }


                #endregion
                #region successes

                // Order By
                // Success
                case nameof(OrderByLockedMineralSuccess):
                // Each of the five sort successes is read as EditableUsedMineralGroupModelSuccess,
                // stores the reordered list and then calls Backup. Because Backup comes after
                // Success, it runs with the sorted list already in the slot.
                case nameof(OrderByMineralColorSuccess):
                case nameof(OrderByConflictMineralSuccess):
                case nameof(OrderByAlphabeticallySuccess):
                case nameof(OrderByNumericallySuccess):
                    {
                        var stateAction = message.To<EditableUsedMineralGroupModelSuccess>();
                        state.EditableUsedMineralGroups.Success(stateAction.MineralGroupModels);
                        state.EditableUsedMineralGroups.Backup();
                        break;
                    }

                case nameof(AutoAssignColoursSuccess):
                // These three store the new grid list but never call Backup, unlike the sort
                // successes above and ApplyColourConflictsSuccess below.
                case nameof(ConvertUsedMineralGroupsToEditableSuccess):
                // Discard changes calls the server to get back the new gridview
                case nameof(DiscardLocalProjectSpectralClassificationSuccess):
                    {
                        var stateAction = message.To<EditableUsedMineralGroupModelSuccess>();
                        state.EditableUsedMineralGroups.Success(stateAction.MineralGroupModels);
                        break;
                    }

                case nameof(UpdateProjectMineralsFromEditedBoreholesSuccess):
                    {
                        var stateAction = message.To<EditableUsedMineralGroupModelSuccess>();
                        state.EditableUsedMineralGroups.Success(stateAction.MineralGroupModels);
                        // This is the only case in Reduce that calls ClearBackups. It runs after
                        // the rebuilt list has been stored, so any Undo or Redo that follows
                        // starts from the memento as it stands after this call.
                        state.EditableUsedMineralGroups.ClearBackups();
                        break;
                    }

                case nameof(UpdateProjectMineralsFromEditedBoreholesDone):
                    {
                        // Of all the grid operations, only this one has a Done message, and this
                        // is the only place in Reduce that calls Stop on
                        // EditableUsedMineralGroups.
                        state.EditableUsedMineralGroups.Stop();
                        break;
                    }
                #endregion

                #region failures
                // Failures of all nine grid operations, the five sorts among them, are read as
                // EditableUsedMineralGroupModelFailure. Each records its exception on the single
                // grid slot.
                case nameof(UpdateProjectMineralsFromEditedBoreholesFailure):
                case nameof(AutoAssignColoursFailure):

                case nameof(OrderByLockedMineralFailure):
                case nameof(OrderByMineralColorFailure):
                case nameof(OrderByConflictMineralFailure):
                case nameof(OrderByAlphabeticallyFailure):
                case nameof(OrderByNumericallyFailure):
                case nameof(ConvertUsedMineralGroupsToEditableFailure):
                case nameof(DiscardLocalProjectSpectralClassificationFailure):
                    {
                        var stateAction = message.To<EditableUsedMineralGroupModelFailure>();
                        state.EditableUsedMineralGroups.Failure(stateAction.Exception);
                        break;
                    }
                #endregion

                #endregion
                #region Get UsedMineralGroups
                case nameof(UndoUsedMineralGroupsChangeMessage):
                    {
                        // Undo and Redo call straight into the memento slot. They have no Started
                        // or Failure messages and change nothing else in the state.
                        state.EditableUsedMineralGroups.Undo();
                        break;
                    }
                case nameof(RedoUsedMineralGroupsChangeMessage):
                    {
                        state.EditableUsedMineralGroups.Redo();
                        break;
                    }
                #endregion

                #region one time ones

                case nameof(ApplyColourConflictsSuccess):
                    {
                        // Applying colour conflicts stores no list here. It only calls Backup on
                        // the grid slot, using whatever list the slot already holds.
                        state.EditableUsedMineralGroups.Backup();
                        break;
                    }

                #endregion

                #region Delete Edited Classification
                case nameof(DeleteEditedProjectMineralSpectralClassificationStarted):
                    {
                        // Deleting the edited classification reports on ProjectMineralGroups with
                        // a Fetch activity, whereas saving used groups uses Save. The activity is
                        // the only thing here that tells the two operations apart.
                        state.ProjectMineralGroups.Start(UpdateActivity.Fetch);
                        break;
                    }

                case nameof(DeleteEditedProjectMineralSpectralClassificationSuccess):
                    {
                        var stateAction = message.To<DeleteEditedProjectMineralSpectralClassificationSuccess>();
                        state.ProjectMineralGroups.Success(stateAction.MineralGroups, stateAction.ModifiedDate);
                        break;
                    }

                case nameof(DeleteEditedProjectMineralSpectralClassificationDone):
                    {
                        state.ProjectMineralGroups.Stop();
                        break;
                    }

                case nameof(DeleteEditedProjectMineralSpectralClassificationFailure):
                    {
                        var stateAction = message.To<DeleteEditedProjectMineralSpectralClassificationFailure>();
                        state.ProjectMineralGroups.Failure(stateAction.Exception);
                        break;
                    }
                #endregion

                #region Borehole Selection
                case nameof(ChangeBoreholeSelectionStarted):
                    {
                        // Borehole selection runs through Started, Success and Failed on
                        // SelectedBoreholes. The success Result replaces the list, which is
                        // created empty.
                        state.SelectedBoreholes.Start(UpdateActivity.Fetch);
                        break;
                    }

                case nameof(ChangeBoreholeSelectionSuccess):
                    {
                        var stateAction = message.To<ChangeBoreholeSelectionSuccess>();
                        state.SelectedBoreholes.Success(stateAction.Result);
                        break;
                    }

                case nameof(ChangeBoreholeSelectionFailed):
                    {
                        var stateAction = message.To<ChangeBoreholeSelectionFailed>();
                        state.SelectedBoreholes.Failure(stateAction.Exception);
                        break;
                    }
                #endregion

                #region Available Spectral Filters For Selected Boreholes
                case nameof(GetAvailableSpectralFiltersForSelectedBoreholesStarted):
                    {
                        // AvailableSpectralFilters has two writers, this fetch and
                        // ColourizeProjectSpectralClassificationSuccess further down. Whichever
                        // success arrives last decides the stored dictionary.
                        state.AvailableSpectralFilters.Start(UpdateActivity.Fetch);
                        break;
                    }

                case nameof(GetAvailableSpectralFiltersForSelectedBoreholesDone):
                    {
                        message.To<GetAvailableSpectralFiltersForSelectedBoreholesDone>();
                        // Done is separate from Success here as well, and calls Stop on the
                        // filters slot.
                        state.AvailableSpectralFilters.Stop();
                        break;
                    }

                case nameof(GetAvailableSpectralFiltersForSelectedBoreholesSuccess):
                    {
                        var stateAction = message.To<GetAvailableSpectralFiltersForSelectedBoreholesSuccess>();
                        state.AvailableSpectralFilters.Success(stateAction.Result);
                        break;
                    }

                case nameof(GetAvailableSpectralFiltersForSelectedBoreholesFailure):
                    {
                        var stateAction = message.To<GetAvailableSpectralFiltersForSelectedBoreholesFailure>();
                        state.AvailableSpectralFilters.Failure(stateAction.Exception);
                        break;
                    }
                #endregion

                #region Selected Spectral Classification Filter
                case nameof(ChangeSelectedProjectSpectralClassificationFilterStarted):
                    {
                        // Changing the selected filter is tracked as a Fetch activity. The success
                        // stores the message's Filter, and the failure stores its exception.
                        state.SelectedSpectralClassificationFilter.Start(UpdateActivity.Fetch);
                        break;
                    }

                case nameof(ChangeSelectedProjectSpectralClassificationFilterSuccess):
                    {
                        var stateAction = message.To<ChangeSelectedProjectSpectralClassificationFilterSuccess>();
                        state.SelectedSpectralClassificationFilter.Success(stateAction.Filter);
                        break;
                    }

                case nameof(ChangeSelectedProjectSpectralClassificationFilterFailure):
                    {
                        var stateAction = message.To<ChangeSelectedProjectSpectralClassificationFilterFailure>();
                        state.SelectedSpectralClassificationFilter.Failure(stateAction.Exception);
                        break;
                    }
                #endregion

                case nameof(FetchProjectMineralGroupsStarted):
                    {
                        state.ProjectMineralGroups.Start(UpdateActivity.Fetch);
                        // The group fetch cases return state directly instead of breaking, with
                        // the same effect as reaching the final return.
                        return state;
                    }
                case nameof(FetchProjectMineralGroupsSuccess):
                    {
                        // The as operator gives null unless the message object is itself a
                        // FetchProjectMineralGroupsSuccess. This case therefore needs the concrete
                        // instance, not merely one that To can convert.
                        var stateAction = message as FetchProjectMineralGroupsSuccess;
                        state.ProjectMineralGroups.Success(stateAction.MineralGroups, stateAction.ModifiedDate);
                        return state;
                    }
                case nameof(FetchProjectMineralGroupsDone):
                    {
                        state.ProjectMineralGroups.Stop();
                        return state;
                    }
                case nameof(FetchProjectMineralGroupsFailure):
                    {
                        var stateAction = message.To<FetchProjectMineralGroupsFailure>();
                        state.ProjectMineralGroups.Failure(stateAction.Exception);
                        return state;
                    }
                    #region messages received from a Classified borehole page.
                    //saving new mineral group to server from classified borehole page
                case nameof(SaveMineralGroupSuccess):
                    {
                        var stateAction = message as SaveMineralGroupSuccess;
                        // Builds a new list from the stored groups with ToList, appends the saved
                        // group converted by ToUsedMineralGroup, and stores the result through the
                        // one-argument Success with no modified date. For example, with three
                        // groups stored, the slot then holds a fresh list of four, and the earlier
                        // list instance is left unchanged.
                        var newUsedMineralGroupList = state.ProjectMineralGroups.Object.ToList();
                        newUsedMineralGroupList.Add(stateAction.MineralGroup.ToUsedMineralGroup());
                        //the object id may not be set so add it to the list of minerals.
                        state.ProjectMineralGroups.Success(newUsedMineralGroupList);
                        return state;
                    }


                //Once the mineral group is found that messages has the index and colour already set.
                case nameof(SelectProjectClassificationMineralsMessage):
                    {
                        var stateAction = message.To<SelectProjectClassificationMineralsMessage>();
                        // The minerals arrive ready to show and are stored in SelectedMinerals
                        // exactly as given, with no Started message before them.
                        state.SelectedMinerals.Success(stateAction.Minerals);
                        break;
                    }

                #endregion
                #region Export Classification Csv
                case nameof(ExportClassificationDataAsCsvStarted):
                    {
                        state.ExportClassification.Start(UpdateActivity.Fetch);
                        break;
                    }

                case nameof(ExportClassificationDataAsCsvSuccess):
                    {
                        var stateAction = message.To<ExportClassificationDataAsCsvSuccess>();
                        // On success the export slot stores the message's Path string.
                        state.ExportClassification.Success(stateAction.Path);
                        break;
                    }

                case nameof(ExportClassificationDataAsCsvFailure):
                    {
                        var stateAction = message.To<ExportClassificationDataAsCsvFailure>();
                        state.ExportClassification.Failure(stateAction.Exception);
                        break;
                    }

                #endregion
                #region series stuff
                case nameof(SelectedSeriesChangedActionStarted):
                    {
                        // The selected hyperspectral series follows Started, Success and Failure,
                        // and the success stores the message's SelectedSeries.
                        state.SelectedHyperspectralSeries.Start(UpdateActivity.Fetch);
                        break;
                    }

                case nameof(SelectedSeriesChangedActionSuccess):
                    {
                        var stateAction = message.To<SelectedSeriesChangedActionSuccess>();
                        state.SelectedHyperspectralSeries.Success(stateAction.SelectedSeries);
                        break;
                    }

                case nameof(SelectedSeriesChangedActionFailure):
                    {
                        var stateAction = message.To<SelectedSeriesChangedActionFailure>();
                        state.SelectedHyperspectralSeries.Failure(stateAction.Exception);
                        break;
                    }

                case nameof(ReassignSelectedSeriesSuccess):
                    {
                        // A reassignment stores a new empty list rather than null, so
                        // SelectedHyperspectralSeries never holds null through this path.
                        state.SelectedHyperspectralSeries.Success(new List<ProjectHyperspectralSeries> { });
                        break;
                    }
                #endregion

                case nameof(SelectedProjectMineralPageChanged):
                    {
                        var stateAction = message.To<SelectedProjectMineralPageChanged>();
                        // The page tab and the do-not-show flag below are set in one step by
                        // Success, with no Started or Failure messages.
                        state.SelectedPageTab.Success(stateAction.Tab);
                        break;
                    }
                case nameof(DoNotShowProjectMineralUnsavedChangesMessageChanged):
                    {
                        var stateAction = message.To<DoNotShowProjectMineralUnsavedChangesMessageChanged>();
                        state.DoNotShowProjectMineralUnsavedChanges.Success(stateAction.DoNotShow);
                        break;
                    }

                #region AvailableSpectralFilters
                case nameof(ColourizeProjectSpectralClassificationSuccess):
                    {
                        var stateAction = message.To<ColourizeProjectSpectralClassificationSuccess>();
                        // Colourizing writes its own filter dictionary into
                        // AvailableSpectralFilters, replacing whatever the filter fetch stored
                        // earlier.
                        state.AvailableSpectralFilters.Success(stateAction.AvailableSpectralFilters);
                        break;
                    }

                #endregion
                #region Filter Messages
                case nameof(UpdateProjectMineralSpectralClassificationBoreholeFilterSuccess):
                    {
                        var stateAction = message.To<UpdateProjectMineralSpectralClassificationBoreholeFilterSuccess>();
                        // The basic filter success here and the advanced filter success below both
                        // write BoreholeFilter, so the later of the two wins.
                        state.BoreholeFilter.Success(stateAction.Filter);
                        break;
                    }
                #endregion
                #region Filter Details
                case nameof(FetchClassificationMappingsForAllBoreholesStarted):
                    {
                        state.FilterDetails.Start(UpdateActivity.Fetch);
                        break;
                    }

                case nameof(FetchClassificationMappingsForAllBoreholesSuccess):
                    {
                        var stateAction = message.To<FetchClassificationMappingsForAllBoreholesSuccess>();
                        // Wraps the grouped mappings and the QAQC states from the same message
                        // into one FilterDetail, so the slot always holds both together.
                        state.FilterDetails.Success(new FilterDetail(stateAction.ClassificationMappings, stateAction.QaqcState));
                        break;
                    }

                case nameof(FetchClassificationMappingsForAllBoreholesFailure):
                    {
                        var stateAction = message.To<FetchClassificationMappingsForAllBoreholesFailure>();
                        state.FilterDetails.Failure(stateAction.Exception);
                        break;
                    }
                #endregion
                #region Advanced filters
                case nameof(UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilterSuccess):
                    {
                        var stateAction = message.To<UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilterSuccess>();
                        state.BoreholeFilter.Success(stateAction.Filter);
                        break;
                    }
                #endregion
                #region Save Mineral Group
                case nameof(ProjectSaveMineralGroupStarted):
                    {
                        // This page's group save goes into SaveMineralGroup and is separate from
                        // SaveMineralGroupSuccess above, which appends to ProjectMineralGroups
                        // instead.
                        state.SaveMineralGroup.Start(UpdateActivity.Fetch);
                        break;
                    }

                case nameof(ProjectSaveMineralGroupSuccess):
                    {
                        var stateAction = message.To<ProjectSaveMineralGroupSuccess>();
                        state.SaveMineralGroup.Success(stateAction.MineralGroup);
                        break;
                    }

                case nameof(ProjectSaveMineralGroupFailure):
                    {
                        var stateAction = message.To<ProjectSaveMineralGroupFailure>();
                        state.SaveMineralGroup.Failure(stateAction.Exception);
                        break;
                    }
                #endregion
                #region Mass Move
                case nameof(MassMoveMineralsStarted):
                    {
                        state.MassMove.Start(UpdateActivity.Fetch);
                        break;
                    }

                case nameof(MassMoveMineralsSuccess):
                    {
                        var stateAction = message.To<MassMoveMineralsSuccess>();
                        // The whole success message is stored as the slot's value, since MassMove
                        // is typed as object.
                        state.MassMove.Success(stateAction);
                        break;
                    }

                case nameof(MassMoveMineralsFailure):
                    {
                        var stateAction = message.To<MassMoveMineralsFailure>();
                        state.MassMove.Failure(stateAction.Exception);
                        break;
                    }
                #endregion


                case nameof(ClearSpectralClassificationErrors):
                    {
                        // Only ProjectMineralGroups has its exception cleared here; failures
                        // stored on other slots stay as they were.
                        state.ProjectMineralGroups.ClearException();
                        break;
                    }
            }
            // Every break ends here, returning the same instance that was passed in.
            return state;
        }



        #endregion

        /// <summary>
        /// Written only by lock successes. It becomes true from any success whose IsMine is true,
        /// and takes any other value, false or null, only from an explicit lock success.
        /// </summary>
        public UpdateObject<bool?> MineralLockShouldBeMine { get; } = new UpdateObject<bool?>();

        /// <summary>
        /// Current Project Mineral lock. 
        /// </summary>
        public UpdateObject<IProjectMineralLockData> MineralLock { get; } = new UpdateObject<IProjectMineralLockData>();

        /// <summary>
        /// Starts as None, so no dialog is open until a Show message arrives.
        /// </summary>
        public UpdateObject<ProjectMineralDialog> Dialog { get; } = new
            UpdateObject<ProjectMineralDialog>(ProjectMineralDialog.None);

        public UpdateObject<ProductStatus> ProductStatus { get; } = new UpdateObject<ProductStatus>();

        /// <summary>
        /// Holds the list of strings from the product generation success, or receives a null
        /// Cachable once the started message is cleared.
        /// </summary>
        public UpdateObject<List<string>> GeneratingBoreholes { get; } = new UpdateObject<List<string>>();

        public UpdateObject<ProjectSpectralClassificationPendingEditsModel> PendingEdits { get; } = new
UpdateObject<ProjectSpectralClassificationPendingEditsModel>(new ProjectSpectralClassificationPendingEditsModel());

        /// <summary>
        /// Holds only a marker object; it is the success or failure of the save that matters.
        /// </summary>
        public UpdateObject<object> Saving { get; } = new UpdateObject<object>();

        /// <summary>
        /// The page tab starts as Colour until a SelectedProjectMineralPageChanged message arrives.
        /// </summary>
        public UpdateObject<ProjectMineralPageTab> SelectedPageTab { get; } = new
            UpdateObject<ProjectMineralPageTab>(ProjectMineralPageTab.Colour);

        public UpdateObject<bool> DoNotShowProjectMineralUnsavedChanges { get; } = new UpdateObject<bool>();

        public UpdateObject<FilterDetail> FilterDetails { get; } = new UpdateObject<FilterDetail>();

        /// <summary>
        /// Created with an empty list passed to its constructor. SaveMineralGroupSuccess calls
        /// ToList on this slot's Object before appending.
        /// </summary>
        public UpdateObject<List<ProjectMineralGroup>> ProjectMineralGroups { get; } = new
            UpdateObject<List<ProjectMineralGroup>>(new List<ProjectMineralGroup>());

        /// <summary>
        /// An editable set of used mineral groups which can be manipulated
        /// by a grid view.
        /// </summary>
        public MementoUpdateObject<List<EditableUsedMineralGroupModel>> EditableUsedMineralGroups { get; }
            = new MementoUpdateObject<List<EditableUsedMineralGroupModel>>();

        /// <summary>
        /// Holds the path string reported by a successful CSV export.
        /// </summary>
        public UpdateObject<string> ExportClassification { get; } = new UpdateObject<string>();

        public UpdateObject<MineralGroup> SaveMineralGroup { get; } = new UpdateObject<MineralGroup>();
        /// <summary>
        /// Created with an empty list and replaced on each successful borehole selection change.
        /// </summary>
        public UpdateObject<List<ProjectMineralSpectralClassificationBoreholeItemViewModel>> SelectedBoreholes { get; }
            = new UpdateObject<List<ProjectMineralSpectralClassificationBoreholeItemViewModel>>(new List<ProjectMineralSpectralClassificationBoreholeItemViewModel>());

        public UpdateObject<SpectralClassificationFilter> SelectedSpectralClassificationFilter { get; } = new
            UpdateObject<SpectralClassificationFilter>();

        /// <summary>
        /// Maps each spectral filter to its classification mapping. It is filled by the filter
        /// fetch and by colourizing.
        /// </summary>
        public UpdateObject<Dictionary<SpectralClassificationFilter, ProjectClassificationMappingModel>>
            AvailableSpectralFilters { get; }
            = new UpdateObject<Dictionary<SpectralClassificationFilter, ProjectClassificationMappingModel>>();

        public UpdateObject<List<MineralGroupDisplayModel>> SelectedMinerals { get; } = new
UpdateObject<List<MineralGroupDisplayModel>>(new List<MineralGroupDisplayModel>());

        /// <summary>
        /// Created with an empty list, and set back to a new empty list on
        /// ReassignSelectedSeriesSuccess.
        /// </summary>
        public UpdateObject<List<ProjectHyperspectralSeries>> SelectedHyperspectralSeries { get; } = new
UpdateObject<List<ProjectHyperspectralSeries>>(new List<ProjectHyperspectralSeries>());

        public UpdateObject<object> SavingSpectralClassification { get; } = new UpdateObject<object>();

        public UpdateObject<ProjectMineralSpectralClassificationBoreholeFilterModel> BoreholeFilter { get; } = new
    UpdateObject<ProjectMineralSpectralClassificationBoreholeFilterModel>();

        /// <summary>
        /// Holds the last MassMoveMineralsSuccess message itself as its value.
        /// </summary>
        public UpdateObject<object> MassMove { get; } = new UpdateObject<object>();

        /// <summary>
        /// Pairs the classification mappings, grouped by a string key, with the list of QAQC
        /// states. Both are set once in the constructor and exposed through get-only properties,
        /// although the lists themselves can still be changed.
        /// </summary>
        public class FilterDetail
        {
            public List<IGrouping<string, ClassificationMapping>> ClassificationMappings { get; }

            public List<BoreholeQAQCState> QaqcState { get; }

            public FilterDetail(List<IGrouping<string, ClassificationMapping>> classificationMappings, List<BoreholeQAQCState> qaqcState)
            {
                ClassificationMappings = classificationMappings;
                QaqcState = qaqcState;
            }
        }
    }
}
