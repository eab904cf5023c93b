/*
 * Carries the loaded masking report, which it passes to the SuccessMessage base together with its
 * type name. The Type constant equals that name.
 */
using IXTADOR.Shared.Services.ImageMaskProduct.Report.DataTransferObjects;
using Mitatix.App.Common.General;

namespace Mitatix.App.Common.Components.Reports.Actions
{
    public class GetUserMaskingReportSuccess : SuccessMessage<UserMaskingReport>
    {
        public const string Type = nameof(GetUserMaskingReportSuccess);

        public GetUserMaskingReportSuccess(UserMaskingReport maskingReport) : base(nameof(GetUserMaskingReportSuccess), maskingReport)
        {
        }
    }
}
