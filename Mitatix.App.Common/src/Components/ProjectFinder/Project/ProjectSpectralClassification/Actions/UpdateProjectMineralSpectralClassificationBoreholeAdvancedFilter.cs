/*
 * Builds a replacement borehole filter from a chosen sensor, BoreholeQAQCStates value and
 * classification group, keeping only the name from the project's current filter. The outcome is
 * reported as Started then Success, or as Failure if anything throws. The work lives in static Run
 * so it can be invoked without creating the action, and Execute only forwards its stored fields.
 * Run awaits nothing, so all of its dispatches happen before the returned task completes.
 */
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;

using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    internal class UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilter : AsyncAction<AppState>
    {
        /// <summary>
        /// Captured at construction and passed unchanged to Run when the action executes.
        /// </summary>
        private string projectId;
        private Sensor? sensor;
        private BoreholeQAQCStates? state;
        private ClassificationGroup classificationGroup;
        public const string Type = "UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilter";

        public UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilter(string projectId, Sensor? sensor, BoreholeQAQCStates? state, ClassificationGroup classificationGroup) : base(Type)
        {
            this.projectId = projectId;
            this.sensor = sensor;
            this.state = state;
            this.classificationGroup = classificationGroup;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            await Run(dispatch, getState, cancellationToken, projectId, sensor, state, classificationGroup);
        }

        /// <summary>
        /// Every input arrives as a parameter, and the project is read from getState at call time,
        /// so the filter is built against the state current when Run executes rather than when the
        /// action was created.
        /// </summary>
        public static async Task Run(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken, string projectId, Sensor? sensor, BoreholeQAQCStates? state, ClassificationGroup classificationGroup)
        {
            try
            {
                // Dispatched inside the try, so any later exception, including one from the
                // project lookup, ends in a Failure message.
                dispatch(new UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilterStarted(projectId));

                var spectralClassification = AppStateSelectors.GetProject(getState(), projectId).SpectralClassification;
                // A fresh model is built each time rather than changing the existing filter.
                // Sensor and state are stored even when null, so a null argument leaves that field
                // null instead of keeping the current value.
                var filter = new ProjectMineralSpectralClassificationBoreholeFilterModel();
                filter.Sensor = sensor;
                filter.State = state;
                filter.ClassificationGroup = classificationGroup;
                // With no current filter the name stays at the model's default. For example, a
                // current filter named N combined with a new sensor S gives name N, sensor S, and
                // the given state and group.
                if (spectralClassification.BoreholeFilter.Object != null)
                {
                    filter.Name = spectralClassification.BoreholeFilter.Object.Name;
                }

                dispatch(new UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilterSuccess(projectId, filter));
            }
            catch (Exception e)
            {
                dispatch(new UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilterFailure(projectId, e));
            }
        }  
    }

    public class UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilterStarted : Message, IProjectSpecific
    {
        public const string Type = "UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilterStarted";

        public UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilterStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilterSuccess : Message, IProjectSpecific
    {
        public const string Type = "UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilterSuccess";

        public ProjectMineralSpectralClassificationBoreholeFilterModel Filter { get; }
        public string ProjectId { get; }

        public UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilterSuccess(string projectId, ProjectMineralSpectralClassificationBoreholeFilterModel filter) : base(Type)
        {
            ProjectId = projectId;
            Filter = filter;
        }
    }

    public class UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilterFailure : Message, IProjectSpecific
    {
        public const string Type = "UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilterFailure";

        public UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilterFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public Exception Exception { get; }
    }
}
