/*
 * Holds the masking report screen's two network items: the downloaded user report, and the outcome
 * of the last email request. Reduce passes each message through both sub-reducers in turn. Each
 * sub-reducer switches on the message's type string and returns its item unchanged for any type it
 * does not handle. The results are written back onto the same MaskerReportState object, which
 * Reduce then returns, so callers keep their existing reference.
 */
using System.Net;
using IXTADOR.Shared.Services.ImageMaskProduct.Report.DataTransferObjects;
using Mitatix.App.Common.Components.Reports.Actions;
using Mitatix.App.Common.General;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Reports.ReportItems
{
	public class MaskerReportState
	{

	    public NetworkItem<UserMaskingReport> UserMaskingReport { get; private set; } = new NetworkItem<UserMaskingReport>();
        public NetworkItem<HttpStatusCode?> MaskingEmail { get; private set; } = new NetworkItem<HttpStatusCode?>();

        /// <summary>
        /// The order does not matter, because the report reducer and the email reducer match
        /// disjoint sets of message types.
        /// </summary>
        public static MaskerReportState Reduce(MaskerReportState state, Message message)
		{
            state.UserMaskingReport = UserMaskingReportReducer(state.UserMaskingReport, message);
		    state.MaskingEmail = MaskingEmailReducer(state.MaskingEmail, message);
            return state;
		}

	    public static NetworkItem<UserMaskingReport> UserMaskingReportReducer(NetworkItem<UserMaskingReport> state, Message message)
        {
            switch (message.MessageType)
            {
                case GetUserMaskingReportStarted.Type:
                    message.To<GetUserMaskingReportStarted>();
                    return state.Start<NetworkItem<UserMaskingReport>>();

                // The whole success message is handed to Success, which takes the report object
                // from it.
                case GetUserMaskingReportSuccess.Type:
                    var respond = message.To<GetUserMaskingReportSuccess>();
                    return state.Success<NetworkItem<UserMaskingReport>>(respond);

                case GetUserMaskingReportFailure.Type:
                    var fail = message.To<GetUserMaskingReportFailure>();
                    return state.Failure<NetworkItem<UserMaskingReport>>(fail);

                default:
                    return state;
            }
        }

	    /// <summary>
	    /// Unlike the report reducer, this one also handles a clear message, so an email result can
	    /// be discarded once its dialog has been accepted.
	    /// </summary>
	    public static NetworkItem<HttpStatusCode?> MaskingEmailReducer(NetworkItem<HttpStatusCode?> state, Message message)
	    {
	        switch (message.MessageType)
	        {
	            case EmailMaskingReportStarted.Type:
	                return state.Start<NetworkItem<HttpStatusCode?>>();

	            case EmailMaskingReportSuccess.Type:
	                var respond = message.To<EmailMaskingReportSuccess>();
	                return state.Success<NetworkItem<HttpStatusCode?>>(respond);

	            case EmailMaskingReportFailure.Type:
	                // The 'as' cast succeeds for EmailMaskingReportFailure, because it derives
	                // from FailureMessage.
	                return state.Failure<NetworkItem<HttpStatusCode?>>(message as FailureMessage);

                // The type is qualified with its namespace because EmailMaskingReport and this
                // reducer's messages live in the Actions namespace, while the clear message is in
                // Messages.
                case Components.Reports.Messages.ClearEmailMaskingReport.Type:
	                return state.Clear<NetworkItem<HttpStatusCode?>>();
	        }

	        return state;
	    }
	}
}
