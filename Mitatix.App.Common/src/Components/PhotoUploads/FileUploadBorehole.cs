namespace Mitatix.App.Common.Components.PhotoUploads;
    /// <summary>
    /// Represents a borehole entity, typically used in uploads,
    /// containing an optional identifier and name for the borehole.
    /// </summary>
    public class FileUploadBorehole
    {
        /// <summary>
        /// Gets a value indicating whether the borehole is new based on the presence of the BoreholeId.
        /// </summary>
        public bool IsNew => string.IsNullOrWhiteSpace(BoreholeId);
        /// <summary>
        /// Gets or sets the identifier for the borehole.
        /// </summary>
        public string BoreholeId { get; set; }
        /// <summary>
        /// Gets or sets the name of the borehole.
        /// </summary>
        public string BoreholeName { get; set; }
    }
