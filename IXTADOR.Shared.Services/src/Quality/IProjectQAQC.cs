/*
 * Declares a cancellable read that returns a list of box QAQC records, the same shape as the
 * borehole-level contract.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Quality
{
    public interface IProjectQAQC
    {
        Task<List<BoxQAQCMetaDataDto>> GetQAQCMetaData(CancellationToken cancellationToken);
    }
}
