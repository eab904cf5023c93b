/*
 * Async action that deletes one report interval setting. It chooses the project or the borehole
 * path from the setting's BoreholeId. Each path dispatches a Started message, awaits the write
 * model, and then dispatches Success with the list the write model returns, or Failure with the
 * caught exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class DeleteReportInterval : AsyncAction<AppState>
    {
        private readonly ReportIntervalSettingDto _reportInterval;
        private readonly IReportIntervalWriteModel _writeModel;
        private readonly string _projectId;
        private readonly string _boreholeId;

        public DeleteReportInterval(
            IReportIntervalWriteModel writeModel,
            ReportIntervalSettingDto reportInterval
        ) : base(nameof(DeleteReportInterval))
        {
            _writeModel = writeModel;
            _reportInterval = reportInterval;
            // The ids are read from the DTO here, so a null reportInterval throws at construction,
            // before Execute runs.
            _projectId = reportInterval.ProjectId;
            _boreholeId = reportInterval.BoreholeId;
        }

        public override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // A null BoreholeId marks a project-wide setting. For example, a setting with
            // BoreholeId "B1" takes the ForBorehole path, and a setting with BoreholeId null takes
            // the ForProject path.
            if (_reportInterval.BoreholeId == null)
            {
                return ForProject(dispatch);
            }

            return ForBorehole(dispatch);
        }

        public async Task ForBorehole(
            Action<Message> dispatch)
        {
            // Started is dispatched before the await, so handlers see it before any result or
            // error for the same borehole.
            dispatch(new DeleteReportIntervalForBoreholeStarted(_projectId, _boreholeId));

            try
            {
                // The write model receives the whole DTO along with the ids, and its returned list
                // travels unchanged in the Success message.
                var intervals = await _writeModel.DeleteForBorehole(_projectId, _boreholeId, _reportInterval);
                dispatch(new DeleteReportIntervalForBoreholeSuccess(_projectId, _boreholeId, intervals));
            }
            catch (Exception e)
            {
                // Any exception from the write model becomes a Failure message, so the task
                // returned here completes normally instead of faulting.
                dispatch(new DeleteReportIntervalForBoreholeFailure(_projectId, _boreholeId, e));
            }
        }

        public async Task ForProject(
            Action<Message> dispatch)
        {
            dispatch(new DeleteReportIntervalForProjectStarted(_projectId));

            try
            {
                // This is the project-level counterpart; no borehole id is passed, and the result
                // or error is reported through the project messages.
                var intervals = await _writeModel.DeleteForProject(_projectId, _reportInterval);
                dispatch(new DeleteReportIntervalForProjectSuccess(_projectId, intervals));
            }
            catch (Exception e)
            {
                dispatch(new DeleteReportIntervalForProjectFailure(_projectId, e));
            }
        }
    }
}
