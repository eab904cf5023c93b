/*
 * Records an ActivityLog asynchronously and hands back an ActivityLog as the task's result.
 */
using System.Threading.Tasks;


namespace IXTADOR.Shared.Services.AuditTrail
{
    public interface IActivityAuditService
    {
        Task<ActivityLog> LogActivity(ActivityLog activity);
    }
}
