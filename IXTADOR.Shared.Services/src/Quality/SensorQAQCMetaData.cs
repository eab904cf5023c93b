using IXTADOR.Shared.Services.Files.DataTransferObjects;

namespace IXTADOR.Shared.Services.Quality
{
    /// <summary>
    /// Carries one sensor's QA/QC state for box and core masks. Each step has a nullable flag, a
    /// matching nullable long modified date, and where present a reason text and the User who
    /// acted. A null here means no value was supplied, which is not the same as false.
    /// </summary>
    public class SensorQAQCMetaData
    {
        public Sensor sensorId { get; set; }
        public long? dateModified { get; set; }

        public bool? boxMaskQAQC { get; set; }
        public long? boxMaskQAQCModifiedDate { get; set; }
        public string boxMaskEditReason { get; set; }
        public User boxQaqcer { get; set; }

        public bool? coreMaskQAQC { get; set; }
        /// <summary>
        /// Completed and rejected are separate flags, each with its own modified date; only
        /// rejection also carries a reason.
        /// </summary>
        public bool? coreMaskCompleted { get; set; }
        public bool? coreMaskRejected { get; set; }

        public long? coreMaskQAQCModifiedDate { get; set; }
        public long? coreMaskCompletedModifiedDate { get; set; }
        public long? coreMaskRejectedModifiedDate { get; set; }
        public string coreMaskEditReason { get; set; }

        public string coreMaskRejectedReason { get; set; }
        public User coreMasker { get; set; }
        public User coreQaqcer { get; set; }
    }
}
