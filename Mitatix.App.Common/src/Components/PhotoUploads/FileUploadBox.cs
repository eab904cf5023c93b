namespace Mitatix.App.Common.Components.PhotoUploads;
    /// <summary>
    /// Represents a box containing metadata for a borehole upload,
    /// including optional depth ranges and identifier information.
    /// </summary>
    public class FileUploadBox
    {
        /// <summary>
        /// Gets a value indicating whether the box is new based on the presence of the BoxId.
        /// </summary>
        public bool IsNew => string.IsNullOrWhiteSpace(BoxId);

        /// <summary>
        /// Gets or sets the identifier for the box.
        /// </summary>
        public string BoxId { get; set; }

        /// <summary>
        /// Gets or sets the name of the box.
        /// </summary>
        public string BoxName { get; set; }

        /// <summary>
        /// Gets or sets the start depth of the box.
        /// </summary>
        public double StartDepth { get; set; }

        /// <summary>
        /// Gets or sets the end depth of the box.
        /// </summary>
        public double EndDepth { get; set; }
    }
