/*
 * Asynchronously supplies the location that is attached to tracked metrics.
 */
using System.Threading.Tasks;

namespace IXTADOR.Metrics
{
    public interface ILocationService
    {
        Task<Location> GetLocation();
    }
}
