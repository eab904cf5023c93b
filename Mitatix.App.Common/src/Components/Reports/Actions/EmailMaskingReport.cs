/*
 * Asynchronous action that asks the read model to email the user's masking report for a date
 * range, and reports progress through messages. It dispatches Started first, then either Success
 * with the returned HTTP status code or Failure with any exception thrown after entering the try.
 * MaskerReportState.MaskingEmailReducer turns these messages into the MaskingEmail network item,
 * which the view model watches.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;
using IXTADOR.Shared.Services.ImageMaskProduct.Report;
using IXTADOR.Shared.Services.ImageMaskProduct.Report.DataTransferObjects;
using Mitatix.App.Common.General;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.Reports.Actions
{
    public class EmailMaskingReport : AsyncAction<AppState>
    {
        public new const string Type = nameof(EmailMaskingReport);
        IUserMaskingReportReadModel _maskingReport;

        private DateTime _from;
        private DateTime _to;

        /// <summary>
        /// The range is fixed when the action is created. Later edits to the view model's dates
        /// affect only the next action.
        /// </summary>
        public EmailMaskingReport(IUserMaskingReportReadModel maskingReport, DateTime from, DateTime to) : base(nameof(EmailMaskingReport))
        {
            _maskingReport = maskingReport;
            _from = from;
            _to = to;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                // Started is dispatched inside the try, so an exception from dispatch itself also
                // ends in a Failure message.
                dispatch(new EmailMaskingReportStarted());

                // Both bounds go through UnixSecondsFromDate and are rounded down to whole
                // seconds. For example, 12.7 becomes 12.
                var parameters = new MaskEmailParameters
                {
                    fromEpoch = Math.Floor(_from.UnixSecondsFromDate()),
                    toEpoch = Math.Floor(_to.UnixSecondsFromDate())
                };

                var respond = await _maskingReport.EmailUserMaskingReport(parameters);

                // Success is dispatched for whatever status code comes back, including error codes
                // such as Unauthorized. Turning those into dialog text is left to
                // MaskerReportViewModel.UpdateEmailSending.
                dispatch(new EmailMaskingReportSuccess(respond.StatusCode));
            }
            catch (Exception ex)
            {
                dispatch(new EmailMaskingReportFailure(ex));
            }
        }
    }
}
