/*
 * Identifies a tray by project, borehole, box, sensor and editing state, with equality and hashing
 * both derived from one concatenated string.
 */
using IXTADOR.Shared.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance.Dtos
{
    public class TrayObjectIdentifier
    {
        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }
        public string BoxId { get; set; }
        public Sensor Sensor { get; set; }

        public NavigationState.EditingState EditingState { get; set; }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            // Values are joined with no separator, so ProjectId "a" with BoreholeId "bc" gives the
            // same string as "ab" with "c", and the two compare equal.
            return ProjectId + BoreholeId + BoxId + Sensor.ToString() + EditingState.ToString();
        }

        public override bool Equals(object obj)
        {
            return obj is TrayObjectIdentifier && (obj.ToString() == ToString());
        }
    }

    public class TrayQaqcIdentifier : TrayObjectIdentifier
    {
        /// <summary>
        /// Qaqc is not part of ToString, so two identifiers that differ only in this flag are equal
        /// and hash alike.
        /// </summary>
        public bool Qaqc { get; set; }
    }
}
