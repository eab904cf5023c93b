/*
 * Moves every selected hyperspectral series of a project into one mineral group. It reads the
 * selected series and the selected classification filter from the state, groups the series by
 * borehole id, then awaits MoveHyperspectralSeriesToMineralGroup once per borehole with that
 * borehole's list. Started, success and failure messages bracket the work, and an exception
 * anywhere ends in the failure message.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    internal class ReassignSelectedSeries : AsyncAction<AppState>
    {
        public const string Type = "ReassignSelectedSeries";
        private readonly string _projectId;
        private readonly MineralGroup assignToMineralGroup;

        public ReassignSelectedSeries(string projectId, MineralGroup assignToMineralGroup) : base(Type)
        {
            _projectId = projectId;
            this.assignToMineralGroup = assignToMineralGroup;
        }

        public override async Task Execute(System.Action<Message> dispatch, System.Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new ReassignSelectedSeriesStarted(_projectId));

            try
            {
                await Task.Run(async () =>
                {
                    // State is read once at the start. The selection and filter used below are
                    // fixed for the whole run, even if later moves change them.
                    var projectState = getState().GetProject(_projectId).SpectralClassification;

                    var selectedSeries = projectState.SelectedHyperspectralSeries.Object;

                    // Maps a borehole id to the selected series from that borehole, so each
                    // borehole is moved with a single call.
                    var sHypIdGrouped = new Dictionary<string, List<ProjectHyperspectralSeries>>();

                    var filter = projectState.SelectedSpectralClassificationFilter.Object;

                    foreach (var series in selectedSeries)
                    {
                        List<ProjectHyperspectralSeries> holder;

                        // Example: series s1 and s3 from borehole A and s2 from borehole B give A
                        // to [s1, s3] and B to [s2], so there are two move calls.
                        if (!sHypIdGrouped.TryGetValue(series.Identifier.BoreholeId, out holder))
                        {
                            holder = new List<ProjectHyperspectralSeries>();
                            sHypIdGrouped.Add(series.Identifier.BoreholeId, holder);
                        }

                        holder.Add(series);
                    }

                    foreach (var keys in sHypIdGrouped)
                    {
                        // Each borehole is awaited before the next starts. An exception here stops
                        // the loop and leaves earlier boreholes already moved.
                        await MoveHyperspectralSeriesToMineralGroup.Run(dispatch, getState, cancellationToken, _projectId, keys.Key, filter, keys.Value, assignToMineralGroup);
                    }
                });
                dispatch(new ReassignSelectedSeriesSuccess(_projectId));
            }
            catch (System.Exception exception)
            {
                dispatch(new ReassignSelectedSeriesFailure(_projectId, exception));
            }
        }
    }
}
