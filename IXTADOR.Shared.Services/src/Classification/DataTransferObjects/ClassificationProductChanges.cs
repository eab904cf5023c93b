/*
 * Describes a change to one borehole's classification product for one sensor, along with its
 * reason. SensorTitle is not stored: it is read from the Sensor's description on every access.
 */
namespace IXTADOR.Shared.Services.Classification.DataTransferObjects
{
    using IXTADOR.Shared.Services.General;

    public class ClassificationProductChanges : ISensorTitle
    {
        public string BoreholeId { get; set; }
        public string ProjectId { get; set; }
        public Sensor SensorId { get; set; }
        public string SensorTitle => SensorId.GetDescription();
        public ClassificationGroup ClassificationGroup { get; set; }
        public string Reason { get; set; }
    }
}
