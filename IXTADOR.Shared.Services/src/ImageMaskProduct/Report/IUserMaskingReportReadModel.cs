/*
 * Declares fetching the user masking report and emailing it with given parameters. The email call
 * returns the raw HttpResponseMessage, so callers must check its status themselves.
 */
using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;
using IXTADOR.Shared.Services.ImageMaskProduct.Report.DataTransferObjects;
using System.Net.Http;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.ImageMaskProduct.Report
{
    public interface IUserMaskingReportReadModel
    {
        Task<UserMaskingReport> GetUserMaskingReport();
        Task<HttpResponseMessage> EmailUserMaskingReport(MaskEmailParameters emailParameters);
    }
}
