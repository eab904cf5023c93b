/*
 * Declares a synchronous QAQC state update for a box and a sensor, driven by an override object.
 */
using IXTADOR.Shared.Services.ProductOverride;

namespace IXTADOR.Shared.Services.Quality
{
    public interface IQaqcStateUpdateService
    {
        void UpdateQaqcState(string boxId, Sensor sensorId, OverrideQaqcDataObject overrideObject);
    }
}
