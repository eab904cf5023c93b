/*
 * Moves the mineral classes of several mineral groups into one target group, across every borehole
 * of a project that holds any of them. Execute dispatches a started message, then on a background
 * task picks the boreholes to touch and awaits TransferAllClassesInMineralGroupsIntoMineralGroup
 * for each in turn with the same groups, target and filter. Success is dispatched only after every
 * borehole's transfer has finished. Any exception from the task is caught and dispatched as a
 * failure message instead.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class MassMoveMinerals : AsyncAction<AppState>
    {
        public const string Type = "MassMoveMinerals";
        private readonly string _projectId;
        private readonly MineralGroup mineralGroup;
        private readonly IEnumerable<MineralGroup> mineralsToMove;
        private readonly SpectralClassificationFilter filter;

        public MassMoveMinerals(string projectId, IEnumerable<MineralGroup> mineralsToMove, MineralGroup mineralGroup, SpectralClassificationFilter filter) : base(Type)
        {
            _projectId = projectId;
            this.mineralGroup = mineralGroup;
            this.mineralsToMove = mineralsToMove;
            this.filter = filter;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new MassMoveMineralsStarted(_projectId));

            try
            {
                await Task.Run(async () =>
                {
                    var project = getState().GetProject(_projectId);
                    var projectSpectralClassification = project.SpectralClassification;

                    // Boreholes are chosen once from the state as it is now, before any transfer
                    // runs and changes it.
                    var boreholesToMassMove = GetBoreholesToMassMove(getState);

                    foreach (var boreholeId in boreholesToMassMove)
                    {
                        // Transfers are awaited one after another, so an exception on one borehole
                        // skips the rest, while earlier boreholes keep their moved classes.
                        await TransferAllClassesInMineralGroupsIntoMineralGroup.Run(dispatch, getState, cancellationToken, _projectId, boreholeId, mineralsToMove, mineralGroup, filter);
                    }
                });

                dispatch(new MassMoveMineralsSuccess(_projectId));
            }
            catch (Exception exception)
            {
                dispatch(new MassMoveMineralsFailure(_projectId, exception));
            }
        }

        /// <summary>
        /// A borehole qualifies when its editable mappings for the current filter hold a class
        /// whose Title equals the Title of any group being moved.
        /// </summary>
        private IEnumerable<string> GetBoreholesToMassMove(Func<AppState> getState)
        {
            var project = getState().GetProject(_projectId);
            var projectSpectralClassification = project.SpectralClassification;

            List<string> boreholeIds = new List<string>();
            foreach (var borehole in project.Boreholes.Values)
            {
                // Boreholes whose editable mappings are not loaded are skipped.
                if (borehole.SpectralClassification.EditableMineralClassMappings.Object != null)
                {
                    var mineralClasses = borehole.SpectralClassification.EditableMineralClassMappings.Object.FirstOrDefault(x => x.Key == filter).Value;
                    if (mineralClasses != null)
                    {
                        foreach (var mineralToMove in mineralsToMove)
                        {
                            // Example: with groups titled X and Y and a borehole whose list holds
                            // a class titled Y, the check for X fails, Y matches and the borehole
                            // is added.
                            if (mineralClasses.FirstOrDefault(x => x.Title == mineralToMove.Title) != null)
                            {
                                boreholeIds.Add(borehole._id);
                                // Stop after the first match, so a borehole is added once however
                                // many groups it holds.
                                break;
                            }
                        }
                    }
                }
            }

            return boreholeIds.Distinct();
        }
    }
}
