/*
 * Runs automatic colour assignment over a project's editable used mineral groups as an
 * asynchronous store action. Execute dispatches AutoAssignColoursStarted and then passes the
 * groups from the current state to Colourizer.Colourize on a thread pool thread. If that returns,
 * it dispatches AutoAssignColoursSuccess; if anything throws, it dispatches
 * AutoAssignColoursFailure with the exception.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
    using Mitatix.App.Common.Redux;

    /// <summary>
    /// The message used by ActionAssignColour for the AutoAssignColours borehole action.
    /// </summary>
    public class AutoAssignColours : AsyncAction<AppState>
    {
        public const string Type = "AutoAssignColours";

        private readonly string projectId;

        /// <summary>
        /// A command that assigns colours to mineral groups that probably belong in the same namespace automatically
        /// </summary>
        /// <param name="projectId"> The id of the project to operate on. </param>
        public AutoAssignColours(string projectId) : base(Type)
        {
            this.projectId = projectId;
        }

        /// <inheritdoc />
        public override async System.Threading.Tasks.Task Execute(System.Action<Message> dispatch, System.Func<AppState> getState, System.Threading.CancellationToken cancellationToken)
        {
            // Sent before the try block, so listeners see Started ahead of the Success or Failure
            // that follows.
            dispatch(new AutoAssignColoursStarted(this.projectId));

            try
            {
                var state = getState();
                var currentProjectMineralGroups = state.MineralState.Minerals;
                var mineralGroups = state.MineralState.MineralGroups;

                // The state is read when Execute runs, not when the action is created.
                var projectState = AppStateSelectors.GetProject(state, this.projectId);

                // Colourize;
                var usedMinerals = projectState.SpectralClassification.EditableUsedMineralGroups.Object;
                // Colourize is handed the very group objects held in the store, and the Success
                // message carries only the project id.
                await System.Threading.Tasks.Task.Run(() => Colourizer.Colourize(usedMinerals));

                dispatch(new AutoAssignColoursSuccess(this.projectId));
            }
            catch (System.Exception ex)
            {
                // Any exception, including one from the project lookup, is reported here instead
                // of being thrown from Execute.
                dispatch(new AutoAssignColoursFailure(this.projectId, ex));
            }
        }
    }

    /// <summary>
    /// Each of the three outcome messages derives from the matching EditableUsedMineralGroupModel
    /// base message and overrides ProjectId.
    /// </summary>
    public class AutoAssignColoursStarted : EditableUsedMineralGroupModelStarted, IProjectSpecific
    {
        public const string Type = "AutoAssignColoursStarted";

        public AutoAssignColoursStarted(string projectId) : base(AutoAssignColoursStarted.Type)
        {
            this.ProjectId = projectId;
        }

        /// <inheritdoc />
        public override string ProjectId { get; }
    }

    public class AutoAssignColoursSuccess : EditableUsedMineralGroupModelSuccess, IProjectSpecific
    {
        public const string Type = "AutoAssignColoursSuccess";

        public AutoAssignColoursSuccess(string projectId) : base(AutoAssignColoursSuccess.Type)
        {
            this.ProjectId = projectId;
        }

        /// <inheritdoc />
        public override string ProjectId { get; }
    }

    public class AutoAssignColoursFailure : EditableUsedMineralGroupModelFailure, IProjectSpecific
    {
        public const string Type = "AutoAssignColoursFailure";

        public AutoAssignColoursFailure(string projectId, System.Exception exception) : base(AutoAssignColoursFailure.Type)
        {
            this.ProjectId = projectId;
            this.Exception = exception;
        }

        /// <inheritdoc />
        public override string ProjectId { get; }

        /// <inheritdoc />
        public override System.Exception Exception { get; }
    }
}
