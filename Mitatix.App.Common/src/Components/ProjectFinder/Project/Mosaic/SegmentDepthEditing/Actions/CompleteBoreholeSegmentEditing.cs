/*
 * Marks a borehole's segment editing as finished by writing locked data into its segment-editing
 * lock, and reports progress through dispatched messages. Execute first dispatches a Started
 * message. It then fetches the lock for the project and borehole from the injected retriever and
 * saves lock data with isBoreholeLocked set to true and no unlock reason. On success the lock
 * returned by the save goes out in a Success message, while any exception from fetching or saving
 * becomes a Failed message instead of reaching the caller.
 */
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Locks.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    public class CompleteBoreholeSegmentEditing : AsyncAction<AppState>
    {
        public const string Type = "CompleteBoreholeSegmentEditing";

        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly ILockRetriever _lockRetriever;

        public CompleteBoreholeSegmentEditing(string projectId, string boreholeId, ILockRetriever lockRetriever)
            : base(Type)
        {
            _boreholeId = boreholeId;
            _projectId = projectId;
            _lockRetriever = lockRetriever;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                dispatch(new CompleteBoreholeSegmentEditingStarted(_projectId, _boreholeId));

                try
                {
                    var state = getState();
                    var boreholeLock = await _lockRetriever.GetSegmentEditingLock(_projectId, _boreholeId);
                    // The cancellation token is passed only to the save; the lock fetch above is
                    // called without one.
                    var updatedLock = await boreholeLock.SetLockData(new SegmentEditingBoreholeLockDataSaveFormat()
                    {
                        isBoreholeLocked = true,
                        unlockReason = null
                    }, cancellationToken);
                    // The message carries the lock object returned by the save, not the one
                    // fetched before it.
                    dispatch(new CompleteBoreholeSegmentEditingSuccess(_projectId, _boreholeId, updatedLock));
                }
                catch (Exception e)
                {
                    dispatch(new CompleteBoreholeSegmentEditingFailed(_projectId, _boreholeId, e));
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }
    }
}
