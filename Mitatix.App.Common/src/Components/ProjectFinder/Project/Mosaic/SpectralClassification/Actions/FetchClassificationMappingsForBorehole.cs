/*
 * Loads the classification mappings of one borehole from the read model and reports the outcome as
 * Started, then Success or Failure. The fetch is skipped, with no message at all, when the
 * borehole id is null. Unless force is set, it is also skipped when unsaved mineral class mappings
 * exist or the stored mappings are still fresh. Loaded mappings are ordered by their sensor's
 * hyperspectral index before they are dispatched.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Selectors;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class FetchClassificationMappingsForBorehole : AsyncAction<AppState>
    {
        public const string Type = "FetchClassificationMappingsForBorehole";

        private readonly string boreholeId;
        private readonly string projectId;
        private readonly IClassificationReadModel readModel;
        /// <summary>
        /// When true, the freshness and unsaved-edits checks are bypassed.
        /// </summary>
        private readonly bool force;

        public FetchClassificationMappingsForBorehole(string projectId, string boreholeId, IClassificationReadModel readModel, bool force = false) : base(Type)
        {
            this.boreholeId = boreholeId;
            this.readModel = readModel;
            this.projectId = projectId;
            this.force = force;
        }

        public override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            return Run(dispatch, getState, cancellationToken, projectId, boreholeId, readModel, force);
        }

        public static async Task Run(Action<Message> dispatch,
                                     Func<AppState> getState,
                                     CancellationToken cancellationToken,
                                     string projectId,
                                     string boreholeId,
                                     IClassificationReadModel readModel,
                                     bool force = false)
        {
            getState().GetProject(projectId);
            var spectralClassificationState = getState().GetBorehole(boreholeId).SpectralClassification;

            // Skips the fetch when there is no borehole or, unless forced (discarding the unsaved
            // edits), when unsaved mineral class mappings exist (so they are not overwritten) or
            // the stored mappings are still fresh.
            if (boreholeId == null ||
                !force && (spectralClassificationState.UnsavedMineralClassMappings.Object.Any() ||
                spectralClassificationState.ClassificationMappings.IsFresh()))
                return;

            // Started is sent only after the guard passes, so every Started is followed by exactly
            // one Success or Failure.
            dispatch(new FetchClassificationMappingsForBoreholeStarted(projectId, boreholeId));

            try
            {

              // OrderBy is a stable sort, so mappings whose sensors share a hyperspectral index
              // keep the order the read model returned.
              var classificationMappings = (await readModel.GetClassification(projectId, boreholeId)).OrderBy(x => x.SensorId.GetHyperSpectralIndex()).ToList();

              dispatch(new FetchClassificationMappingsForBoreholeSuccess(projectId, boreholeId, classificationMappings));
            }
            catch (Exception exception)
            {
                // Any error from the read model or from the sort is sent as Failure; the earlier
                // Started is not withdrawn.
                dispatch(new FetchClassificationMappingsForBoreholeFailure(projectId, boreholeId, exception));
            }
        }
    }
}
