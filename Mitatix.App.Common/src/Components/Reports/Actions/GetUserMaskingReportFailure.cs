/*
 * Reports a failed masking report load. It passes its type name and the caught exception to the
 * FailureMessage base.
 */
using Mitatix.App.Common.General;

namespace Mitatix.App.Common.Components.Reports.Actions
{
    public class GetUserMaskingReportFailure : FailureMessage
    {
        public const string Type = nameof(GetUserMaskingReportFailure);

        public GetUserMaskingReportFailure(System.Exception exception) : base(nameof(GetUserMaskingReportFailure), exception)
        {
        }
    }
}
