/*
 * Holds the relative path of one box's audit log and fetches the list through the request
 * interface on each GetAuditLogs call; nothing is cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.AuditTrail
{
    public class BoxAuditTrail : IAuditTrail
    {
        private readonly string _relativePath;
        private readonly IMicroServiceRequestInterface _request;
        private static readonly TimeSpan FiveMinutes = new TimeSpan(0, 5, 0);

        public BoxAuditTrail(string relativePath, IMicroServiceRequestInterface request)
        {
            _relativePath = relativePath;
            _request = request;
        }

        public Task<List<BoxAuditLog>> GetAuditLogs(CancellationToken cancellationToken)
        {
            return _request.Request<List<BoxAuditLog>>(_relativePath);
        }
    }
}
