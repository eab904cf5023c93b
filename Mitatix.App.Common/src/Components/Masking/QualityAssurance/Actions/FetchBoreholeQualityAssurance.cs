/*
 * Async action that loads QA/QC metadata for one borehole and reports progress through Started,
 * Success and Failed messages. Execute first reads the current state so it can skip the load when
 * one is already running or the data is still fresh, unless force is set.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Quality;
using Mitatix.App.Common.Components.Masking.QualityAssurance.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance.Actions
{
    public class FetchBoreholeQualityAssurance : AsyncAction<AppState>
    {
        public const string Type = "FetchBoreholeQualityAssurance";

        private readonly string _projectId;
        private readonly string _boreholeId;

        private readonly IQualityStore _qualityStore;

        private readonly bool _force;

        public FetchBoreholeQualityAssurance(
            string projectId,
            string boreholeId,
            IQualityStore qualityStore,
            bool force)
            : base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;

            _qualityStore = qualityStore;

            _force = force;
        }

        public override async Task Execute(
            Action<Message> dispatch,
            Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            var state = getState();

            var updateObject = QualityAssuranceStateSelectors.GetOrCreateBoreholeQAQCStateUpdateObject(
                state.MaskingState.QualityAssurance,
                _projectId,
                _boreholeId);

            // A busy load is never duplicated, even with force, because force only bypasses the
            // freshness check. For example, fresh data with force false returns without
            // dispatching anything.
            if (updateObject.IsBusy || (updateObject.IsFresh() && !_force))
                return;

            // Dispatched before any await, so handlers can see that the load is in progress.
            dispatch(new FetchBoreholeQualityAssuranceStarted(_projectId, _boreholeId));

            try
            {
                // Makes two sequential calls: it fetches the borehole's QA/QC object, then its
                // metadata. If either throws, control goes to the catch below.
                var borehole = await _qualityStore.GetBoreholeQAQC(_projectId, _boreholeId, cancellationToken);
                var qaqcMetaData = await borehole.GetQAQCMetaData(cancellationToken);

                // The result is stamped with the local completion time.
                dispatch(new FetchBoreholeQualityAssuranceSuccess(_projectId, _boreholeId, qaqcMetaData, DateTime.Now));
            }
            catch (Exception e)
            {
                // Any exception from the store calls, including cancellation, becomes a Failed
                // message instead of being rethrown.
                dispatch(new FetchBoreholeQualityAssuranceFailed(_projectId, _boreholeId, e));
            }
        }
    }
}
