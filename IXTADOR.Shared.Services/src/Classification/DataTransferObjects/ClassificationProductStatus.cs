/*
 * Reports, for one borehole, project and sensor, whether a classification product is out of date.
 * It also carries the group and any recorded changes; SensorTitle is derived from the Sensor on
 * each read.
 */
namespace IXTADOR.Shared.Services.Classification.DataTransferObjects
{
    using IXTADOR.Shared.Services.General;

    public class ClassificationProductStatus : ISensorTitle
    {
        public string BoreholeId { get; set; }
        public string ProjectId { get; set; }
        public Sensor SensorId { get; set; }
        public string SensorTitle => SensorId.GetDescription();
        /// <summary>
        /// This has three states, and null means no value was set.
        /// </summary>
        public bool? IsOutOfDate { get; set; }
        public ClassificationGroup ClassificationGroup { get; set; }
        public ClassificationProductChanges Changes { get; set; }
    }
}
