/*
 * Has no payload and is dispatched before the masking report is requested.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Reports.Actions
{
    public class GetUserMaskingReportStarted : Message
    {
        public const string Type = nameof(GetUserMaskingReportStarted);

        public GetUserMaskingReportStarted() : base(nameof(GetUserMaskingReportStarted))
        {
        }
    }
}
