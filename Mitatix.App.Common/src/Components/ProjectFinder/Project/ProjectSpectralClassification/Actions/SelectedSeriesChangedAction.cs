/*
 * Reports a change in a project's selected hyperspectral series as a sequence of started, success
 * or failure messages. Execute forwards its stored fields to the static Run, which other code can
 * also call directly with the same arguments. Run dispatches Started first, then materialises the
 * series on a thread-pool thread, then dispatches Success with the resulting list. Any exception
 * along the way becomes a Failure message instead of escaping to the caller.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    class SelectedSeriesChangedAction : AsyncAction<AppState>
    {
        private string projectId;
        private IEnumerable<ProjectHyperspectralSeries> selectionChangedSeries;

        public const string Type = "SelectedSeriesChangedAction";

        public SelectedSeriesChangedAction(
            string projectId,
            IEnumerable<ProjectHyperspectralSeries> series
            ) : base(Type)
        {
            this.projectId = projectId;
            this.selectionChangedSeries = series;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            await Run(
                dispatch, 
                getState,
                cancellationToken, 
                this.projectId, 
                this.selectionChangedSeries
                );
        }

        public static async Task Run(
            Action<Message> dispatch, 
            Func<AppState> getState, 
            CancellationToken cancellationToken,
            string projectId,
            IEnumerable<ProjectHyperspectralSeries> selectionChangedSeries
            )
        {
            try
            {
                dispatch(new SelectedSeriesChangedActionStarted(projectId));

                // The sequence may be deferred, so enumerating it here keeps that work off the
                // calling thread; an exception thrown during enumeration lands in the catch below.
                var selectedSeries = await Task.Run(
                    () => selectionChangedSeries.ToList()
                );

                dispatch(new SelectedSeriesChangedActionSuccess(projectId, selectedSeries));

            } catch (Exception e)
            {
                // This also runs if dispatching Success itself throws, so Failure can follow a
                // Success attempt as well as a failed enumeration.
                dispatch(new SelectedSeriesChangedActionFailure(
                    projectId,
                    e
                    ));
            }
        }
    }
}
