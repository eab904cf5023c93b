/*
 * Exposes a settable Sensor, and the title is whatever GetName returns for it.
 */
namespace IXTADOR.Shared.Services
{
    public abstract class SensorTitleBase : ISensorTitle
    {
        public Sensor Sensor { get; set; }
        public string SensorTitle
        {
            get
            {
                return Sensor.GetName();
            }
        }
    }
}
