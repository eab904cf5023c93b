/*
 * Marks one borehole's spectral classification as locked and publishes the resulting lock data.
 * Execute dispatches a started message and gets the borehole's lock from the lock retriever. It
 * writes save-format data with the lock flag set, no unlock reason, and the completeness flag
 * given at construction. It then dispatches a success message with the lock data the write
 * returned, or a failure message with the exception. These messages identify only the borehole,
 * not the project.
 */
using System;
using System.Threading;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Locks.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using JetBrains.Annotations;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class LockSpectralClassificationForBorehole : AsyncAction<AppState>
    {
        public new const string Type = "LockSpectralClassificationForBorehole";

        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly ILockRetriever _lockRetriever;
        /// <summary>
        /// Passed straight into the saved lock data as isComplete; this action does not interpret
        /// it.
        /// </summary>
        private readonly bool _isComplete;
        public LockSpectralClassificationForBorehole(
            [NotNull] string projectId,
            [NotNull] string boreholeId,
            bool isComplete,
            [NotNull] ILockRetriever lockRetriever)
            : base(Type)
        {
            _boreholeId = boreholeId;
            _projectId = projectId;
            _lockRetriever = lockRetriever;
            _isComplete = isComplete;
        }

        public override async System.Threading.Tasks.Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // Sent before the try block, so it goes out on every run, ahead of either Success or
            // Failure.
            dispatch(new LockSpectralClassificationForBoreholeStarted(_boreholeId));

            try
            {
                AppState state = getState();

                IBoreholeLock<ISpectralClassificationLockData,
                    SpectralClassificationBoreholeLockDataSaveFormat> spectralClassificationLock =
                    await _lockRetriever.GetSpectralClassificationLock(_projectId, _boreholeId);

                // Every field written is fixed except isComplete: the lock flag is always set and
                // unlockReason is always sent as null.
                SpectralClassificationBoreholeLockDataSaveFormat lockDataSaveFormat = new SpectralClassificationBoreholeLockDataSaveFormat
                {
                    isBoreholeLocked = true,
                    unlockReason = null,
                    isComplete = _isComplete
                };

                // The success message carries the lock data that SetLockData returns, not
                // lockDataSaveFormat itself.
                ISpectralClassificationLockData newLockData = await spectralClassificationLock.SetLockData(
                    lockDataSaveFormat,
                    cancellationToken);

                dispatch(new LockSpectralClassificationForBoreholeSuccess(_boreholeId, newLockData));
            }
            catch (Exception exception)
            {
                // Errors from getting or writing the lock end here as a message, and the task
                // returned by Execute completes normally.
                dispatch(new LockSpectralClassificationForBoreholeFailed(_boreholeId, exception));
            }
        }
    }

    public class LockSpectralClassificationForBoreholeStarted : Message, IBoreholeSpecific
    {
        public new const string Type = "LockSpectralClassificationForBoreholeStarted";

        public string BoreholeId { get; }

        public LockSpectralClassificationForBoreholeStarted(string boreholeId) : base(Type)
        {
            BoreholeId = boreholeId;
        }
    }

    /// <summary>
    /// Besides the borehole id, it exposes the new lock data through the
    /// ISpectralClassificationLockRetrievalSuccess interface.
    /// </summary>
    public class LockSpectralClassificationForBoreholeSuccess : Message, ISpectralClassificationLockRetrievalSuccess, IBoreholeSpecific
    {
        public new const string Type = "LockSpectralClassificationForBoreholeSuccess";
        public string BoreholeId { get; }
        public ISpectralClassificationLockData Lock { get; }

        public LockSpectralClassificationForBoreholeSuccess(string boreholeId, ISpectralClassificationLockData @lock) : base(Type)
        {
            BoreholeId = boreholeId;
            Lock = @lock;
        }
    }

    /// <summary>
    /// Implements IBoreholeLockRetrievalFailed, so a failed lock write is typed as a lock retrieval
    /// failure.
    /// </summary>
    public class LockSpectralClassificationForBoreholeFailed : Message, IBoreholeLockRetrievalFailed, IBoreholeSpecific
    {
        public new const string Type = "LockSpectralClassificationForBoreholeFailed";
        public string BoreholeId { get; }
        public Exception Exception { get; }

        public LockSpectralClassificationForBoreholeFailed(string boreholeId, Exception exception) : base(Type)
        {
            BoreholeId = boreholeId;
            Exception = exception;
        }
    }
}
