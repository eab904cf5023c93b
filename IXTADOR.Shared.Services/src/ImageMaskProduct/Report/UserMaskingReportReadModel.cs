/*
 * Reads the user masking report from the box-metadata service and asks the same service to email
 * it, each call going through the shared request interface.
 */
using System.Net.Http;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;
using IXTADOR.Shared.Services.ImageMaskProduct.Report.DataTransferObjects;

namespace IXTADOR.Shared.Services.ImageMaskProduct.Report
{
    public class UserMaskingReportReadModel : IUserMaskingReportReadModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public UserMaskingReportReadModel(IMicroServiceRequestInterface requestInterface)
        {
            this._requestInterface = requestInterface;
        }

        public Task<UserMaskingReport> GetUserMaskingReport()
        {
            var url = $"boxmetadata/v1/maskingreport/user";
            return _requestInterface.Request<UserMaskingReport>(url);
        }

        /// <summary>
        /// Sends the epoch range with PutData and hands back the raw HTTP response, so the caller
        /// must inspect its status.
        /// </summary>
        public Task<HttpResponseMessage> EmailUserMaskingReport(MaskEmailParameters emailParameters)
        {
            var url = $"boxmetadata/v1/maskingreport";
            return _requestInterface.PutData(url, emailParameters);
        }
    }
}
