/*
 * Fetches the segment-editing lock for one borehole as an asynchronous action. It dispatches
 * FetchSegmentEditingBoreholeLockStarted first, then awaits the retriever in two steps. On success
 * it dispatches FetchSegmentEditingBoreholeLockSuccess with the lock data. Any exception from
 * either step, including cancellation through the token, dispatches
 * FetchSegmentEditingBoreholeLockFailed instead, so every run ends with exactly one of these two
 * messages.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    internal class FetchSegmentEditingBoreholeLock :
        AsyncAction<AppState>
    {
        public const string Type = nameof(FetchSegmentEditingBoreholeLock);

        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly ILockRetriever _lockRetriever;
        /// <summary>
        /// Forwarded unchanged to GetLockData; this action does not read it otherwise.
        /// </summary>
        private readonly bool _force;

        public FetchSegmentEditingBoreholeLock(
            string projectId,
            string boreholeId,
            ILockRetriever lockRetriever,
            bool force) :
            base(Type)
        {
            _boreholeId = boreholeId;
            _projectId = projectId;
            _lockRetriever = lockRetriever;
            _force = force;
        }
        
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new FetchSegmentEditingBoreholeLockStarted(_projectId, _boreholeId));

            try
            {
                // The first await resolves the lock object for this project and borehole. The
                // second await reads its data; only this step receives the cancellation token.
                var lockData = await (await _lockRetriever.GetSegmentEditingLock(_projectId, _boreholeId))
                    .GetLockData(_force, cancellationToken);

                dispatch(new FetchSegmentEditingBoreholeLockSuccess(
                    _projectId, _boreholeId, lockData));
            }
            catch (Exception e)
            {
                dispatch(new FetchSegmentEditingBoreholeLockFailed(
                    _projectId, _boreholeId, e));
            }
        }
    }
}
