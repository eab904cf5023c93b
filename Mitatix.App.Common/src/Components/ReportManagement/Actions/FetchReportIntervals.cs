/*
 * Async action that loads report interval settings for one borehole into state through the read
 * model. It first looks the borehole up in the current state and stops there if the borehole is
 * missing, or if the settings already present are fresh and no refresh was forced. Otherwise it
 * dispatches Started, then Success with the loaded list or Failed with the caught exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class FetchReportIntervals: AsyncAction<AppState>
    {
        private readonly IReportIntervalReadModel _readModel;
        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly bool _force;

        public FetchReportIntervals(
            IReportIntervalReadModel readModel,
            string projectId,
            string boreholeId,
            bool force
        ) : base(nameof(FetchReportIntervals))
        {
            _readModel = readModel;
            _projectId = projectId;
            _boreholeId = boreholeId;
            _force = force;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // The lookup uses the state at the moment Execute runs, not the state at the time the
            // action was constructed.
            var borehole = AppStateSelectors.GetBorehole(getState(), _projectId, _boreholeId);

            if (borehole == null)
            {
                // An unknown borehole ends the action silently, with no Started or Failed message
                // dispatched.
                return;
            }

            // The fetch is skipped only when all three conditions hold. For example, fresh
            // settings with force false return early, while the same settings with force true are
            // fetched again. Missing state or missing settings always lead to a fetch.
            if (borehole.ReportIntervalState?.ReportIntervalSettings != null
                && borehole.ReportIntervalState.ReportIntervalSettings.IsFresh()
                && !_force)
            {
                return;
            }

            // Dispatched only after both guards pass, so a skipped fetch never leaves a Started
            // message without a matching result.
            dispatch(new FetchReportIntervalsStarted(_projectId,_boreholeId));

            try
            {
                var result = await _readModel.GetReportIntervalSettings(_projectId, _boreholeId);
                dispatch(new FetchReportIntervalsSuccess(_projectId, _boreholeId, result));
            }
            catch (Exception error)
            {
                // Read-model exceptions are turned into this message, so the task returned by
                // Execute does not fault because of them.
                dispatch(new FetchReportIntervalsFailed(_projectId, _boreholeId, error));
            }
        }
    }
}
