/*
 * Exposes a read-only SensorTitle string for types that carry one.
 */
namespace IXTADOR.Shared.Services
{
    public interface ISensorTitle
    {
        string SensorTitle { get; }
    }
}
