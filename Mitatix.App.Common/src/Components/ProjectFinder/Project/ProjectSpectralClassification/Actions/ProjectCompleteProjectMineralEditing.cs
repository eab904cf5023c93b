/*
 * Finishes mineral editing for a project in three ordered steps: it saves the pending spectral
 * classification edits, takes the project mineral lock, and then asks for the product generation
 * dialog. Each step starts only after the previous one has completed. If an awaited step throws,
 * the remaining steps are skipped and a single CompleteProjectMineralEditingFailure carrying the
 * exception is dispatched instead, so the dialog is requested only after both the save and the
 * lock have returned normally.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    class CompleteProjectMineralEditing : AsyncAction<AppState>
    {
        public const string Type = "CompleteProjectMineralEditing";
        private IProjectMineralGroupWriteModel writer;
        private ILockRetriever lockRetriever;
        private string projectId;
        /// <summary>
        /// Handed to the save step together with the mineral group writer; this action does not
        /// call either writer itself.
        /// </summary>
        private readonly IClassificationWriteModel classificationWriter;

        public CompleteProjectMineralEditing(
            string projectId, 
            IProjectMineralGroupWriteModel writer, 
            ILockRetriever lockRetriever,
            IClassificationWriteModel classificationWriter
            ) : base(Type)
        {
            this.writer = writer;
            this.projectId = projectId;
            this.lockRetriever = lockRetriever;
            this.classificationWriter = classificationWriter;
        }

        public override async Task Execute(
            Action<Message> dispatch,
            Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            try
            {
                await SaveProjectSpectralClassificationPendingEdits
                    .Run(dispatch, getState, cancellationToken, projectId, writer, classificationWriter);
                // The lock is requested only after the save has returned, so a save that throws
                // never leads to a lock attempt.
                await LockProjectMineralLock.Run(dispatch, getState, cancellationToken, projectId, true, lockRetriever);

                dispatch(new ShowProjectMineralProductGenerationDialog(projectId));
            }
            catch (Exception e)
            {
                dispatch(new CompleteProjectMineralEditingFailure(projectId, e));
            }
        }
    }

    public class CompleteProjectMineralEditingFailure : Message, IProjectSpecific
    {
        public const string Type = "CompleteProjectMineralEditingFailure";

        public CompleteProjectMineralEditingFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public Exception Exception { get; }
    }
}
