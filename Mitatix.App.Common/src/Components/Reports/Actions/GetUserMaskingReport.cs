/*
 * An asynchronous action that loads the user masking report from its read model. It dispatches a
 * Started message first, then either a Success message with the report or a Failure message with
 * the caught exception. Exceptions are never rethrown, and neither getState nor the cancellation
 * token is used.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ImageMaskProduct.Report;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Reports.Actions
{
    public class GetUserMaskingReport : AsyncAction<AppState>
    {
        public const string Type = nameof(GetUserMaskingReport);
        private IUserMaskingReportReadModel _readModel;

        public GetUserMaskingReport(IUserMaskingReportReadModel readModel) : base(nameof(GetUserMaskingReport))
        {
            _readModel = readModel;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new GetUserMaskingReportStarted());
            try
            {
                // The report is passed on as it is returned, with no copy or conversion.
                var maskingReport = await _readModel.GetUserMaskingReport();
                dispatch(new GetUserMaskingReportSuccess(maskingReport));
            }
            catch (Exception e)
            {
                dispatch(new GetUserMaskingReportFailure(e));
            }
        }
    }
}
