namespace Mitatix.App.Common.Components.PhotoUploads;
public static class PhotoUploadRotation
{
    /// <summary>
    /// android Only
    /// gets rotation degress required to orientate an image taken with portrait camera layout
    /// </summary>
    public static int GetRotateDegrees(
        TrayOrientationEnum layout,
        CoreStartPositionEnum coreStartPosition,
        int exifRotationAngle)
    {
        // Horizontal tray orientation is treated as the vertical photo case, because the image is
        // taken with the camera held in portrait.
        var isVerticalLayout  = layout == TrayOrientationEnum.Horizontal;
        var bottomStart = coreStartPosition == CoreStartPositionEnum.BottomLeft ||
                          coreStartPosition == CoreStartPositionEnum.BottomRight;

        // Base turn for the tray: for example Horizontal with a bottom start gives -90, and a top
        // start with any other layout gives 0.
        var qualityRotation = isVerticalLayout
            ? (bottomStart ? -90 : 90)
            : (bottomStart ? 180 : 0);

        // Get total rotation degrees and normalize it to [-180, 180]
        var totalDegrees = qualityRotation + exifRotationAngle;
        // Brings the sum into 0..359 even for negative input, then moves it into -179..180. For
        // example -90 + 270 = 180 stays 180, and 90 + 180 = 270 becomes -90.
        totalDegrees = ((totalDegrees % 360) + 360) % 360;
        if (totalDegrees > 180) totalDegrees -= 360;

        return totalDegrees;
    }
}
