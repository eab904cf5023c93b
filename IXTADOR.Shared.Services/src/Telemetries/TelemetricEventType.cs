/*
 * Classifies a telemetry entry as an event, an error or a scene, numbered from zero.
 */
namespace IXTADOR.Shared.Services.Telemetries
{
    public enum TelemetricEventType
    {
        Event = 0,
        Error = 1,
        Scene = 2
    }
}
