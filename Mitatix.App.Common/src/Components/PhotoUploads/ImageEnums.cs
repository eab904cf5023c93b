namespace Mitatix.App.Common.Components.PhotoUploads
{
    
    /// <summary>
    /// Where is the tray started from (Top left, bottom right...)
    /// </summary>
    public enum CoreStartPositionEnum
    {
        /// <summary>
        /// File Core image trays with a start position of Top Left
        /// </summary>
        TopLeft,
        /// <summary>
        /// File Core image trays with a start position of Top Right
        /// </summary>
        TopRight,
        /// <summary>
        /// File Core image trays with a start position of Bottom Left
        /// </summary>
        BottomLeft,
        /// <summary>
        /// File Core image trays with a start position of Bottom Right
        /// </summary>
        BottomRight
    }

    /// <summary>
    /// What type of image were we uploading?
    /// </summary>
    public enum CaptureModeEnum
    {
        /// <summary>
        /// Capture mode image
        /// </summary>
        Dry,
        /// <summary>
        /// Capture mode image
        /// </summary>
        Wet,
        /// <summary>
        /// Capture mode image
        /// </summary>
        UV,
        /// <summary>
        /// Low resolution backup image slot 1
        /// </summary>
        LowResImage1,
        /// <summary>
        /// Low resolution backup image slot 2
        /// </summary>
        LowResImage2,
        /// <summary>
        /// Low resolution backup image slot 3
        /// </summary>
        LowResImage3,
        /// <summary>
        /// Low resolution backup image slot 4
        /// </summary>
        LowResImage4,
        /// <summary>
        /// Low resolution backup image slot 5
        /// </summary>
        LowResImage5,
        /// <summary>
        /// High resolution backup image slot 1
        /// </summary>
        HiResImage1,
        /// <summary>
        /// High resolution backup image slot 2
        /// </summary>
        HiResImage2,
        /// <summary>
        /// High resolution backup image slot 3
        /// </summary>
        HiResImage3,
        /// <summary>
        /// High resolution backup image slot 4
        /// </summary>
        HiResImage4,
        /// <summary>
        /// High resolution backup image slot 5
        /// </summary>
        HiResImage5
    }
    
    /// <summary>
    /// What type of crop did we use? Uncropped, or cropped?
    /// </summary>
    public enum CropTypeEnum
    {
        /// <summary>
        /// Cropped image, exactly matching the bounding box of the drilled core
        /// </summary>
        Cropped,
        /// <summary>
        /// Uncropped image, including empty space on the edges of the tray where applicable
        /// </summary>
        Uncropped
    }

    /// <summary>
    /// Is the tray image vertical or horizontal?
    /// </summary>
    public enum TrayOrientationEnum
    {
        /// <summary>
        /// Vertical image
        /// </summary>
        Vertical,
        /// <summary>
        /// Horizontal image (meaning the tray is wider that it's tall)
        /// </summary>
        Horizontal
    }
}
