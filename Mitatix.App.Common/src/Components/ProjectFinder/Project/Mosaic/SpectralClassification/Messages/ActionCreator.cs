/*
 * Builds the Redux messages for the borehole spectral classification view, and every factory takes
 * a project id and a borehole id. Factories that only change local view state wrap their arguments
 * in a message. Factories that reach storage, locks or spectral files first resolve the services
 * they need and pass them to the message. Reload and discard reuse the fetch and filter factories,
 * so they need the same services as those factories. This class only builds the messages;
 * dispatching them and doing the work is up to the message types.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.SpectralOperations;
using MvvmCross.Platform;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    /// <summary>
    /// Factory for the Redux messages of the spectral classification view. Services are resolved
    /// from the MvvmCross container at call time, so each call needs the container already set up.
    /// </summary>
    public static class ActionCreator
    {
        /// <summary>
        /// force defaults to false, so a plain call is an ordinary fetch; within this class, only
        /// the discard factory passes true.
        /// </summary>
        internal static Message FetchClassificationMappingsForBorehole(string projectId, string boreholeId, bool force = false)
        {
            var classificationRead = Mvx.Resolve<IClassificationReadModel>();
            return new FetchClassificationMappingsForBorehole(projectId, boreholeId, classificationRead, force);
        }

        /// <summary>
        /// A null filter means no mineral filter is chosen, so the mappings are fetched again in
        /// full. Otherwise the filter is applied again, which needs the spectral file retriever and
        /// connectivity watcher.
        /// </summary>
        internal static Message ReloadClassificationMappings(string projectId, string boreholeId, SpectralClassificationFilter filter)
        {
            // For example, with no filter chosen the reload becomes
            // FetchClassificationMappingsForBorehole(projectId, boreholeId) with force left false.
            if (filter == null)
                return FetchClassificationMappingsForBorehole(projectId, boreholeId);

            // This branch resolves ISpectralFileRetriever and IConnectivityWatcher, so both must
            // be registered, even though the null branch needs only the classification read model.
            return ChangeSelectedMineralFilterAction(projectId, boreholeId, filter);
        }

        internal static Message RemoveEmptyMineralGroupsMessage(string projectId, string boreholeId)
        {
            return new RemoveEmptyMineralGroupsMessage(projectId, boreholeId);
        }

        internal static Message DeleteSelectedProductsAction(string projectId, string boreholeId)
        {
            // Deleting selected products goes through the classification write model, which this
            // constructor takes before the ids, unlike most constructors here.
            var m = Mvx.Resolve<IClassificationWriteModel>();
            return new DeleteSelectedProductsAction(m, projectId, boreholeId);
        }

        internal static Message SelectAllMineralGroupsMessage(string projectId, string boreholeId)
        {
            return new SelectAllMineralGroupsMessage(projectId, boreholeId);
        }

        internal static Message ExpandMineralGroupsMessage(string projectId, string boreholeId)
        {
            return new ExpandMineralGroupsMessage(projectId, boreholeId);
        }

        internal static Message CollapseMineralGroupsMessage(string projectId, string boreholeId)
        {
            return new CollapseMineralGroupsMessage(projectId, boreholeId);
        }

        internal static Message GetUnsavedMineralClassMappings(string projectId, string boreholeId)
        {
            return new GetUnsavedMineralClassMappings(projectId, boreholeId);
        }

        internal static Message SaveClassificationMappingChanges(string projectId, string boreholeId)
        {
            var classificationWriteModel = Mvx.Resolve<IClassificationWriteModel>();
            // Saving uses the same write model as deletion, but here it comes after the ids.
            return new SaveClassificationMappingChanges(projectId, boreholeId, classificationWriteModel);
        }

        /// <summary>
        /// Discarding keeps no local undo state: it refetches the stored mappings for the borehole
        /// (forced past the fetch's unsaved-edits guard), which replaces any unsaved edits.
        /// </summary>
        internal static Message DiscardClassificationMappingChanges(string projectId, string boreholeId)
        {
            // The true force flag is the only difference from an ordinary fetch call.
            return FetchClassificationMappingsForBorehole(projectId, boreholeId, true);
        }

        internal static Message SaveMineralGroup(string projectId, string _boreholeId, DisplayMineralGroup displayMineralGroup)
        {
            // Saving a mineral group uses the mineral group lookup write model, not the
            // classification write model.
            var m = Mvx.Resolve<IMineralGroupLookupWriteModel>();
            return new SaveMineralGroup(projectId, _boreholeId, displayMineralGroup, m);
        }

        internal static Message ConfigureMineralClassMappingsLibraryData(string projectId, string boreholeId, SpectralClassificationFilter filter)
        {
            // No service is resolved here; the filter goes to the message as given, null included.
            return new ConfigureMineralClassMappingsLibraryData(projectId, boreholeId, filter);
        }

        /// <summary>
        /// When force is true, the fetch request is marked as forced. Its effect depends on the
        /// fetch action.
        /// </summary>
        internal static Message FetchClassificationLock(string projectId, string boreholeId, bool force = false)
        {
            // The four lock factories each resolve ILockRetriever when called; they differ only in
            // the message type and its extra argument.
            var lockRetrieverModel = Mvx.Resolve<ILockRetriever>();
            return new FetchSpectralClassificationBoreholeLock(projectId, boreholeId, lockRetrieverModel, force);
        }

        internal static Message FetchClassificationLockInBackground(string projectId, string boreholeId)
        {
            var lockRetrieverModel = Mvx.Resolve<ILockRetriever>();
            // Unlike the foreground fetch, the background variant takes no force flag.
            return new FetchSpectralClassificationBoreholeLockInBackground(projectId, boreholeId, lockRetrieverModel);
        }

        /// <summary>
        /// isComplete is passed through to the lock action unchanged.
        /// </summary>
        internal static Message LockClassification(string projectId, string boreholeId, bool isComplete)
        {
            var lockRetrieverModel = Mvx.Resolve<ILockRetriever>();
            // The completion flag sits between the ids and the retriever, which is the order this
            // constructor expects.
            return new LockSpectralClassificationForBorehole(projectId, boreholeId, isComplete, lockRetrieverModel);
        }

        /// <summary>
        /// The unlock reason travels with the request to the lock retriever.
        /// </summary>
        internal static Message UnlockBoreholeForClassificationEditing(string projectId, string boreholeId, string unlockReason)
        {
            var lockRetrieverModel = Mvx.Resolve<ILockRetriever>();
            // The reason is placed before the retriever, which is the order this constructor
            // expects.
            return new UnlockBoreholeForClassificationEditing(projectId, boreholeId, unlockReason, lockRetrieverModel);
        }

        internal static Message DeselectAllMineralGroups(string projectId, string boreholeId)
        {
            return new DeselectAllMineralGroupsMessage(projectId, boreholeId);
        }

        internal static Message TabControlSelected(string projectId, string boreholeId, SpectralTabItem selected)
        {
            // The chosen tab item is handed on as is; this factory does nothing else with it.
            return new TabControlSelectedMessage(projectId, boreholeId, selected);
        }
        internal static Message CreateEditableMineralClassMappings(string projectId, string boreholeId, List<ClassificationMapping> classifications)
        {
            // The factory passes on the reference to the list; any copying is left to the message.
            return new CreateEditableMineralClassMappings(projectId, boreholeId, classifications);
        }

        internal static Message ChangeSelectedMineralFilterAction(string projectId, string boreholeId, SpectralClassificationFilter filter)
        {
            // This is the same pair of services that the filter branch of
            // ReloadClassificationMappings needs, since that branch calls this factory.
            var spectralFileRetrieverModel = Mvx.Resolve<ISpectralFileRetriever>();
            var connectivityService = Mvx.Resolve<IConnectivityWatcher>();
            return new ChangeSelectedMineralFilterAction(projectId, boreholeId, filter, spectralFileRetrieverModel, connectivityService);
        }

        internal static Message UpdateEditableMineralClassMappingsFromProjectMinerals(string projectId, string boreholeId)
        {
            // Unlike CreateEditableMineralClassMappings, no mappings are passed in; the message
            // builds on the ids alone.
            return new UpdateEditableMineralClassMappingsFromProjectMinerals(projectId, boreholeId);
        }

    }
}
