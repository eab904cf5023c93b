/*
 * Maps Sensor values to rows of a wavelength table. It also parses text into a Sensor, either by
 * enum name or by its Display Description, and builds an order-independent key from several
 * sensors. Rows are indexed by the enum's integer value, so the table's row order must follow the
 * enum's numbering.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace IXTADOR.Shared.Services
{
    public static class SensorExtensions
    {
        public const string BaseSensorKey = "Base";

        /// <summary>
        /// Rows are found by position, not by Item1, and only Item1 is read here.
        /// </summary>
        public static IList<Tuple<int, int, int>> SensorWaveLengths { get; } = new List<Tuple<int, int, int>>()
        {
            new Tuple<int, int, int>(0, 0, 0),
            new Tuple<int, int, int>(3, 400, 1000),
            new Tuple<int, int, int>(10, 1000, 2500),
            new Tuple<int, int, int>(4, 400, 1000),
            new Tuple<int, int, int>(5, 400, 2500),
            new Tuple<int, int, int>(12, 2700, 5300),
            new Tuple<int, int, int>(13, 8000, 12400),
            new Tuple<int, int, int>(14, 8000, 12400),
            new Tuple<int, int, int>(6, 400, 12400),
            new Tuple<int, int, int>(1, 0, 0),
            new Tuple<int, int, int>(7, 400, 1000),
            new Tuple<int, int, int>(8, 400, 12400),
            new Tuple<int, int, int>(2, 0, 0),
            new Tuple<int, int, int>(9, 1000, 2500),
            new Tuple<int, int, int>(11, 1000, 2500),
            new Tuple<int, int, int>(7, 400, 1000),
            new Tuple<int, int, int>(7, 400, 1000),
        };

        public static Tuple<double, double> Tuple = new Tuple<double, double>(0.0, 0.0);

        public static int GetHyperSpectralIndex(this Sensor value)
        {
            // An integer value below 0 or above 16 makes the list indexer throw
            // ArgumentOutOfRangeException.
            return SensorWaveLengths[(int)value].Item1;
        }

        public static bool TryParseSensor(this string value, out Sensor result)
        {
            if (!Sensor.TryParse(value, out result)) // this would only parse the enum value without spaces,
            // Here we need to check also for sensors (AWIFS-3-5)
            {
                // The fallback scans the enum's public static fields, which are its members, and
                // compares each Display Description case-insensitively. The first match wins.
                foreach (var field in typeof(Sensor).GetTypeInfo().DeclaredFields
                .Where(f => f.IsStatic && f.IsPublic))
                {
                    var att = field.GetCustomAttributes(typeof(DisplayAttribute), false).SingleOrDefault() as DisplayAttribute;
                    if (att != null && att.Description.Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        result = (Sensor)System.Enum.Parse(typeof(Sensor), field.Name);
                        return true;
                    }
                }
                return false;
            }
            return true;
        }

        public static string SensorArrayKey(this IEnumerable<Sensor> sensors)
        {
            // Sorting by enum value gives {B, A} and {A, B} the same key, and duplicates are kept.
            return string.Join(",", sensors.OrderBy(s => s).Select(s => s.ToString()));
        }
    }
}
