/*
 * Describes a SOM class group as a pairing of a Sensor and a SomLevel. Display names come from
 * their descriptions, and Json.NET writes Timestamp as Unix time. Equality and both operators
 * compare only the combined hash code of the two values.
 */
using System;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects
{
    public class MultiSomClassGroup
    {
        public MultiSomClassGroup(Sensor sensor, SomLevel somLevel)
        {
            Sensor = sensor;
            SomLevel = somLevel;
        }

        /// <summary>
        /// Puts the level description first, then the sensor description in parentheses.
        /// </summary>
        public string Name => $"{SomLevel.GetDescription()} ({Sensor.GetDescription()})";

        public Sensor Sensor { get; }

        public SomLevel SomLevel { get; }

        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime Timestamp { get; set; }

        public string SensorName => Sensor.GetDescription();

        public string SomLevelName => SomLevel.GetDescription();

        /// <summary>
        /// Joins the two values cast to int, such as 2_3, and is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public string UniqueId => $"{(int)SomLevel}_{(int)Sensor}";

        public override int GetHashCode()
        {
            // With hash codes 2 and 3 this gives (2 << 6) ^ 3 = 131.
            return (SomLevel.GetHashCode() << 6) ^ (Sensor.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MultiSomClassGroup);
        }

        public bool Equals(MultiSomClassGroup obj)
        {
            return obj != null && obj.GetHashCode() == this.GetHashCode();
        }

        public static bool operator ==(MultiSomClassGroup c1, MultiSomClassGroup c2)
        {
            // Reference checks come first, so a null operand never reaches GetHashCode.
            if (ReferenceEquals(c1, c2))
            {
                return true;
            }

            if (ReferenceEquals(c1, null))
            {
                return false;
            }

            if (ReferenceEquals(c2, null))
            {
                return false;
            }

            return c1.GetHashCode() == c2.GetHashCode();
        }

        public static bool operator !=(MultiSomClassGroup c1, MultiSomClassGroup c2)
        {
            return !(c1 == c2);
        }
    }
}
