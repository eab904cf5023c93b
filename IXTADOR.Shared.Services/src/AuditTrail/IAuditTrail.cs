/*
 * Exposes an audit trail whose entries come back as a list of BoxAuditLog, loaded asynchronously
 * and cancellable.
 */
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;


namespace IXTADOR.Shared.Services.AuditTrail
{
    public interface IAuditTrail
    {
        Task<List<BoxAuditLog>> GetAuditLogs(CancellationToken cancellationToken);
    }
}
