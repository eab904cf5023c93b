/*
 * Fetches a project's capture details from the client-resources service. It builds a relative path
 * from the project ID and hands it to the injected request interface, which returns the reply as a
 * CaptureResponseDto.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;

namespace IXTADOR.Shared.Services.ClientResources
{
    class MicroServiceProjectCaptureReadModel : IProjectCaptureReadModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicroServiceProjectCaptureReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<CaptureResponseDto> GetProjectCaptureDetails(string projectId,
            CancellationToken cancellationToken)
        {
            // The project ID goes into the path exactly as given, with no encoding.
            var path = $"clientresources/v1/capture/project/{projectId}/";

            return await _requestInterface.Request<CaptureResponseDto>(path);
        }
    }
}
