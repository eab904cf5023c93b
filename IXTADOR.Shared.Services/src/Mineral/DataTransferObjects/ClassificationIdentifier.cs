/*
 * Carries the project, borehole, sensor and classification group that identify one classification,
 * plus a flag for whether it was edited.
 */
using IXTADOR.Shared.Services.Classification.DataTransferObjects;

namespace IXTADOR.Shared.Services.Mineral.DataTransferObjects
{
    public class ClassificationIdentifier
    {
        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }
        public Sensor SensorId { get; set; }
        public ClassificationGroup ClassificationGroup { get; set; }
        public bool IsEdited { get; set; }

    }
}
