/*
 * Hands out a QAQC reader for each of three scopes; each getter takes the ids down to its level
 * and returns a reader whose GetQAQCMetaData fetches the data.
 */
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Quality
{
    public interface IQualityStore
    {
        Task<IProjectQAQC> GetProjectQAQC(string projectId, CancellationToken cancellationToken);
        Task<IBoreholeQAQC> GetBoreholeQAQC(string projectId, string boreholeId, CancellationToken cancellationToken);
        Task<IBoxQAQC> GetBoxQAQC(string projectId, string boreholeId, string boxId, CancellationToken cancellationToken);
    }
}
