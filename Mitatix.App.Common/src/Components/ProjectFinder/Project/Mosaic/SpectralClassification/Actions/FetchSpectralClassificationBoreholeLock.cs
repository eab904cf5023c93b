/*
 * Fetches the spectral classification lock for one borehole of a project as an async action. It
 * dispatches a started message, asks the lock retriever for that borehole's lock object and then
 * asks that object for its data. It ends with either a success message carrying the data or a
 * failed message carrying the exception. All three messages carry the same borehole id, so
 * handlers can match them up.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Locks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    class FetchSpectralClassificationBoreholeLock : AsyncAction<AppState>
    {
        public new const string Type = "FetchSpectralClassificationBoreholeLock";

        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly ILockRetriever _lockRetriever;
        /// <summary>
        /// Passed unchanged to GetLockData together with the cancellation token.
        /// </summary>
        private readonly bool _force;

        public FetchSpectralClassificationBoreholeLock(string projectId, string boreholeId, ILockRetriever lockRetriever, bool force) : base(Type)
        {
            _boreholeId = boreholeId;
            _projectId = projectId;
            _lockRetriever = lockRetriever;
            _force = force;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // Sent before the try block, so a throw from this dispatch leaves Execute without any
            // failed message.
            dispatch(new FetchSpectralClassificationBoreholeLockStarted(_boreholeId));
            try
            {
                var segmentBoreholeLock = await _lockRetriever.GetSpectralClassificationLock(_projectId, _boreholeId);
                var segmentEditLock = await segmentBoreholeLock.GetLockData(_force, cancellationToken);

                // Waits 200 ms after the data arrives and before success is dispatched; this delay
                // does not observe the cancellation token.
                await Task.Delay(200);
                dispatch(new FetchSpectralClassificationBoreholeLockSuccess(_boreholeId, segmentEditLock));
            }
            catch (Exception e)
            {
                // Any exception from either awaited call, including cancellation, ends up here
                // rather than leaving Execute.
                dispatch(new FetchSpectralClassificationBoreholeLockFailed(_boreholeId, e));
            }
        }
    }
}
