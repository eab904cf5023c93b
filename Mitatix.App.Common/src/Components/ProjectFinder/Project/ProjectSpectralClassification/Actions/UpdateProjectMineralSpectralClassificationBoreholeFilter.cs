/*
 * Replaces the name in the project's borehole filter while keeping its sensor, state and
 * classification group, the reverse of the advanced-filter action, which keeps the name and
 * replaces the rest. Execute forwards its stored project id and borehole name to static Run. Run
 * reads the current state, builds a new filter model and dispatches Started then Success, or
 * Failure on any exception. Run awaits nothing, so it completes before returning.
 */
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels;

using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    internal class UpdateProjectMineralSpectralClassificationBoreholeFilter : AsyncAction<AppState>
    {
        private string projectId;
        private string boreholeName;
        public const string Type = "UpdateProjectMineralSpectralClassificationBoreholeFilter";

        public UpdateProjectMineralSpectralClassificationBoreholeFilter(string projectId, string boreholeName) : base(Type)
        {
            this.projectId = projectId;
            this.boreholeName = boreholeName;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            await Run(dispatch, getState, cancellationToken, projectId, boreholeName);
        }

        /// <summary>
        /// The project is read when Run executes, so the carried-over fields reflect the filter at
        /// that moment.
        /// </summary>
        public static async Task Run(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken, string projectId, string boreholeName)
        {
            try
            {
                dispatch(new UpdateProjectMineralSpectralClassificationBoreholeFilterStarted(projectId));

                var spectralClassification = AppStateSelectors.GetProject(getState(), projectId).SpectralClassification;
                var filter = new ProjectMineralSpectralClassificationBoreholeFilterModel();
                // The name is taken as given, null included, and only the other three fields come
                // from the existing filter.
                filter.Name = boreholeName;
                // With no current filter, sensor, state and group stay at the model's defaults.
                // For example, an existing filter with name A and sensor S, renamed to B, yields
                // name B with sensor S kept.
                if (spectralClassification.BoreholeFilter.Object != null)
                {
                    filter.Sensor = spectralClassification.BoreholeFilter.Object.Sensor;
                    filter.State = spectralClassification.BoreholeFilter.Object.State;
                    filter.ClassificationGroup = spectralClassification.BoreholeFilter.Object.ClassificationGroup;
                }

                dispatch(new UpdateProjectMineralSpectralClassificationBoreholeFilterSuccess(projectId, filter));
            }
            catch (Exception e)
            {
                // A failure such as a missing project state is reported as a message rather than
                // faulting the task.
                dispatch(new UpdateProjectMineralSpectralClassificationBoreholeFilterFailure(projectId, e));
            }
        }  
    }

    public class UpdateProjectMineralSpectralClassificationBoreholeFilterStarted : Message, IProjectSpecific
    {
        public const string Type = "UpdateProjectMineralSpectralClassificationBoreholeFilterStarted";

        public UpdateProjectMineralSpectralClassificationBoreholeFilterStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class UpdateProjectMineralSpectralClassificationBoreholeFilterSuccess : Message, IProjectSpecific
    {
        public const string Type = "UpdateProjectMineralSpectralClassificationBoreholeFilterSuccess";

        public ProjectMineralSpectralClassificationBoreholeFilterModel Filter { get; }
        public string ProjectId { get; }

        public UpdateProjectMineralSpectralClassificationBoreholeFilterSuccess(string projectId, ProjectMineralSpectralClassificationBoreholeFilterModel filter) : base(Type)
        {
            ProjectId = projectId;
            Filter = filter;
        }
    }

    public class UpdateProjectMineralSpectralClassificationBoreholeFilterFailure : Message, IProjectSpecific
    {
        public const string Type = "UpdateProjectMineralSpectralClassificationBoreholeFilterFailure";

        public UpdateProjectMineralSpectralClassificationBoreholeFilterFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public Exception Exception { get; }
    }
}
