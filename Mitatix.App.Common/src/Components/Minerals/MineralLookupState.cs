/*
 * Holds the mineral lookup slice of app state and reduces fetch and save messages into it. Reduce
 * changes the instance it receives and returns that same object, so the caller's reference always
 * reflects the update. Minerals and mineral groups share one IsFetching flag, one ErrorMessage and
 * one LastUpdated. As a result, whichever load finishes first clears IsFetching while the other
 * may still be running. Save success messages append to a copy of the group list rather than
 * reloading it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Components.Minerals.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace Mitatix.App.Common.Components.Minerals
{
    public class MineralLookupState : INetworkState
    {
        public string ErrorMessage { get; set; }
        public bool IsFetching { get; set; }
        /// <summary>
        /// Both lists start empty rather than null, so the save cases can call ToList before any
        /// fetch has succeeded.
        /// </summary>
        public IReadOnlyCollection<Mineral> Minerals { get; set; } = new List<Mineral>();
        public IReadOnlyCollection<MineralGroup> MineralGroups { get; set; } = new List<MineralGroup>();
        /// <summary>
        /// Stays null until a fetch or save succeeds; the later of the two fetches to succeed
        /// decides its value.
        /// </summary>
        public DateTime? LastUpdated { get; set; }

        public static MineralLookupState Reduce(MineralLookupState state, Message message)
        {
            switch (message.MessageType)
            {
                // The existing lists are kept while a load runs; only the flag and the error
                // change.
                case (FetchMineralsStarted.Type):
                    state.IsFetching = true;
                    state.ErrorMessage = null;
                    return state;

                case FetchMineralsFailed.Type:
                    var failed = message.To<FetchMineralsFailed>();
                    state.IsFetching = false;
                    // On failure the previous lists stay in place, and only the error text and the
                    // flag change.
                    state.ErrorMessage = failed.Exception.NiceMessage();
                    return state;

                case FetchMineralsSucceeded.Type:
                    var success = message.To<FetchMineralsSucceeded>();
                    state.IsFetching = false;
                    state.ErrorMessage = null;
                    // The whole list is replaced, not merged, and LastUpdated takes the message's
                    // date rather than the current time.
                    state.Minerals = success.Minerals;
                    state.LastUpdated = success.Date;
                    return state;

                case FetchMineralGroupsStarted.Type:
                    state.IsFetching = true;
                    state.ErrorMessage = null;
                    return state;

                case FetchMineralGroupsFailed.Type:
                    var fetchFailure = message.To<FetchMineralGroupsFailed>();
                    state.IsFetching = false;
                    state.ErrorMessage = fetchFailure.Exception.NiceMessage();
                    return state;

                case FetchMineralGroupsSucceeded.Type:
                    var fetchSuccess = message.To<FetchMineralGroupsSucceeded>();
                    state.IsFetching = false;
                    state.ErrorMessage = null;
                    state.MineralGroups = fetchSuccess.MineralGroups;
                    state.LastUpdated = fetchSuccess.Date;
                    return state;

                // The new group is appended without a duplicate check. For example, three stored
                // groups become a new list of four. IsFetching and ErrorMessage are left as they
                // were, and LastUpdated is set to the local current time.
                case SaveMineralGroupSuccess.Type:
                    var saveSuccess = message.To<SaveMineralGroupSuccess>();
                    var saveMineralGroupList = state.MineralGroups.ToList();
                    saveMineralGroupList.Add(saveSuccess.MineralGroup);
                    state.MineralGroups = saveMineralGroupList;
                    state.LastUpdated = DateTime.Now;
                    return state;
                // Handled the same way as SaveMineralGroupSuccess, so a group saved from a project
                // also appears in the shared lookup.
                case ProjectSaveMineralGroupSuccess.Type:
                    var proSaveSuccess = message.To<ProjectSaveMineralGroupSuccess>();
                    var projectMineralGroupList = state.MineralGroups.ToList();
                    projectMineralGroupList.Add(proSaveSuccess.MineralGroup);
                    state.MineralGroups = projectMineralGroupList;
                    state.LastUpdated = DateTime.Now;
                    return state;
                // Unrecognised messages return the state untouched, which lets every message pass
                // through this reducer.
                default:
                    return state;
            }
        }
    }
}
