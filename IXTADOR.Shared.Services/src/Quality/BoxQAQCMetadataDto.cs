using IXTADOR.Shared.Services.BoreholeMetadataService;

namespace IXTADOR.Shared.Services.Quality
{
    /// <summary>
    /// Metadata descrbing the SensorTypesQAQC mask for the overall box and also the
    /// individual sensors involved.
    /// </summary>
	public class BoxQAQCMetaDataDto
	{
	    /// <summary>
	    /// The identifier for the SensorTypesQAQC document.
	    /// </summary>
	    public string _id { get; set; }

	    /// <summary>
	    /// The project identifier.
	    /// </summary>
	    public string projectId { get; set; }

	    /// <summary>
	    /// Identifies the hole to which the given SensorTypesQAQC
	    /// mask belongs.
	    /// </summary>
	    public string boreholeId { get; set; }

	    /// <summary>
        /// An identifier for the client for which the SensorTypesQAQC
        /// mask was made. Typically, this is a particular technician
        /// who made the mask.
        /// </summary>
	    public string clientId { get; set; }

	    /// <summary>
        /// This SensorTypesQAQC mask pertains to the entire box.
        /// </summary>
	    public bool? boxMaskQAQC { get; set; }

	    /// <summary>
        /// This SensorTypesQAQC mask pertains to the core, but not the trays.
        /// </summary>
	    public bool? coreMaskQAQC { get; set; }

	    /// <summary>
        /// The mask has been manually marked as completed by a user via
        /// the client applications.
        /// </summary>
	    public bool? coreMaskCompleted { get; set; }

	    /// <summary>
        /// The mask has been manually marked as rejected by a user via
        /// the client application.
        /// </summary>
	    public bool? coreMaskRejected { get; set; }

        /// <summary>
        /// Timestamp of the last change. Null when it is not known.
        /// </summary>
        public long? dateModified { get; set; }

	    /// <summary>
        /// SensorTypesQAQC information associated with each individual SensorTypesQAQC. In truth,
        /// this portion is probably no longer used. Once calculated through this service
        /// the individual SensorTypesQAQC masks are cached result online or offline.
        /// </summary>
	    public SensorQAQCMetaData[] sensor { get; set; }
	}
}
