/*
 * Fetches a project's capture details as a CaptureResponseDto; the call can be cancelled through
 * the token.
 */
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;

namespace IXTADOR.Shared.Services.ClientResources
{
    public interface IProjectCaptureReadModel
    {
        Task<CaptureResponseDto> GetProjectCaptureDetails(string projectId, CancellationToken cancellationToken);
    }
}
