/*
 * Refreshes the spectral classification lock data for one borehole, but only while that borehole's
 * classification state is being actively edited. Execute collects the last-updated times of four
 * parts of the state and returns without doing anything if the newest is more than two minutes
 * old. Otherwise it gets the lock from the lock retriever, reads its data, and dispatches a
 * success message with it or a failure message with the exception. No started message is
 * dispatched.
 */
using System;
using System.Linq;
using System.Threading;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Locks.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using JetBrains.Annotations;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    internal class FetchSpectralClassificationBoreholeLockInBackground : AsyncAction<AppState>
    {
        public new const string Type = "FetchSpectralClassificationBoreholeLockInBackground";

        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly ILockRetriever _lockRetriever;

        public FetchSpectralClassificationBoreholeLockInBackground(
            [NotNull] string projectId,
            [NotNull] string boreholeId,
            [NotNull] ILockRetriever lockRetriever)
            : base(Type)
        {
            _boreholeId = boreholeId;
            _projectId = projectId;
            _lockRetriever = lockRetriever;
        }

        public override async System.Threading.Tasks.Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            SpectralClassificationState spectralClassificationState =
                AppStateSelectors.GetBoreholeState(getState(), _boreholeId).SpectralClassification;

            // Max over nullable dates skips nulls. If all four are null, Max returns null, the
            // comparison below is false, and the lock is still fetched. Example: if the newest
            // update was 90 seconds ago, Max is later than the two-minute cutoff and the fetch
            // runs; if it was 3 minutes ago, the method returns with no message.
            DateTime?[] dates =
            {
                spectralClassificationState.SelectedSpectralClassificationFilter.LastUpdated,
                spectralClassificationState.ClassificationMappings.LastUpdated,
                spectralClassificationState.EditableMineralClassMappings.LastUpdated,
                spectralClassificationState.SelectedClassNumbers.LastUpdated
            };

            // only refresh the lock while the data has been changed within the last 2 minutes
            if (dates.Max() < (DateTime.Now - TimeSpan.FromMinutes(2)))
            {
                return;
            }

            try
            {
                IBoreholeLock<ISpectralClassificationLockData, SpectralClassificationBoreholeLockDataSaveFormat> spectralClassificationLock =
                    await _lockRetriever.GetSpectralClassificationLock(_projectId, _boreholeId);

                ISpectralClassificationLockData lockData = await spectralClassificationLock.GetLockData(false, cancellationToken);

                dispatch(new FetchSpectralClassificationBoreholeLockSuccess(_boreholeId, lockData));
            }
            catch (Exception exception)
            {
                // Any failure in getting the lock or reading its data ends here as a message, and
                // Execute does not rethrow.
                dispatch(new FetchSpectralClassificationBoreholeLockFailed(_boreholeId, exception));
            }
        }
    }
}
