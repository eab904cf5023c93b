/*
 * Records one user activity by sending it to the audit service's useractivity path through Post.
 * It returns that task, typed as ActivityLog for the response.
 */
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.AuditTrail
{
    public class UserActivityService : IActivityAuditService
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public UserActivityService(IMicroServiceRequestInterface request)
        {
            _requestInterface = request;
        }

        public Task<ActivityLog> LogActivity(ActivityLog activity)
        {
            string relativePath = "auditingandlogging/v1/useractivity";
            return _requestInterface.Post<ActivityLog>(relativePath, activity);
        }
    }
}
