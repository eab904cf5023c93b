/*
 * Reloads one project's mineral groups from the server and turns them into editable models. It
 * reports progress through the three message classes declared below. Run first dispatches the
 * started message, then awaits the read model resolved from the container. It then reads the
 * project from the current state and converts the result on a worker thread. Last, it dispatches
 * either the success message with the models or the failure message with the caught exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    /// <summary>
    /// Throws away the local edits of one project's mineral groups: the edited list is fetched
    /// again from the server and rebuilt as the editable grid.
    /// </summary>
    public class DiscardLocalProjectSpectralClassification : AsyncAction<AppState>
    {
        /// <summary>
        /// The class name itself, handed to the base constructor as this action's type; each
        /// message class below follows the same pattern.
        /// </summary>
        public const string Type = nameof(DiscardLocalProjectSpectralClassification);

        private readonly string projectId;

        public DiscardLocalProjectSpectralClassification(string projectId) : base(Type)
        {
            this.projectId = projectId;
        }

        public override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            return Run(dispatch, getState, cancellationToken, projectId);
        }

        /// <summary>
        /// Static so the same reload can be started without building an action instance; Execute
        /// simply forwards its stored project id here.
        /// </summary>
        public static async Task Run(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken, string projectId)
        {
            // Sent before anything is awaited, so it always precedes the success or failure
            // message for the same project.
            dispatch(new DiscardLocalProjectSpectralClassificationStarted(projectId));

            try
            {
                // No modified date is sent, so the server always answers with the whole list.
                var groups = await Mvx.Resolve<IProjectMineralGroupReadModel>().GetEditedProjectUsedMineralGroup(projectId, null);
                // State is read after the fetch completes, so the project reflects the state at
                // that moment, not at dispatch time.
                var project = getState().GetProject(projectId);
                // The conversion runs on the thread pool rather than on the caller's thread.
                var models = await Task.Run(() => groups.Data.ToEditable(project));
                dispatch(new DiscardLocalProjectSpectralClassificationSuccess(projectId, models));
            }
            catch (Exception e)
            {
                // Any exception from resolving, fetching or converting ends up here, so the
                // returned task completes without faulting.
                dispatch(new DiscardLocalProjectSpectralClassificationFailure(projectId, e));
            }
        }
    }

    public class DiscardLocalProjectSpectralClassificationStarted : EditableUsedMineralGroupModelStarted,
        IProjectSpecific
    {
        public override string ProjectId { get; }

        public const string Type = nameof(DiscardLocalProjectSpectralClassificationStarted);

        public DiscardLocalProjectSpectralClassificationStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }

    public class DiscardLocalProjectSpectralClassificationSuccess : EditableUsedMineralGroupModelSuccess,
        IProjectSpecific
    {
        public override string ProjectId { get; }

        public const string Type = nameof(DiscardLocalProjectSpectralClassificationSuccess);

        public override List<EditableUsedMineralGroupModel> MineralGroupModels { get; }

        public DiscardLocalProjectSpectralClassificationSuccess(string projectId,
            List<EditableUsedMineralGroupModel> mineralGroupModels) : base(Type)
        {
            ProjectId = projectId;
            MineralGroupModels = mineralGroupModels;
        }
    }

    public class DiscardLocalProjectSpectralClassificationFailure : EditableUsedMineralGroupModelFailure,
        IProjectSpecific
    {
        public override string ProjectId { get; }

        public const string Type = nameof(DiscardLocalProjectSpectralClassificationFailure);

        public override Exception Exception { get; }

        public DiscardLocalProjectSpectralClassificationFailure(string projectId, Exception exception)
            : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }
    }
}
