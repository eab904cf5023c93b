using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Locks.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.ViewModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    /// <summary>
    /// Unlock a borehole so the segment continuity can no longer be edited.
    /// </summary>
    internal class UnlockBoreholeForSegmentEditing : AsyncAction<AppState>
    {
        public const string Type = "UnlockBoreholeForSegmentEditing";

        /// <summary>
        /// The _project id.
        /// </summary>
        private readonly string _projectId;

        /// <summary>
        /// The _borehole id.
        /// </summary>
        private readonly string _boreholeId;

        /// <summary>
        /// The _lock retriever.
        /// </summary>
        private readonly ILockRetriever _lockRetriever;

        /// <summary>
        /// The _unlock reason.
        /// </summary>
        private readonly string _unlockReason;

        /// <summary>
        ///  Initializes a new instance of the <see cref="UnlockBoreholeForSegmentEditing"/> class.
        ///  Constructor which takes a project, borehole, unlock reason, and lock
        /// retriever.
        /// </summary>
        /// <param name="projectId">The project id.</param>
        /// <param name="boreholeId">The borehole id.</param>
        /// <param name="unlockReason">The unlock reason.</param>
        /// <param name="lockRetriever">The lock retriever.</param>
        public UnlockBoreholeForSegmentEditing(string projectId, string boreholeId, string unlockReason, ILockRetriever lockRetriever) : base(Type)
        {
            _boreholeId = boreholeId;
            _projectId = projectId;
            _unlockReason = unlockReason;
            _lockRetriever = lockRetriever;
        }

        /// <summary>
        ///  Executes an unlock borehole action.
        /// </summary>
        /// <param name="dispatch">
        /// The dispatch.
        /// </param>
        /// <param name="getState">
        /// The get state.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // Started is dispatched before anything else, so every run of this action ends in
            // exactly one Success or Failed message after it, even when the reason is missing.
            dispatch(new UnlockBoreholeForSegmentEditingStarted(_projectId, _boreholeId));
            try
            {
                // The returned state is thrown away; this action reads nothing from it.
                getState();
                // The lock is fetched before the reason is checked, so a failure to fetch the lock
                // is reported ahead of a missing reason.
                var lockableBorehole =
                    await _lockRetriever.GetSegmentEditingLock(_projectId, _boreholeId);
                // A null or empty reason is refused. Throwing here goes through the catch below
                // and becomes an UnlockBoreholeForSegmentEditingFailed message, not an unhandled
                // exception.
                if (string.IsNullOrEmpty(_unlockReason))
                {
                    throw new ArgumentException("Need to give a reason to unlock the borehole");
                }

                // Only the unlocked state and the reason are sent; the other lock fields are not
                // set in this save format.
                var dto =
                    new SegmentEditingBoreholeLockDataSaveFormat
                    {
                        isBoreholeLocked = false,
                        unlockReason = _unlockReason
                    };

                var result =
                    await lockableBorehole.SetLockData(dto, cancellationToken);
                // The lock data returned by the service is handed on, so that the state reflects
                // what was actually saved.
                dispatch(new UnlockBoreholeForSegmentEditingSuccess(_projectId, _boreholeId, result));
            }
            catch (Exception e)
            {
                // Any exception is caught here, including a cancellation through the token.
                dispatch(new UnlockBoreholeForSegmentEditingFailed(_projectId, _boreholeId, e));
            }
        }
    }
}
