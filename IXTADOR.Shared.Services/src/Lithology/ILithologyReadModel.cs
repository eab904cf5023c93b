/*
 * Declares acquiring and releasing a lock keyed by borehole id.
 */
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Lithology
{    
    public interface ILithologyReadModel
    {
        Task GetLockFor(string boreholeId);
        Task ReleaseLockFor(string boreholeId);
    }
}
