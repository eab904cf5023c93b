namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels;
    using Newtonsoft.Json;
    using IXTADOR.Shared.Services.Classification;
    using IXTADOR.Shared.Services.General.PlatformSpecific;
    using IXTADOR.Shared.Services.Locks;
    using IXTADOR.Shared.Services.MetaData;
    using MvvmCross.Platform;
    using System;
    using IxtadorMessenger = Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
    using IXTADOR.Shared.Services.Mineral;
    using Messages = Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
    using ProjectMessages = Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
    using System.Collections.Generic;
    using Actions = Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
    using DisplayModels = Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
    using IXTADOR.Shared.Services.SpectralOperations;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
    using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
    using System.Linq;
    using MvvmCross.Plugins.Messenger;
    using IXTADOR.Shared.Services.Classification.DataTransferObjects;
    using Mitatix.App.Common.Redux;
    using Mitatix.App.Common.Services;
    using MvvmCross.Plugins.File;
    using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Chains;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

    /// <summary>
    /// A collection of factory methods that create Actions.
    /// </summary>
    public static class ActionCreator
    {
        public static Message OrderByMineralColor(string projectId, bool ascending)
        {
            return new OrderByMineralColor(projectId, ascending);
        }

        public static Message OrderByLockedMineral(string projectId, bool ascending)
        {
            return new OrderByLockedMineral(projectId, ascending);
        }

        public static Message OrderByConflictMineral(string projectId, bool ascending)
        {
            return new OrderByConflictMineral(projectId, ascending);
        }

        /// <summary>
        /// The selector picks which text field of each used mineral group the list is sorted by;
        /// the action stores it together with the direction.
        /// </summary>
        public static Message OrderByAlphabetically(string projectId, bool ascending, Func<DisplayModels.EditableUsedMineralGroupModel, string> getProperty)
        {
            return new OrderByAlphabetically(projectId, ascending, getProperty);
        }

        /// <summary>
        /// This works like the alphabetical ordering, but the selector returns an integer key, so
        /// sorting compares numbers rather than strings.
        /// </summary>
        public static Message OrderByNumerically(string projectId, bool ascending, Func<DisplayModels.EditableUsedMineralGroupModel, int> getProperty)
        {
            return new OrderByNumerically(projectId, ascending, getProperty);
        }

        /// <summary>
        /// This method waits for a persisted client side pending edit and then updates the store with it.
        /// </summary>
        /// <param name="projectId">The project id.</param>
        /// <returns>The command.</returns>
        public static Message GetProjectSpectralClassificationPendingEdits(string projectId)
        {
            return new GetProjectSpectralClassificationPendingEdits(projectId);
        }

        /// <summary>
        /// Returns an command that causes the client side pending edit to save.
        /// </summary>
        /// <param name="projectId">The project id.</param>
        /// <returns>The command.</returns>
        public static Message SaveChanges(string projectId)
        {
            // Dependencies are resolved from the MvvmCross container at the moment the message is
            // created, so they must be registered before any of these factories is called.
            var boreholeWriteModel = Mvx.Resolve<IProjectMineralGroupWriteModel>();
            var projectWriteModel = Mvx.Resolve<IClassificationWriteModel>();
            // The mineral group write model comes before the classification write model, which is
            // the order the constructor expects; both have the same interface style, so swapping
            // them would be easy to miss.
            return new SaveProjectSpectralClassificationPendingEdits(projectId, boreholeWriteModel, projectWriteModel);
        }

        /// <summary>
        /// This pair of functions produce the commands to enable the display color assignment for the project spectral classification
        /// </summary>
        /// <param name="projectId"> The project that is being displayed. </param>
        /// <returns> The command. </returns>
        public static Message AutoAssignColours(string projectId)
        {
            return new AutoAssignColours(projectId);
        }

        /// <summary>
        /// This only marks groups whose colours are too close to each other; it changes no colours.
        /// Run it after AutoAssignColours or after a manual colour edit so the flags match the
        /// current colours.
        /// </summary>
        public static Message ApplyColourConflicts(string projectId)
        {
            return new ApplyColourConflicts(projectId);
        }

        /// <summary>
        /// This method generates the ExportClassificationDataAsCsv AsyncAction.
        /// </summary>
        /// <param name="projectId"> The id of the project whose classification data we should export. </param>
        /// <returns> The ExportClassificationDataAsCsv AsyncAction. </returns>
        public static Message ExportClassificationDataAsCsv(string projectId)
        {
            var environment = Mvx.Resolve<IEnvironment>();
            // The file store passed in here is the MvvmCross File plugin store, used to write the
            // CSV output.
            var saveFileService = Mvx.Resolve<IMvxFileStore>();

            return new ExportClassificationDataAsCsv(projectId, environment, saveFileService);
        }

        /// <summary>
        /// This command is dispatched to discard the editing state of the selected project.
        /// </summary>
        /// <remarks>
        /// This results in re-fetching the used minerals from the server.
        /// Also, if a saved edit exists on the server it is deleted there too.
        /// </remarks>
        /// <param name="projectId">The project to discard edits from.</param>
        public static Message DiscardAndDeleteEditedProjectMineralSpectralClassification(
            string projectId)
        {
            var projectModel = Mvx.Resolve<IProjectMineralGroupWriteModel>();

            return new DiscardAndDeleteEditedProjectMineralSpectralClassification(
                projectId,
                projectModel);
        }

        /// <summary>
        /// This command is dispatched to discard the editing state of the selected project.
        /// </summary>
        /// <remarks>
        /// This results in re-fetching the project minerals from the server.
        /// </remarks>
        /// <param name="projectId">The project to discards edits of.</param>
        public static Message DiscardLocalProjectSpectralClassification(
            string projectId)
        {
            return new DiscardLocalProjectSpectralClassification(projectId);
        }

        public static Message FetchProjectMineralLock(string projectId)
        {
            var retriever = Mvx.Resolve<ILockRetriever>();

            return new FetchProjectMineralLock(
                projectId,
                retriever);
        }

        public static Message RefreshProjectMineralLockInBackground(string projectId)
        {
            var retriever = Mvx.Resolve<ILockRetriever>();

            return new RefreshProjectMineralLockInBackground(
                projectId,
                retriever);
        }

        public static Message UnlockProjectMineralLock(string projectId, string unlockReason)
        {
            var retriever = Mvx.Resolve<ILockRetriever>();

            return new UnlockProjectMineralLock(
                projectId,
                retriever,
                unlockReason);
        }

        public static Message SaveAndLockProjectMineralLock(string projectId)
        {
            var retriever = Mvx.Resolve<ILockRetriever>();
            var projectModel = Mvx.Resolve<IProjectMineralGroupWriteModel>();
            var classificationModel = Mvx.Resolve<IClassificationWriteModel>();

            // The false argument is a fixed flag passed to the lock action; every caller of this
            // factory gets the same value.
            return new SaveAndLockProjectMineralLock(
                projectId,
                false,
                retriever,
                projectModel,
                classificationModel);
        }

        public static Message DiscardAndLockProjectMineralLock(string projectId)
        {
            var retriever = Mvx.Resolve<ILockRetriever>();

            // This passes the same fixed false flag as SaveAndLockProjectMineralLock.
            return new DiscardAndLockProjectMineralLock(
                projectId,
                false,
                retriever);
        }

        /// <summary>
        /// This needs the lock retriever and both write models, because finishing an edit involves
        /// both saving and the lock.
        /// </summary>
        public static Message CompleteProjectMineralEditing(string projectId)
        {
            var retriever = Mvx.Resolve<ILockRetriever>();
            var projectModel = Mvx.Resolve<IProjectMineralGroupWriteModel>();
            var classificationModel = Mvx.Resolve<IClassificationWriteModel>();

            return new CompleteProjectMineralEditing(
                projectId,
                projectModel,
                retriever,
                classificationModel);
        }

        /// <summary>
        /// By default this does not force a refresh, and includeChanges stays null, meaning it is
        /// left unspecified.
        /// </summary>
        public static Message FetchProjectSpectralClassificationProductStatus(
            string projectId,
            bool force = false,
            bool? includeChanges = null)
        {
            var classificationProductModel = Mvx.Resolve<IClassificationProductModel>();
            var lockRetriever = Mvx.Resolve<ILockRetriever>();

            return new FetchProjectSpectralClassificationProductStatus(
                projectId,
                classificationProductModel,
                lockRetriever,
                force,
                includeChanges);
        }

        /// <summary>
        /// Only the boreholes in this sequence are passed to product generation; which of them
        /// actually get products is decided by the action.
        /// </summary>
        public static Message StartProjectMineralProductGeneration(
            string projectId,
            IEnumerable<DisplayModels.BoreholeProductDisplayModel> boreholes)
        {
            var classificationProductModel = Mvx.Resolve<IClassificationProductModel>();
            var lockRetriever = Mvx.Resolve<ILockRetriever>();

            return new StartProjectMineralProductGeneration(
                projectId,
                boreholes,
                classificationProductModel,
                lockRetriever);
        }

        /// <summary>
        /// This command is dispatched to discard the edited states of the selected project.
        /// This AsyncAction deletes the edited product from the server.
        /// </summary>
        /// <param name="projectId"> The id of the project whose edited state should be discarded. </param>
        public static Message DeleteEditedProjectMineralSpectralClassification(
            string projectId)
        {
            var boreholeModel = Mvx.Resolve<IProjectMineralGroupWriteModel>();

            return new DeleteEditedProjectMineralSpectralClassification(
                projectId,
                boreholeModel);
        }

        public static Message ChangeBoreholeSelection(string projectId, DisplayModels.ProjectMineralSpectralClassificationBoreholeItemViewModel borehole,
            bool selected)
        {
            return new ChangeBoreholeSelection(projectId, borehole, selected);
        }

        internal static Message FillEditableUsedMineralGroupModelWithProductInfo(string projectId, ProductStatus productStatus)
        {
            return new FillEditableUsedMineralGroupModelWithProductInfo(projectId, productStatus);
        }

        /// <summary>
        /// This method generates the command to change the displayable Spectral data in the Mosaic and other components.
        /// </summary>
        /// <param name="projectId"> The id of the project to update. </param>
        /// <param name="filter"> The filter to display. </param>
        /// <returns> The command. </returns>
        public static Message ChangeSelectedProjectSpectralClassificationFilter(string projectId, SpectralClassificationFilter filter)
        {
            var spectralFileRetriever = Mvx.Resolve<ISpectralFileRetriever>();
            var connectivityWatcher = Mvx.Resolve<IConnectivityWatcher>();
            return new ChangeSelectedProjectSpectralClassificationFilter(projectId, filter, spectralFileRetriever, connectivityWatcher);
        }

        /// <summary>
        /// With force false, the action decides whether data it already holds can be reused.
        /// </summary>
        internal static Message FetchProjectMineralGroups(string projectId, bool force = false)
        {
            var mineralClassificationModel = Mvx.Resolve<IProjectMineralGroupReadModel>();
            return new FetchProjectMineralGroups(projectId, mineralClassificationModel, force);
        }

        /// <summary>
        /// This method generates the command that fetches the spectral data for a spectral classification filter.
        /// </summary>
        /// <param name="projectId"> The id of the project. </param>
        /// <param name="boreholeId"> The id of the borehole that should be updated. </param>
        /// <param name="filter"> The filter that should be used. </param>
        /// <returns> The command. </returns>
        internal static Message FetchSpectralDataForSpectralClassificationFilter(
            string projectId,
            string boreholeId,
            SpectralClassificationFilter filter)
        {
            var spectralFileRetriever = Mvx.Resolve<ISpectralFileRetriever>();
            var connectivityWatcher = Mvx.Resolve<IConnectivityWatcher>();
            return new FetchSpectralDataForSpectralClassificationFilter(projectId, boreholeId, filter, spectralFileRetriever, connectivityWatcher);
        }

        internal static Message ReassignSelectedSeries(string projectId, MineralGroup mineralGroup)
        {
            return new ReassignSelectedSeries(projectId, mineralGroup);
        }

        internal static Message SelectedSeriesChangedAction(string projectId, IEnumerable<ProjectHyperspectralSeries> selectedSeries)
        {
            return new SelectedSeriesChangedAction(projectId, selectedSeries);
        }

        /// <summary>
        ///  This method creates the command that initiates the classification colourization process.
        /// </summary>
        /// <param name="projectId"> The project being operated on. </param>
        /// <returns> The command. </returns>
        internal static Message ColourizeProjectSpectralClassification(string projectId)
        {
            // Arguments are named here, so the call does not depend on parameter order.
            return new ColourizeProjectSpectralClassification(
                projectId: projectId);
        }

        /// <summary>
        /// This message causes the filtered boreholes to update. The purpose of this is to apply the
        /// name filter from the application topbar search bar to our filter specifically for boreholes.
        /// </summary>
        /// <param name="nameFilter"> The filter to apply to the boreholes. </param>
        /// <returns> The command. </returns>
        internal static Message UpdateProjectMineralSpectralClassificationBoreholeFilter(string projectId, string nameFilter)
        {
            // The name filter text from the top bar search is passed through unchanged.
            return new UpdateProjectMineralSpectralClassificationBoreholeFilter(
                projectId: projectId,
                boreholeName: nameFilter);
        }

        internal static Message FetchClassificationMappingsForAllBoreholes(string projectId)
        {
            var mineralClassificationModel = Mvx.Resolve<IClassificationReadModel>();
            // The QAQC state model is resolved as a read-write model, so this fetch can also
            // update borehole QAQC state.
            var boreholeQAQCStateModel = Mvx.Resolve<IBoreholeQAQCStateReadWriteModel>();

            return new FetchClassificationMappingsForAllBoreholes(projectId,
                                                     mineralClassificationModel,
                                                     boreholeQAQCStateModel);
        }

        /// <summary>
        /// This method generates the command that loads the chain of a borehole in a project.
        /// </summary>
        /// <param name="projectId"> The project the borehole belongs to. </param>
        /// <param name="boreholeId"> The borehole that is being updated. </param>
        /// <returns> The command. </returns>
        internal static Message LoadBoreholeChain(string projectId, string boreholeId)
        {
            // No services are resolved here, so this action gets what it needs from the state or
            // from elsewhere.
            return new LoadBoreholeChain(
                projectId,
                boreholeId);
        }

        internal static Message UpdateProjectMineralsFromEditedBoreholes(string projectId)
        {
            return new UpdateProjectMineralsFromEditedBoreholes(projectId);
        }

        internal static Message ProjectSaveMineralGroup(
            string projectId,
            MineralGroup mineralGroup)
        {
            var mineralGroupLookupModel = Mvx.Resolve<IMineralGroupLookupWriteModel>();

            return new ProjectSaveMineralGroup(
                projectId,
                mineralGroup,
                mineralGroupLookupModel);
        }

        /// <summary>
        /// This method generates the command that moves selected minerals into a mineral group.
        /// </summary>
        /// <param name="projectId"> The id of the project we are updating. </param>
        /// <param name="mineralsToMove"> The minerals to move. </param>
        /// <param name="mineralGroup"> The mineral group being updated. </param>
        /// <param name="filter"> The spectral classification filter. </param>
        /// <returns> The command. </returns>
        internal static Message MassMoveMinerals(
            string projectId,
            IEnumerable<MineralGroup> mineralsToMove,
            MineralGroup mineralGroup,
            SpectralClassificationFilter filter)
        {
            return new MassMoveMinerals(
                projectId: projectId,
                mineralsToMove: mineralsToMove,
                mineralGroup: mineralGroup,
                filter: filter);
        }

        internal static Message SelectAllClassesInMineral(
            string projectId,
            DisplayModels.MineralGroupDisplayModel mineral)
        {
            // The MvvmCross messenger is passed in so the action can publish its selection outside
            // the store.
            var messenger = Mvx.Resolve<IMvxMessenger>();

            return new SelectAllClassesInMineral(
                projectId,
                mineral,
                messenger);
        }
    }
}
