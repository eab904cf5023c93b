/*
 * Generic lookup that loads an audit trail of type T, which must implement IAuditTrail, by string
 * id.
 */
using System.Threading.Tasks;
using System.Threading;

namespace IXTADOR.Shared.Services.AuditTrail
{
    public interface IAuditTrailRetriever<T>
        where T : IAuditTrail
    {
        Task<T> GetAuditTrail(string id, CancellationToken cancellationToken);
    }
}
