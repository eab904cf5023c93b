/*
 * Fetches borehole report metadata from the metadata service by building a relative path from the
 * given identifier and handing it to the injected request interface, which returns the
 * deserialized model. Both methods share that one interface and need no call order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace IXTADOR.Shared.Services.Files
{
    public class MicroserviceBoreholeReadModel : IBoreholeProductReadModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicroserviceBoreholeReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<BoreholeReportProductModel> GetReportsForBorehole(string boreholeId)
        {
            // The identifier is concatenated as is, so it forms the final path segment.
            var url = "boreholemetadata/v1/boreholereport/" + boreholeId;

            return await _requestInterface.Request<BoreholeReportProductModel>(url);
        }

        public async Task<Dictionary<string, ProjectReportProducts>> GetReportsForProject(string projectId)
        {
            var url = "boreholemetadata/v1/project/" + projectId + "/reports";

            return await _requestInterface.Request<Dictionary<string, ProjectReportProducts>>(url);
        }
    }
}
