/*
 * Chains two steps for one project: it first discards the local spectral classification edits,
 * then runs the server-side delete of the edited mineral groups.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    class DiscardAndDeleteEditedProjectMineralSpectralClassification : AsyncAction<AppState>
    {
        public const string Type = "DiscardAndDeleteEditedProjectMineralSpectralClassification";
        private readonly string projectId;
        private readonly IProjectMineralGroupWriteModel writer;

        public DiscardAndDeleteEditedProjectMineralSpectralClassification(string projectId, IProjectMineralGroupWriteModel writer) : base(Type)
        {
            this.projectId = projectId;
            this.writer = writer;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // The delete starts only after the discard's Run completes, so the delete's getState
            // call and its empty-list check see the state as it stands after the discard.
            await DiscardLocalProjectSpectralClassification.Run(dispatch, getState, cancellationToken, projectId);
            await DeleteEditedProjectMineralSpectralClassification
                .Run(dispatch, getState, cancellationToken, projectId, writer);
        }
    }
}
