/*
 * Wraps a Sensor for display, with Name taken from Sensor.GetDescription. AreEqual reports whether
 * a display list wraps the same sensors as a raw list, in the same count and order.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels
{
    public class SensorDisplayModel
    {
        public SensorDisplayModel(Sensor sensor)
        {
            Sensor = sensor;
        }
        public Sensor Sensor { get; set; }
        public string Name => Sensor.GetDescription();
    }

    public static class SensorDisplayModelExtensions
    {
        public static bool AreEqual(this IEnumerable<SensorDisplayModel> sensors, IEnumerable<Sensor> sensors2)
        {
            if (sensors.Count() != sensors2.Count())
                return false;

            for (int i = 0; i < sensors.Count(); i++)
            {
                // Each position is compared with the != operator, so equal sensors in a different
                // order still give false.
                if (sensors.ElementAt(i).Sensor != sensors2.ElementAt(i))
                    return false;
            }

            return true;
        }
    }
}
