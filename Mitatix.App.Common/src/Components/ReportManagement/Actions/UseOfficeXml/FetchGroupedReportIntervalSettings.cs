/*
 * Loads the grouped report interval settings for a project through the read model it is given. It
 * returns without fetching when the project is not in state, or when fresh settings are already
 * cached, unless the fetch is forced. A fetch dispatches a started message and then either a
 * success message with the list or a failed message with the exception; nothing is rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class FetchGroupedReportIntervalSettings : AsyncAction<AppState>
    {
        private readonly IReportIntervalReadModel _readModel;
        private readonly string _projectId;
        /// <summary>
        /// True bypasses the freshness check but not the missing-project check.
        /// </summary>
        private readonly bool _force;

        /// <summary>
        /// The action type is the class name, produced by nameof.
        /// </summary>
        public FetchGroupedReportIntervalSettings(IReportIntervalReadModel readModel, string projectId, bool force)
            : base(nameof(FetchGroupedReportIntervalSettings))
        {
            _readModel = readModel;
            _projectId = projectId;
            _force = force;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            var project = AppStateSelectors.GetProject(getState(), _projectId);
            if (project == null)
            {
                //shouldn't really happen, considering we would never navigate to a project that didnt exist, but we'll fail silently anyway
                return;
            }
            // Example: with force false and cached settings where IsFresh returns true, nothing is
            // dispatched; with settings that are null or not fresh, the fetch proceeds.
            if (!_force &&
                               project.ReportIntervalState?.GroupedReportIntervalSettings != null &&
                               project.ReportIntervalState.GroupedReportIntervalSettings.IsFresh())
            {
                return;
            }

            // Dispatched only when a fetch actually happens.
            dispatch(new FetchGroupedReportIntervalSettingsStarted(_projectId));
            
            try
            {
                var groupedReportIntervals = await _readModel.GetGroupedReportIntervals(_projectId);
                dispatch(new FetchGroupedReportIntervalSettingsSuccess(_projectId, groupedReportIntervals));
            }
            catch (Exception exception)
            {
                // Failures are turned into a message, so callers awaiting Execute do not see the
                // exception.
                dispatch(new FetchGroupedReportIntervalSettingsFailed(_projectId, exception));
            }
        }
    }
}
