/*
 * Declares the borehole import job calls: create a job, get an import file URL, poll its status,
 * and cancel by id. The cancel call yields an Exception value.
 */
using System;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.JobManagerService.DataTransferObjects;

namespace IXTADOR.Shared.Services.JobManagerService
{
    public interface IJobManagerService
    {
        Task<BoreholeImportJobResponse> CreateImportJob(BoreholeImportJobRequest importRequest);

        Task<BoreholeImportFileResponse> GetImportJobUrl(BoreholeImportFileRequest request);

        Task<BoreholeImportJobResponse> GetImportStatus(BoreholeImportJobUrlParams request);

        Task<Exception> CancelJob(string jobId);
    }
}
