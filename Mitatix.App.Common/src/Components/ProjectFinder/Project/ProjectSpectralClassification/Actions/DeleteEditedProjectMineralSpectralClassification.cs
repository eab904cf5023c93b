/*
 * Discards a project's edited used mineral groups on the server and reports the result. The work
 * lives in the static Run so other actions can call it directly, as the combined
 * discard-and-delete action does; Execute only forwards its fields. Run reads the project's
 * spectral classification state and skips everything when the edited groups convert to an empty
 * list. Otherwise it dispatches Started, calls the writer, and then dispatches Success with the
 * returned groups and modified date, or Done when the reply reports no change. Any exception ends
 * in a Failure message.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class DeleteEditedProjectMineralSpectralClassification : AsyncAction<AppState>
    {
        public const string Type = "DeleteEditedProjectMineralSpectralClassification";
        /// <summary>
        /// Performs the server-side discard; it is supplied by the caller and used only by passing
        /// it into Run.
        /// </summary>
        private IProjectMineralGroupWriteModel writer;
        private string projectId;

        public DeleteEditedProjectMineralSpectralClassification(string projectId, IProjectMineralGroupWriteModel writer) : base(Type)
        {
            this.writer = writer;
            this.projectId = projectId;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            await DeleteEditedProjectMineralSpectralClassification.Run(dispatch, getState, cancellationToken, projectId, writer);
        }

        /// <summary>
        /// Takes everything as parameters instead of instance fields, so another action can run
        /// this sequence without constructing this action.
        /// </summary>
        public static async Task Run(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken, string projectId, IProjectMineralGroupWriteModel writer)
        {
            try
            {
                // Reading the state happens inside the try, so an exception here, such as one from
                // a null section, is dispatched as Failure.
                var state = getState.Invoke().GetProject(projectId).SpectralClassification;

                // With no edited groups there is nothing to discard, so it returns without
                // dispatching anything, not even Started or Done, and handlers receive no outcome
                // message for this call.
                if (state.EditableUsedMineralGroups.Object.ToUsedMineralGroup().Count == 0)
                    return;

                dispatch(new DeleteEditedProjectMineralSpectralClassificationStarted(projectId));

                // Sends the project's last known ModifiedDate of its mineral groups with the
                // request; the reply reports whether anything changed.
                var json = await writer.DiscardEditedProjectUsedMineralGroup(projectId, state.ProjectMineralGroups.ModifiedDate);

                // With DidChange the returned groups and modified date go out in Success;
                // otherwise Done closes the operation begun by Started and carries no new data.
                if (json.DidChange)
                {
                    dispatch(new DeleteEditedProjectMineralSpectralClassificationSuccess(projectId,
                        json.Data,
                        json.ModifiedDate));
                }
                else
                {
                    dispatch(new DeleteEditedProjectMineralSpectralClassificationDone(projectId));
                }
            }
            catch (Exception e)
            {
                dispatch(new DeleteEditedProjectMineralSpectralClassificationFailure(projectId, e));
            }
        }
    }

    public class DeleteEditedProjectMineralSpectralClassificationStarted : Message, IProjectSpecific
    {
        public const string Type = "DeleteEditedProjectMineralSpectralClassificationStarted";

        public DeleteEditedProjectMineralSpectralClassificationStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class DeleteEditedProjectMineralSpectralClassificationDone : Message, IProjectSpecific
    {
        public const string Type = "DeleteEditedProjectMineralSpectralClassificationDone";

        public DeleteEditedProjectMineralSpectralClassificationDone(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class DeleteEditedProjectMineralSpectralClassificationSuccess : Message, IProjectSpecific
    {
        public const string Type = "DeleteEditedProjectMineralSpectralClassificationSuccess";

        /// <summary>
        /// The modified date is nullable and is stored as received, null included.
        /// </summary>
        public DeleteEditedProjectMineralSpectralClassificationSuccess(string projectId, List<ProjectMineralGroup> projectMineralGroups, DateTime? modifiedDate) : base(Type)
        {
            ProjectId = projectId;
            MineralGroups = projectMineralGroups;
            ModifiedDate = modifiedDate;
        }

        public List<ProjectMineralGroup> MineralGroups { get; }
        public string ProjectId { get; }
        public DateTime? ModifiedDate { get; }
    }

    public class DeleteEditedProjectMineralSpectralClassificationFailure : Message, IProjectSpecific
    {
        public const string Type = "DeleteEditedProjectMineralSpectralClassificationFailure";

        public DeleteEditedProjectMineralSpectralClassificationFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public Exception Exception { get; }
    }
}
