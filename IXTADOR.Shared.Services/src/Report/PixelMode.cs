using System.ComponentModel.DataAnnotations;

namespace IXTADOR.Shared.Services.Report
{
    /// <summary>
    /// This enum represents the different types of pixel size used in the StratLog report.
    /// </summary>
    public enum PixelMode
    {
        /// <summary>
        /// Use the average pixel size for the whole borehole.
        /// </summary>
        [Display(Name = "Borehole Average", Description = "Pixel size is taken as the calculated average pixel size as observed from the segment data for this borehole")]
        BoreholeAverage = 0,

        /// <summary>
        /// Use the captured pixel size according to the scan operator for the whole borehole.
        /// </summary>
        [Display(Name = "Borehole Captured", Description = "Pixel size is taken as the pixel size as captured by the scan operator for this borehole")]
        BoreholeCaptured = 1,

        /// <summary>
        /// Use the average pixel size for the whole project.
        /// </summary>
        [Display(Name = "Project Average", Description = "Pixel size is taken as the calculated average pixel size as observed from the segment data for the whole project")]
        ProjectAverage = 2,
        /// <summary>
        /// Use the captured pixel size according to the scan operator for the whole project.
        /// </summary>
        [Display(Name = "Project Captured", Description = "Pixel size is taken as the pixel size as captured by the scan operator for the whole project")]
        ProjectCaptured = 3,
    }
}
