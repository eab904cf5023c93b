namespace IXTADOR.Shared.Services.JobManagerService
{
    using IXTADOR.Shared.Services.General.Parsing;
    using IXTADOR.Shared.Services.JobManagerService.DataTransferObjects;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>Service name : JobManagerService</summary>
    public class JobManagerService : IJobManagerService
    {
        /// <summary>
        /// Every call goes through this interface, and the URLs built below are relative paths
        /// passed to it as they stand.
        /// </summary>
        private readonly IMicroServiceRequestInterface _requestInterface;

        /// <summary>Initializes a new instance of the <see cref="JobManagerService"/> class.</summary>
        /// <param name="requestInterface">The service request interface.</param>
        public JobManagerService(IMicroServiceRequestInterface requestInterface)
        {            
            // No null check is made here, so a null interface only fails on the first call.
            this._requestInterface = requestInterface;
        }

        /// <summary>
        /// Deletes import job
        /// </summary>
        /// <param name="jobId">The job ID</param>
        /// <returns>Exception</returns>
        public async Task<Exception> CancelJob(string jobId)
        {
            // Failures are handed back rather than thrown, so callers must test the result instead
            // of catching.
            try
            {
                // The job ID goes into the path as it stands with no escaping, so an ID holding
                // '/' or '?' changes the route.
                var url = $"jobmanager/v1/job/{jobId}";
                var response = await _requestInterface.DeleteData(url);
                // A non-success status turns into an exception here, so the caught exception
                // covers both transport errors and rejected deletes.
                response.EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                return e;
            }

            // Null means the delete request got a success status.
            return null;
        }

        /// <summary>
        /// Creates Borehole import job.
        /// </summary>
        /// <param name="importRequest">Borehole import request</param>
        /// <returns>Borehole import job response</returns>
        public async Task<BoreholeImportJobResponse> CreateImportJob(BoreholeImportJobRequest importRequest)
        {
            // Unlike the other calls, failures here are not caught, so transport errors and
            // anything the interface throws reach the caller. The path values come from the same
            // object that is posted as the body, so the route and the body always carry the same
            // IDs.
            var url = $"jobmanager/v1/import/client/{importRequest.ClientId}/project/{importRequest.ProjectId}/sensor/{importRequest.Sensor}/filetype/{importRequest.FileTypeId}/boreholejob";
            var response = await _requestInterface.Post<BoreholeImportJobResponse, BoreholeImportJobRequest>(url, importRequest);
            return response;
        }

        /// <summary>
        /// Gets the Borehole import file request url
        /// </summary>
        /// <param name="request">Borehole file import request</param>
        /// <returns>Borehole import file request response</returns>
        public async Task<BoreholeImportFileResponse> GetImportJobUrl(BoreholeImportFileRequest request)
        {
            // This path extends the create-job path with the borehole job and box job IDs, so both
            // must come from an earlier create response. The request is sent with PUT, and the
            // same object is the body.
            var url = $"jobmanager/v1/import/client/{request.ClientId}/project/{request.ProjectId}/sensor/{request.Sensor}/filetype/{request.FileTypeId}/boreholejob/{request.BoreholeJobId}/boxjob/{request.BoxJobId}/url";
            var response = await _requestInterface.Put<BoreholeImportFileResponse, BoreholeImportFileRequest>(url, request);
            return response;
        }

        /// <summary>
        /// Reads one borehole job's status, or returns null when the service returns an empty list.
        /// </summary>
        public async Task<BoreholeImportJobResponse> GetImportStatus(BoreholeImportJobUrlParams request)
        {
            // Sensor and FileTypeId are not part of this path, even though the parameter type
            // carries them.
            var url = $"jobmanager/v1/job/client/{request.ClientId}/project/{request.ProjectId}/boreholejob/{request.BoreholeJobId}";
            var responseData = await _requestInterface.Request<IEnumerable<BoreholeImportJobResponse>>(url);
            // Only the first element is kept, and any further matches are dropped. A null list
            // from the interface would throw here and not return null.
            return responseData.FirstOrDefault();
        }

        /// <summary>
        /// Gets the content from the S3 URL.
        /// </summary>
        /// <param name="url">The url.</param>
        /// <returns></returns>
        private async Task<string> GetStringForUrl(string url)
        {
            // Any failure is turned into the exception's message text, so the caller cannot tell
            // error text from real content.
            try
            {
                var response = await _requestInterface.Request(url);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }
}
