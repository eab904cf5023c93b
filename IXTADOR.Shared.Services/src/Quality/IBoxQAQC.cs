/*
 * Declares a cancellable read that returns a single box QAQC metadata record.
 */
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Quality
{
    public interface IBoxQAQC
    {
        Task<BoxQAQCMetaDataDto> GetQAQCMetaData(CancellationToken cancellationToken);
    }
}
