/*
 * Messages that mark the three phases of a report email request. Each passes its own class name as
 * the message type, which the reducer matches against that class's Type constant.
 */
using System;
using System.Net;
using Mitatix.App.Common.General;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Reports.Actions
{
    public class EmailMaskingReportStarted : Message
    {
        public new const string Type = nameof(EmailMaskingReportStarted);

        public EmailMaskingReportStarted() : base(nameof(EmailMaskingReportStarted))
        {
        }
    }

    /// <summary>
    /// The payload type is nullable to match the NetworkItem&lt;HttpStatusCode?&gt; slot. The view
    /// model shows a status dialog only when that value HasValue.
    /// </summary>
    public class EmailMaskingReportSuccess : SuccessMessage<HttpStatusCode?>
    {
        public new const string Type = nameof(EmailMaskingReportSuccess);

        public EmailMaskingReportSuccess(HttpStatusCode statusCode) : base(nameof(EmailMaskingReportSuccess), statusCode)
        {
        }
    }

    /// <summary>
    /// Deriving from FailureMessage lets the reducer pass it straight to NetworkItem.Failure
    /// through an 'as FailureMessage' cast.
    /// </summary>
    public class EmailMaskingReportFailure : FailureMessage
    {
        public new const string Type = nameof(EmailMaskingReportFailure);

        public EmailMaskingReportFailure(Exception ex) : base(nameof(EmailMaskingReportFailure), ex)
        {
        }
    }
}
