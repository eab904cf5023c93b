/*
 * Saves a project's pending spectral classification edits and then takes the project's mineral
 * lock, as one async action. Execute awaits SaveProjectSpectralClassificationPendingEdits before
 * LockProjectMineralLock, so locking starts only after the save step returns. The file also
 * defines abstract started, success and failure message bases for the mineral lock. Each carries
 * the project id, success adds the lock data and failure the exception. Subclasses supply the type
 * string.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class SaveAndLockProjectMineralLock : AsyncAction<AppState>
    {
        public const string Type = "SaveAndLockProjectMineralLock";
        private readonly string projectId;
        private readonly ILockRetriever lockRetriever;
        private readonly bool isComplete;
        private readonly IProjectMineralGroupWriteModel mineralWriter;
        private readonly IClassificationWriteModel classificationWriter;

        /// <summary>
        /// The write models go to the save step, and the lock retriever and isComplete go to the
        /// lock step.
        /// </summary>
        public SaveAndLockProjectMineralLock(string projectId, bool isComplete, ILockRetriever lockRetriever, IProjectMineralGroupWriteModel writer, IClassificationWriteModel classificationWriter)
            : base(Type)
        {
            this.projectId = projectId;
            this.lockRetriever = lockRetriever;
            this.isComplete = isComplete;
            mineralWriter = writer;
            this.classificationWriter = classificationWriter;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // This step has no try/catch here. If it throws, the exception leaves Execute and the
            // lock step does not run.
            await SaveProjectSpectralClassificationPendingEdits.Run(dispatch, getState, cancellationToken, projectId, mineralWriter, classificationWriter);
            // isComplete is passed through unchanged, so its effect is decided inside the lock
            // step.
            await LockProjectMineralLock.Run(dispatch, getState, cancellationToken, projectId, isComplete, lockRetriever);
        }
    }

    /// <summary>
    /// Base for lock-started messages. The concrete type string comes from the subclass so reducers
    /// can tell the variants apart.
    /// </summary>
    public abstract class ProjectMineralLockStarted : Message, IProjectSpecific
    {
        public ProjectMineralLockStarted(string projectId, string type)
            : base(type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public abstract class ProjectMineralLockSuccess : Message, IProjectSpecific
    {
        /// <summary>
        /// The lock data returned by the lock step, so the state can hold it after success.
        /// </summary>
        public IProjectMineralLockData ProjectLock { get; }

        public string ProjectId { get; }

        public ProjectMineralLockSuccess(string projectId, IProjectMineralLockData projectLock, string type)
            : base(type)
        {
            ProjectId = projectId;
            ProjectLock = projectLock;
        }
    }

    /// <summary>
    /// Base for lock-failure messages, carrying the exception that stopped the lock step.
    /// </summary>
    public abstract class ProjectMineralLockFailed : Message, IProjectSpecific
    {
        public ProjectMineralLockFailed(string projectId, Exception exception, string type) : base(type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public Exception Exception { get; }
    }
}
