/*
 * Builds a BoxAuditTrail for one box without contacting the service; the request happens only when
 * that trail's GetAuditLogs runs.
 */
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.AuditTrail
{
    public class BoxAuditTrailRetriever : IAuditTrailRetriever<BoxAuditTrail>
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public BoxAuditTrailRetriever(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<BoxAuditTrail> GetAuditTrail(string boxId, CancellationToken cancellationToken)
        {
            // boxId is appended unescaped, so a null id leaves the path ending in a slash.
            var endpoint = "auditingandlogging/v1/box/" + boxId;
            return new BoxAuditTrail(endpoint, _requestInterface);
        }
    }
}
